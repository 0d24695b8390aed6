/*
 * Holds the editable values of one storage import row and raises PropertyChanged when one of them
 * changes, so bound grid cells refresh. The parent dialog view model is taken once in the
 * constructor and exposed read-only.
 */
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.StandardImportFilters.Common.ViewModel
{
    /// <summary>
    /// Holds one storage import row, the file name, arrestor value, full path and info text, for
    /// the EasyMAG import dialog.
    /// </summary>
    public class StorageImportItemViewModel : ViewModelBase
    {
        /// <summary>
        /// All four values start as null, so a new row reads as empty until the grid or caller
        /// fills it.
        /// </summary>
        private string _storageImportFileName = null;        
        private string _arrestorInfo = null;        
        private string _fullFilename = null;
        private string _info = null;
        private EasyMAGImportViewModel _parentViewModel;

        /// <summary>
        /// The parent is stored as given and not checked, so a null parent makes ParentViewModel
        /// return null.
        /// </summary>
        public StorageImportItemViewModel(EasyMAGImportViewModel parentViewModel)
        {
            _parentViewModel = parentViewModel;
        }

        public string StorageImportFileName
        {
            get
            {
                return _storageImportFileName;
            }
            set
            {
                // The setters return early when the value is unchanged, so PropertyChanged is
                // raised only for real changes.
                if (_storageImportFileName == value)
                {
                    return;
                }
                _storageImportFileName = value;                
                // The string must match the property name exactly, or bindings on
                // StorageImportFileName would not update.
                RaisePropertyChanged("StorageImportFileName");
            }
        }

        public string ArrestorInfo
        {
            get
            {
                return _arrestorInfo;
            }
            set
            {
                if (_arrestorInfo == value)
                {
                    return;
                }
                _arrestorInfo = value;                
                RaisePropertyChanged("ArrestorInfo");
            }
        }

        /// <summary>
        /// FullFilename is stored apart from StorageImportFileName, and neither setter changes the
        /// other, so callers must set both.
        /// </summary>
        public string FullFilename
        {
            get
            {
                return _fullFilename;
            }
            set
            {
                if (_fullFilename == value)
                {
                    return;
                }
                _fullFilename = value;
                RaisePropertyChanged("FullFilename");
            }
        }


        /// <summary>
        /// The check uses string equality, so setting the same text again, or null over null,
        /// raises nothing.
        /// </summary>
        public string Info
        {
            get
            {
                return _info;
            }
            set
            {
                if (_info == value)
                {
                    return;
                }
                _info = value;
                RaisePropertyChanged("Info");
            }
        }

        public EasyMAGImportViewModel ParentViewModel
        {
            get
            {
                return _parentViewModel;
            }
        }
    }
}
