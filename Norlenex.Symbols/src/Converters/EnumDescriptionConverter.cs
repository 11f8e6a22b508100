using System;
using System.Globalization;
using System.Windows.Data;
using Utils;

namespace Norlenex.Symbols.Converters
{
    /// <summary>
    /// 把枚举值转换为它的描述
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-enum values, null included, pass through unchanged.
            var enumeration = value as Enum;
            if (enumeration == null)
            {
                return value;
            }
            return enumeration.GetDescription();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way, so binding back from a description throws.
            throw new NotSupportedException();
        }
    }
}
