using System;
using ZXing.Common;

namespace Norlenex.BarCodes
{
    /// <summary>
    /// 条码编码器
    /// </summary>
    public abstract class EncoderBase
    {
        /// <summary>
        /// 要编码的文本
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 编码为模块矩阵，不留空白区
        /// 文本不能编码时抛出异常
        /// </summary>
        public abstract BitMatrix Encode();

        /// <summary>
        /// 文本能否编码
        /// </summary>
        public virtual bool IsValid()
        {
            // Validity is tested by a full encode, so any exception from Encode counts as invalid.
            try
            {
                this.Encode();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 编码后的宽度（模块数），不能编码时为0
        /// </summary>
        public virtual int GetLength()
        {
            try
            {
                // This encodes a second time. The width is a module count because the encoders add
                // no quiet zone.
                return this.Encode().Width;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
