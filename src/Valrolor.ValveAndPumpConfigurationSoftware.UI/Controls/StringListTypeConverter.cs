/*
 * Turns a comma-separated string into a list of strings: " a, ,b " yields ["a", "b"], because each
 * piece is trimmed and empty pieces are dropped. Input that is not a string goes to the base
 * TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
     public class StringListTypeConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as String;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            return text.Split(',').Select(x => x.Trim()).Where(x => x != string.Empty).ToList();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String) || base.CanConvertFrom(context, sourceType);
        }
    }
}
