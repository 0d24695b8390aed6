/*
 * Holds one row that maps a sample group to the CSV column chosen for it. The choice is stored as
 * the text of a column's ColumnId. Setting it refreshes the parent's preview, and validation uses
 * the parent's settings. Although the constructor lets the parent default to null, the column
 * accessors and the validation indexer all read _parent, so these members require a parent.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Waf.Foundation;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using System.Windows;
using Draviza.Piro.Domain;
using Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel.ApplicationCommands;


namespace Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel
{  
    public class SampleGroupColumnItemViewModel : Model, IDataErrorInfo
    {
        private SampleGroup _sampleGroup = null;
        private IApplicationController _applicationController = null;
        private bool _isSelected = false;
        private string _column = null;

        
        private CSVSampleImportViewModel _parent;

        public SampleGroupColumnItemViewModel(SampleGroup sampleGroup, IApplicationController appCtrl, CSVSampleImportViewModel parent = null)
        {
            _sampleGroup = sampleGroup;
            _applicationController = appCtrl;
            _parent = parent;
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public string SourceName
        {
            get
            {
                return _sampleGroup.SourceName;
            }
        }

        /// <summary>
        /// The getter searches the parent's AvailableColumns linearly for a header whose ColumnId
        /// text equals the stored column. A ColumnId of 3 matches "3". It returns null when no
        /// column is chosen or the stored text matches no header. The setter needs a non-null
        /// header.
        /// </summary>
        public CSVColumnHeader SelectedSampleGroupColumn
        {
            get
            {
                foreach (CSVColumnHeader col in _parent.AvailableColumns)
                {
                    if (col.ColumnId.ToString() == _column)
                    {
                        return col;
                    }
                }
                return null;
            }

            set
            {
                Column = value.ColumnId.ToString();
            }
        }

        public string Column
        {
            get
            {
                return _column;               
            }
            set
            {
                // Returning early on an unchanged value avoids rebuilding the preview when nothing
                // changed. A real change updates the preview before PropertyChanged is raised.
                if (_column == value)
                {
                    return;
                }
                _column = value;
                
                _parent.DoPreview();
                
                RaisePropertyChanged("Column");
            }
        }

        public SampleGroup SampleGroup
        {
            get 
	        { 
		         return _sampleGroup;
	        }
        }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Column":
                        // A column is checked only while the parent reads sample groups from the
                        // file. An empty column is never an error; only an entered number that the
                        // parent rejects gives the "InvalidColumnEnteredError" text.
                        if (_parent.IsReadSampleGroupsFromFileChecked && !string.IsNullOrEmpty(Column) &&
                            !_parent.ValidateColumnNumber(Column))
                        {
                            return _parent.ErrorStringForToken("InvalidColumnEnteredError");
                        }
                        break;
                }
                return string.Empty;
            }
        }

        public string Error
        {
            get { return string.Empty; }
        }

        #endregion
    }
}
