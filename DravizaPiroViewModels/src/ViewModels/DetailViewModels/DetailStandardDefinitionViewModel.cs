using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.ViewModels.ViewModels.DetailViewModels.StandardViewModels
{
    /// <summary>
    /// The part common to the panes of a standard and of a standard group: the name and the
    /// contents. A change goes through StandardUpdateCommand with a changed copy; a value the
    /// standard validator rejects is refused. The rows selected in the contents are highlighted.
    /// </summary>
    public abstract class DetailStandardDefinitionViewModel<T> : DetailItemViewModel<T> where T : StandardDefinition
    {
        private readonly ObservableCollection<DetailStandardContentViewModel> _contentsList = new ObservableCollection<DetailStandardContentViewModel>();

        protected DetailStandardDefinitionViewModel(IView view, IApplicationController applicationController)
            : base(view, applicationController)
        {
            SelectionChangedCommand = new SelectionChangedApplicationCommand(applicationController);
        }

        public ICommand SelectionChangedCommand { get; private set; }

        public ObservableCollection<DetailStandardContentViewModel> ContentsList
        {
            get { return _contentsList; }
        }

        public string Name
        {
            get { return Item.DisplayName; }
            set { Update("displayname", value, standard => standard.DisplayName = value); }
        }

        public void HighlightItems()
        {
            Highlight(_contentsList.Where(content => content.IsSelected).Select(content => content.WrappedObject));
        }

        protected override void Refresh()
        {
            if (Item != null)
            {
                Refill(_contentsList, Item.ContentList.Select(content => new DetailStandardContentViewModel((StandardContent)content, _applicationController)));
            }
            base.Refresh();
        }

        /// <param name="property">The property the validator checks the value for; null for none.</param>
        protected void Update(string property, object value, Action<StandardDefinition> change)
        {
            if (property != null && IsRefused(GetValidator<StandardDefinition>().ValidateProperty(property, value, Item)))
            {
                return;
            }
            var modified = (StandardDefinition)Item.Clone();
            change(modified);
            Execute(new StandardUpdateCommand(Item, modified, _applicationController));
        }
    }
}
