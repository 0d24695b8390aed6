/*
 * Wraps a domain model for display as a menu entry, with a bindable command and parameter for when
 * the entry is chosen.
 */
using System.Windows.Input;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels
{
    public class MenuItemViewModel : ViewModelBase
    {
        private string _displayName;

        public MenuItemViewModel(ModelBase wrappedObject)
        {
            // The name is copied once. Later changes to the model's DisplayName are not reflected
            // unless DisplayName is set here.
            _displayName = wrappedObject.DisplayName;
            _wrappedObject = wrappedObject;
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                RaisePropertyChanged("DisplayName");
            }
        }
        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }
    }

}
