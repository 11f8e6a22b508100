using System.ComponentModel;

namespace Utils
{
    /// <summary>
    /// 枚举值的描述，由EnumHelper.GetDescription读取
    /// </summary>
    public class EnumDescAttribute : DescriptionAttribute
    {
        public EnumDescAttribute(string description)
            : base(description)
        {
        }
    }
}
