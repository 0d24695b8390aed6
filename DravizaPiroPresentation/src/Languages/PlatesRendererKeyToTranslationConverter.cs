using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel.Composition;
using Draviza.Common;
using Draviza.Common.Texts;
using Draviza.Piro.Presentation.Properties;

namespace Draviza.Piro.Presentation.Languages
{
	/// <summary>
	/// Translate a key type from PlatesRenderers
	/// </summary>
	public class PlatesRendererKeyToTranslationConverter : IValueConverter
	{
		/// <summary>
		/// Texts for the "Piro" module, "PlatesRenderer" section, loaded once per converter
		/// instance.
		/// </summary>
		private ModuleTextsCache _moduleTexts;

		/// <summary>
		/// Initializes a new instance of <see cref="PlatesRendererKeyToTranslationConverter"/> class.
		/// </summary>
        public PlatesRendererKeyToTranslationConverter()
		{
			_moduleTexts = new ModuleTextsCache("Piro", "PlatesRenderer");
		}

		#region IValueConverter Members

		/// <summary>
		/// Converts a source object to a target object.
		/// </summary>
		/// <param name="value">The source object.</param>
		/// <param name="targetType">The target type.</param>
		/// <param name="parameter">A parameter.</param>
		/// <param name="culture">The culture to be used.</param>
		/// <returns>Returns the converted target value.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The key is also its own fallback, so a key with no translation is shown as is. The
			// value must be a string, or the cast throws InvalidCastException.
			string text = _moduleTexts.GetText((string)value, (string)value);

			return text;
		}

		/// <summary>
		/// Converts a target object back to a source object.
		/// </summary>
		/// <param name="value">The target object.</param>
		/// <param name="targetType">The source type.</param>
		/// <param name="parameter">A parameter.</param>
		/// <param name="culture">The culture to be used.</param>
		/// <returns>Returns the converted source value.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Translation cannot be reversed; this always returns null.
			return null;
		}

		#endregion
	}
}
