/*
 * Looks up main-window text by key in a module text cache that is built once per converter
 * instance. The binding parameter is either a key or "key|description", and the literal
 * "ProgramName" makes the bound value act as that parameter. Converting back always returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Draviza.Common.Texts;

namespace Draviza.Piro.Presentation.Languages
{
    public class MainWindowKeyToTranslationConverter : IValueConverter
    {
        private ModuleTextsCache _moduleTexts;

        public MainWindowKeyToTranslationConverter()
        {
            _moduleTexts = new ModuleTextsCache("Piro", "MainWindow");
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (((string)parameter).Equals("ProgramName"))
                parameter = value;

            string parameterString = (string)parameter;
            string[] str = parameterString.Split('|');
            string key = str[0];
            string description = parameterString;
            // Without a pipe the whole parameter is the description. For example, "Save|Save_file"
            // gives key "Save" and description "Save file".
            if (str.Length > 1)
            {
                description = str[1];
                description = description.Replace("_", " ");
            }
            return ((ModuleTexts)_moduleTexts).GetText(key, description);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
