/*
 * Turns a navigation window key string into display text by looking it up in a text cache for the
 * "Piro" module and its "NavigationWindow" section. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using Draviza.Common.Texts;

namespace Draviza.Piro.Presentation.Languages
{
    public class NavigationWindowKeyToTranslationConverter : IValueConverter
    {
        private ModuleTextsCache _moduleTexts;

        public NavigationWindowKeyToTranslationConverter()
        {
            // The cache is created once per converter instance, so every Convert call on this
            // instance reads from the same cache.
            _moduleTexts = new ModuleTextsCache("Piro", "NavigationWindow");
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a string becomes null here and is still passed to the lookup.
            string valueStr = value as string;
            if (valueStr != "Tips"&& valueStr != "Waste" && valueStr != "Project" && valueStr != "Plates" && valueStr != "Transports" && valueStr != "Samples" && valueStr != "Dilutions" && valueStr != "Normalizations" &&  valueStr != "Mixes" && valueStr != "Reagents" && valueStr != "Diluents" && valueStr != "Reactions" && valueStr != "Transports" && valueStr != "Standards" && valueStr != "Reserved")
            {
                // The key string is passed as both arguments to GetText.
                return _moduleTexts.GetText(valueStr, valueStr);
            }
            else
            {
                return _moduleTexts.GetText(valueStr, valueStr);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
