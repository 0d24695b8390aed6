using System.Waf.Foundation;
using Draviza.Piro.Domain;

namespace Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel
{
    /// <summary>
    /// Maps a sample group of the project to a group name of the import file's group column: the
    /// samples that carry that name join the project's group. An empty name maps nothing.
    /// </summary>
    public class ProjectSampleGroupToNameFromFileMappingViewModel : Model
    {
        private readonly SampleGroup _sampleGroup;
        private readonly CSVSampleImportViewModel _parent;
        private string _selectedSampleGroupNameFromFile;

        /// <param name="parent">The dialog whose preview follows a changed mapping, or null.</param>
        public ProjectSampleGroupToNameFromFileMappingViewModel(SampleGroup sampleGroup, string sampleGroupNameFromFile, CSVSampleImportViewModel parent = null)
        {
            _sampleGroup = sampleGroup;
            _selectedSampleGroupNameFromFile = sampleGroupNameFromFile;
            _parent = parent;
        }

        public SampleGroup SamplGroup
        {
            get { return _sampleGroup; }
        }

        public string SelectedSampleGroupNameFromFile
        {
            get { return _selectedSampleGroupNameFromFile; }
            set
            {
                if (_selectedSampleGroupNameFromFile == value)
                {
                    return;
                }
                _selectedSampleGroupNameFromFile = value;
                RaisePropertyChanged("SelectedSampleGroupNameFromFile");
                if (_parent != null)
                {
                    _parent.DoPreview();
                }
            }
        }
    }
}
