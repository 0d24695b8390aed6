/*
 * Turns a converter parameter of the form key or key|default into text from the DetailWindow texts
 * of the Piro module; the bound value itself is ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Draviza.Common.Texts;

namespace Draviza.Piro.Presentation.Languages
{
    public class DetailWindowKeyToTranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cache = new ModuleTextsCache("Piro", "DetailWindow");
            // For "Title|Main_Title" the key is "Title" and the default becomes "Main Title".
            // Without a bar, both the key and the default are the whole parameter.
            var parts = ((string)parameter).Split('|');
            var key = parts[0];
            var defaultText = (string) parameter;
            if (parts.Length > 1)
            {
                defaultText = parts[1];
                defaultText = defaultText.Replace("_", " ");
            }
            string text = cache.GetText(key, defaultText);
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
