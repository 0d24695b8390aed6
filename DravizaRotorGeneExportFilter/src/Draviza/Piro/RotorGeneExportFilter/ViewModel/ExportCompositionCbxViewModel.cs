/*
 * Combo box item that wraps one RotorGeneExportType and shows its translated name. The text cache
 * is static, so all instances share it.
 */
using System;
using Draviza.Common;
using Draviza.Common.Texts;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel;

namespace Draviza.Piro.RotorGeneExportFilter.ViewModel
{
    public class ExportCompositionCbxViewModel : ViewModelBase
    {
        private static ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ExportCompositionCbxViewModel");
        private RotorGeneExportType _rotorGeneExportType;

        public ExportCompositionCbxViewModel(RotorGeneExportType rotorGeneExportType)
        {
            _rotorGeneExportType = rotorGeneExportType;
        }

        public RotorGeneExportType RotorGeneExportType
        {
            get { return _rotorGeneExportType; }
        }

        public String TranslatedRotorGeneExportType
        {
            // The enum name is both the text key and the fallback, so an untranslated
            // EvaluationPageNone displays as "EvaluationPageNone".
            get { return _moduleTexts.GetText(this._rotorGeneExportType.ToString(), this._rotorGeneExportType.ToString()); }
        }
    }
}
