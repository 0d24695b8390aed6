namespace Draviza.Piro.StandardImportFilters.EasyMAGImportFilter
{
    using System.ComponentModel.Composition;
    using Draviza.Common.Texts;
    using Draviza.Piro.AppController.ImportFilters;
    using Draviza.Piro.AppController.ImportFilters.Interfaces;
    using Draviza.Piro.AppController.Interfaces;
    using Draviza.Piro.Domain;
    using Draviza.Piro.StandardImportFilters.Common.ViewModel;

    /// <summary>
    /// Imports the samples of easyMAG extractions into the segments of the MagMAX plates on the
    /// deck: each segment takes the samples of the file its vessel's barcode names, in the folder
    /// the import options keep.
    /// </summary>
    [Export(typeof(IImportFilter))]
    public class EasyMAGSampleImportFilter : SampleImportFilterBase
    {
        [ImportingConstructor]
        public EasyMAGSampleImportFilter(IApplicationController appController)
        {
            _applicationController = appController;
        }

        /// <summary>
        /// The reader of the file read last; each row of the dialog sets its own.
        /// </summary>
        public override ISampleImportReader ImportReader { get; set; }

        public override string FilterName
        {
            get { return new ModuleTextsCache("Piro", "EasyMAGImportViewModel").GetText("EasyMAGImport", "easyMAG import"); }
        }

        public override ImportFilterType FilterType
        {
            get { return ImportFilterType.SampleDataImport; }
        }

        /// <summary>
        /// The filter has no icon of its own.
        /// </summary>
        public override string ImageSource
        {
            get { return ""; }
        }

        public override void ShowDialog(object owner)
        {
            EasyMAGImportViewModel viewModel = ApplicationContext.Context().CompositionContainer.GetExportedValue<EasyMAGImportViewModel>();
            viewModel.SampleImportFilter = this;
            viewModel.ShowDialog(owner, false);
            viewModel.CleanUp();
        }

        /// <summary>
        /// The only setting, the folder of the files, is saved by the import options.
        /// </summary>
        public override void SaveSettings()
        {
        }

        public override void LoadSettings()
        {
        }
    }
}
