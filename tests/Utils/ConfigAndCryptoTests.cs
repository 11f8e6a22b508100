/*
 * Three separate checks: a config value written twice reads back as the second value through both
 * getters, DES text round-trips and bad input decrypts to null, and the enum helpers give
 * Description text and values sorted by number.
 */
using System;
using System.ComponentModel;
using Utils;
using Xunit;

namespace Tests.Utils
{
    public class ConfigAndCryptoTests
    {
        [Fact]
        public void ConfigValueSetIsReadBack()
        {
            // A fresh key per run keeps values stored by earlier runs from deciding the result.
            string key = "key-" + Guid.NewGuid().ToString("N");

            Assert.True(ConfigUtil.SetConfigValue(key, "first"));
            Assert.True(ConfigUtil.SetConfigValue(key, "second"));

            Assert.Equal("second", ConfigUtil.GetConfigValue(key));
            Assert.Equal("second", ConfigUtil.GetAppSettingValue(key));
        }

        [Fact]
        public void DesEncryptedTextDecryptsToTheOriginal()
        {
            string cipher = DesUtil.DESEncrypt("标记 text 123");

            Assert.NotEqual("标记 text 123", cipher);
            Assert.Equal("标记 text 123", DesUtil.DESDecrypt(cipher));
            // Input that is not Base64 gives null instead of an exception.
            Assert.Null(DesUtil.DESDecrypt("not base64!"));
        }

        public enum Shape
        {
            [Description("Circle shape")]
            Circle = 3,
            /// <summary>
            /// Square has no Description, so it gives an empty string. The values are declared as
            /// 3, 1, 2, but the list is expected in numeric order: Square, Line, Circle.
            /// </summary>
            Square = 1,
            [Description("Line shape")]
            Line = 2
        }

        [Fact]
        public void EnumHelperGivesDescriptionsAndSortedValues()
        {
            Assert.Equal("Circle shape", Shape.Circle.GetDescription());
            Assert.Equal(string.Empty, Shape.Square.GetDescription());
            Assert.Equal(new[] { Shape.Square, Shape.Line, Shape.Circle }, EnumHelper.GetValueList<Shape>());
        }
    }
}
