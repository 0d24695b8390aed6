using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// A pane that lists the items of the project of one kind (the reagents, the mixes, ...). The
    /// list is built again on each data change; a row selected before stays selected. The view
    /// reports a change of the rows' selection with SelectionChangedCommand and this pane as the
    /// parameter.
    /// </summary>
    public abstract class DetailListViewModel : DetailPaneViewModel, ISelectable
    {
        private readonly ObservableCollection<DetailListItemViewModel> _items = new ObservableCollection<DetailListItemViewModel>();
        private readonly Func<Project, IEnumerable<ModelBase>> _loadItems;

        /// <param name="loadItems">Gives the items of the project the pane lists.</param>
        protected DetailListViewModel(IView view, IApplicationController applicationController, Func<Project, IEnumerable<ModelBase>> loadItems)
            : base(view, applicationController)
        {
            _loadItems = loadItems;
            SelectionChangedCommand = new SelectionChangedApplicationCommand(applicationController);
            Refresh();
        }

        public ICommand SelectionChangedCommand { get; private set; }

        public ObservableCollection<DetailListItemViewModel> Items
        {
            get { return _items; }
        }

        protected virtual IEnumerable<ModelBase> LoadItems()
        {
            return _loadItems(Project);
        }

        protected virtual DetailListItemViewModel CreateItem(ModelBase model)
        {
            return new DetailListItemViewModel(model, _applicationController);
        }

        protected override void Refresh()
        {
            if (Project != null)
            {
                Refill(_items, LoadItems().Select(CreateItem));
            }
            base.Refresh();
        }

        /// <summary>
        /// The contents of the project's area of type T.
        /// </summary>
        protected static IEnumerable<ModelBase> ContentsOf<T>(Project project) where T : ContentArea
        {
            T area = project.FindFunctionalArea<T>();
            return area == null ? Enumerable.Empty<ModelBase>() : area.ContentList;
        }

        /// <summary>
        /// The groups (definitions) of the project's area of type T.
        /// </summary>
        protected static IEnumerable<ModelBase> GroupsOf<T>(Project project) where T : ContentArea
        {
            T area = project.FindFunctionalArea<T>();
            return area == null ? Enumerable.Empty<ModelBase>() : area.PositionGroups;
        }

        public IEnumerable<Object> SelectedItems()
        {
            return _items.Where(item => item.IsSelected).Select(item => item.WrappedObject).ToList();
        }

        public IEnumerable<Object> DeSelectedItems()
        {
            return _items.Where(item => !item.IsSelected).Select(item => item.WrappedObject).ToList();
        }
    }
}
