using System.Waf.Foundation;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The base of the view models of list and menu items: the model object that the item stands
    /// for, and whether it is selected in its list.
    /// </summary>
    public abstract class ViewModelBase : Model
    {
        protected ModelBase _wrappedObject;
        private bool _isSelected;

        public ModelBase WrappedObject
        {
            get { return _wrappedObject; }
            set
            {
                _wrappedObject = value;
                RaisePropertyChanged("WrappedObject");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Selects or deselects the item, as a list's selection behaviour does for its rows.
        /// </summary>
        public void DoSelect(bool isSelected)
        {
            IsSelected = isSelected;
        }
    }
}
