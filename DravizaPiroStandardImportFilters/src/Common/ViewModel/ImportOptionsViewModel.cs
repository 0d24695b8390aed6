/*
 * Reads the easyMAG and storage tube folders from the current user's registry settings when
 * constructed and exposes them as bindable paths. CanSave checks them against the file system.
 * ShowDialog builds the OK command for this view model and the given parent dialog, then shows the
 * view, which Close shuts.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.StandardImportFilters.Common.Interface;
using Draviza.Piro.StandardImportFilters.Common.ViewModel.ApplicationCommands;
using Microsoft.Win32;

namespace Draviza.Piro.StandardImportFilters.Common.ViewModel
{
    /// <summary>
    /// The import options: the folders the easyMAG sample files and the storage tube files are
    /// read from, as the settings keep them. OK saves them (OKImportOptionsCmd).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ImportOptionsViewModel : ViewModel<IImportOptionsView>
    {
        private IApplicationController _applicationController;
        private string _easyMAGPath;
        private string _storageTubePath;

        [ImportingConstructor]
        public ImportOptionsViewModel(IImportOptionsView view, IApplicationController appCtrl)
            : base(view)
        {
            _applicationController = appCtrl;
            // A missing key or value yields "", so CanSave stays false until an existing easyMAG
            // folder is entered.
            _easyMAGPath = ReadSetting("EasyMAGImportFilter", "SampleDataLocation");
            _storageTubePath = ReadSetting("StorageTubeImportFilter", "StorageTubeDataLocation");
        }

        public ICommand OKCommand { get; private set; }

        public string EasyMAGPath
        {
            get { return _easyMAGPath; }
            set
            {
                _easyMAGPath = value;
                RaisePropertyChanged("EasyMAGPath");
            }
        }

        public string StorageTubePath
        {
            get { return _storageTubePath; }
            set
            {
                _storageTubePath = value;
                RaisePropertyChanged("StorageTubePath");
            }
        }

        /// <summary>
        /// The easyMAG folder must exist; the storage tube folder, where given, too.
        /// </summary>
        public bool CanSave
        {
            // For example, an existing easyMAG folder with an empty storage path gives true, while
            // a storage path to a folder that does not exist gives false.
            get { return Directory.Exists(EasyMAGPath) && (string.IsNullOrEmpty(StorageTubePath) || Directory.Exists(StorageTubePath)); }
        }

        /// <param name="parent">The import dialog whose rows are read again from the saved folder.</param>
        public void ShowDialog(object owner, EasyMAGImportViewModel parent)
        {
            // Built anew on each call so that the command refers to the parent passed this time;
            // the change notification lets the bound button pick up the new command.
            OKCommand = new OKImportOptionsCmd(_applicationController, this, parent);
            RaisePropertyChanged("OKCommand");
            ViewCore.ShowDialog(owner);
        }

        public void Close()
        {
            ViewCore.Close();
        }

        private static string ReadSetting(string filter, string name)
        {
            // OpenSubKey with a name only opens the key read-only; using disposes it, and a null
            // key is allowed there.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(BrandingService.Branding.RegistryRoot + @"\Settings\StandardImportFilters\" + filter))
            {
                // GetValue returns the "" default when the named value is absent.
                return key == null ? "" : key.GetValue(name, "").ToString();
            }
        }
    }
}
