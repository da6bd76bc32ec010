/*
 * Turns a boolean binding into font attributes for a header label: true gives bold italic text,
 * and false gives plain text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace vStock
{
    public class HeaderAttributesRiepilogoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FontAttributes attributi;
            if ((bool)value == true)
            {
                attributi = FontAttributes.Bold | FontAttributes.Italic;
            }
            else
            {
                attributi = FontAttributes.None;
            }

            return attributi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Enum.ToObject builds a value of the target enum type from the incoming value, so
            // targetType must be an enum.
            return Enum.ToObject(targetType, value);
        }
    }
}
