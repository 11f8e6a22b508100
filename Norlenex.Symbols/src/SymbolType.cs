using Utils;

namespace Norlenex.Symbols
{
    /// <summary>
    /// 符号类型
    /// </summary>
    public enum SymbolType
    {
        /// <summary>
        /// 所有
        /// </summary>
        [EnumDesc("全部")]
        Common = -3,

        /// <summary>
        /// 表情
        /// </summary>
        [EnumDesc("Windows表情")]
        Emoji = -2,

        /// <summary>
        /// 序列号
        /// </summary>
        [EnumDesc("序列号")]
        SerialNumber = -1,
    
        /// <summary>
        /// 文本
        /// </summary>
        [EnumDesc("文本")]
        Text = 0,

        /// <summary>
        /// 电气符号
        /// </summary>
        [EnumDesc("电气符号")]
        ElectricitySymbol = 1,
        
        /// <summary>
        /// 电工符号
        /// </summary>
        [EnumDesc("电工符号")]
        ElectricalSymbol = 2,

        /// <summary>
        /// 单位
        /// </summary>
        [EnumDesc("单位")]
        Units = 3,

        /// <summary>
        /// 数字
        /// </summary>
        [EnumDesc("数字")]
        Digital = 4,

        /// <summary>
        /// 数学
        /// </summary>
        [EnumDesc("数学")]
        Mathematics = 5,

        /// <summary>
        /// 括号
        /// </summary>
        [EnumDesc("括号")]
        Brackets = 6,

        /// <summary>
        /// 标点
        /// </summary>
        [EnumDesc("标点")]
        Punctuation = 7,

        /// <summary>
        /// 箭头
        /// </summary>
        [EnumDesc("箭头")]
        Arrows = 8,

        /// <summary>
        /// 上标
        /// </summary>
        [EnumDesc("上标")]
        Superscript,

        /// <summary>
        /// 下标
        /// </summary>
        [EnumDesc("下标")]
        Subscript,

        /// <summary>
        /// 俄文
        /// </summary>
        [EnumDesc("俄文")]
        Russian,

        /// <summary>
        /// 拼音
        /// </summary>
        [EnumDesc("拼音")]
        Pinyin,

        /// <summary>
        /// 拉丁字母
        /// </summary>
        [EnumDesc("拉丁字母")]
        Latin,

        /// <summary>
        /// 制表符
        /// </summary>
        [EnumDesc("制表符")]
        Tabulation,

        /// <summary>
        /// 图片
        /// </summary>
        [EnumDesc("图片")]
        Image,

        /// <summary>
        /// 条码
        /// </summary>
        [EnumDesc("条码")]
        BarCode,
    }
}
