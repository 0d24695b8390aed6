/*
 * Represents one CSV column that the user may insert as a sample group, identified by its numeric
 * column id. The row is hidden while that column already serves as the sample position column, the
 * sample name column, the sample id column or the concentration column, as read from the parent's
 * current settings. The row takes part in the import only when it is both checked and visible.
 * Changing the check box refreshes the parent's preview.
 */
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
    public class SampleGroupInsertItemViewModel : Model
    {
        private string _sampleGroupName;
        private IApplicationController _applicationController;
        private bool _isSelected = false;
        private bool _insertChecked = false;
        private int _columnId;
        private CSVSampleImportViewModel _parent;

        public SampleGroupInsertItemViewModel(int columnId, string sampleGroupName, IApplicationController appCtrl, CSVSampleImportViewModel parent)
        {
            _sampleGroupName = sampleGroupName;
            _columnId = columnId;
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

        public string SampleGroupName
        {
            get
            {
                return _sampleGroupName;
            }
        }

        public int Column
        {
            get
            {
                return _columnId;
            }
        }

        public bool InsertChecked
        {
            get
            {
                return _insertChecked;
            }
            set
            {
                if (_insertChecked == value)
                {
                    return;
                }
                _insertChecked = value;
                // The preview is rebuilt before listeners are notified, and only when the value
                // actually changes.
                _parent.DoPreview();
                RaisePropertyChanged("InsertChecked");
            }
        }

        public bool InsertItem
        {
            // A checked row counts as not inserted while its column is taken by another role. If
            // the user later frees that column, the row counts again without being rechecked.
            get { return _insertChecked && RowVisibility == Visibility.Visible; }
        }

        public Visibility RowVisibility
        {
            get
            {
                // The column id is compared as text with the parent's column fields. For example,
                // column id 4 is hidden when SampleNameColumn is "4" and the name column is
                // enabled.
                bool visible = true;
                if (_parent.IsReadPositionsFromFileChecked)
                {
                    if (_parent.ReadSamplesFromFileTextBox == _columnId.ToString())
                    {
                        visible = false;
                    }
                }
                if (_parent.IsSampleNameColumTextEnabled)
                {
                    if ((_parent.SampleNameColumn == _columnId.ToString()))
                    {
                        visible = false;
                    }
                }
                // Unlike the other three roles, the sample id column hides the row whatever state
                // any enable flag is in.
                if ((_parent.SampleIdColumn == _columnId.ToString()))
                {
                    visible = false;
                }
                if (_parent.IsSampleConcentrationColumnTextEnabled)
                {
                    if ((_parent.SampleConcentrationColumn == _columnId.ToString()))
                    {
                        visible = false;
                    }
                }
                return visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
