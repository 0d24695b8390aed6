using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.ViewModels.ViewModels.Navigation;
using Draviza.Piro.ViewModels.ViewModels.WrapperViewModels;
using Draviza.Piro.ViewModels.Views;

namespace Draviza.Piro.ViewModels.ViewModels
{
    /// <summary>
    /// The navigation tree: one node per kind of the project's definitions (its name is the key the
    /// view translates), holding one node per definition in the order of its area. The tree follows
    /// the project on each data change and when the project is replaced; nodes of definitions that
    /// stay keep their state (expanded, selected). The last node, Transports, stands for the
    /// project's transports list: selecting it shows the list's pane and, with the transports shown,
    /// all transports on the deck.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class NavigationViewModel : ViewModel<INavigationView>
    {
        private readonly IApplicationController _applicationController;
        private readonly ObservableCollection<NavigationItemBaseViewModel> _items = new ObservableCollection<NavigationItemBaseViewModel>();
        private readonly FluidTransportsList _transportsList = new FluidTransportsList();
        private NavigationItemBaseViewModel _selectedItem;

        [ImportingConstructor]
        public NavigationViewModel(INavigationView view, IApplicationController applicationController)
            : base(view)
        {
            _applicationController = applicationController;
            view.ViewModel = this;

            foreach (string kind in new[] { "Samples", "Dilutions", "Normalizations", "Reactions", "Mixes", "Reagents", "Diluents", "Storages" })
            {
                _items.Add(new NavigationItemBaseViewModel(kind, applicationController));
            }
            _items.Insert(4, new NavigationItemStandardAreaViewModel("Standards", applicationController));
            _items.Add(new NavigationItemBaseViewModel("Transports", applicationController) { ModelObject = _transportsList });

            _applicationController.NotifyDataChangedEvent += AppControllerNotifyDataChangedEvent;
            Update();
        }

        public ObservableCollection<NavigationItemBaseViewModel> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// The model object of the Transports node.
        /// </summary>
        public FluidTransportsList TransportsList
        {
            get { return _transportsList; }
        }

        /// <summary>
        /// The node whose model object the controller has selected; its nodes set it.
        /// </summary>
        public NavigationItemBaseViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// The context menu of the one item the controller has selected (a node selects its model
        /// object there), as the item's tree node context gives it; none for several items or an item
        /// without a context. It is announced again on each selection.
        /// </summary>
        public ObservableCollection<TreeNodeContextMenuViewModel> ContextMenuViewModels
        {
            get
            {
                if (_applicationController.SelectedItems.Count != 1)
                {
                    return null;
                }
                TreeNodeContext context = TreeNodeContext.GetTreeNodeContext(_applicationController.SelectedItems[0]);
                return context == null ? null : context.ContextMenuViewModels;
            }
        }

        public void NotifyPropertyChanged(string property)
        {
            RaisePropertyChanged(property);
        }

        private void AppControllerNotifyDataChangedEvent(object sender, DataChangedEventArgs e)
        {
            try
            {
                if (e.EventName == DataChangedEvents.DataChanged ||
                    (e.EventName == DataChangedEvents.Application && e.Hint == DataChangedHint.ModelReplaced))
                {
                    Update();
                }
                else if (e.EventName == DataChangedEvents.ModelObjectSelected)
                {
                    RaisePropertyChanged("ContextMenuViewModels");
                }
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
            }
        }

        private void Update()
        {
            Project project = _applicationController.GetCurrentProject();
            UpdateKind(_items[0], project.FindFunctionalArea<SampleArea>(), false,
                (name, parent) => new NavigationItemSampleViewModel(name, parent, _applicationController));
            UpdateKind(_items[1], project.FindFunctionalArea<DilutionArea>(), false, null);
            UpdateKind(_items[2], project.FindFunctionalArea<NormalizationArea>(), false,
                (name, parent) => new NavigationItemNormalizationViewModel(name, parent, _applicationController));
            UpdateKind(_items[3], project.FindFunctionalArea<ReactionArea>(), false,
                (name, parent) => new NavigationItemReactionViewModel(name, parent, _applicationController));
            UpdateKind(_items[4], project.FindFunctionalArea<StandardArea>(), false, null);
            UpdateKind(_items[5], project.FindFunctionalArea<MixArea>(), true, null);
            UpdateKind(_items[6], project.FindFunctionalArea<ReagentsArea>(), true, null);
            UpdateKind(_items[7], project.FindFunctionalArea<DiluentArea>(), true, null);
            UpdateKind(_items[8], project.FindFunctionalArea<StorageArea>(), false, null);
        }

        /// <summary>
        /// Gives the node of a kind its area and one child per definition of the area (its contents
        /// where areContents, else its groups), in the area's order: nodes of removed definitions are
        /// dropped, new definitions get a node made by createItem (a plain node where it is null).
        /// Every node then reads its name and messages again.
        /// </summary>
        private void UpdateKind(NavigationItemBaseViewModel kind, ContentArea area, bool areContents,
            Func<string, NavigationItemBaseViewModel, NavigationItemBaseViewModel> createItem)
        {
            List<ModelBase> models = area == null ? new List<ModelBase>()
                : areContents ? area.ContentList.Cast<ModelBase>().ToList() : area.PositionGroups.Cast<ModelBase>().ToList();
            kind.ModelObject = area;
            foreach (NavigationItemBaseViewModel child in kind.Children.Where(child => !models.Contains(child.ModelObject)).ToList())
            {
                if (child == _selectedItem)
                {
                    SelectedItem = null;
                }
                kind.Children.Remove(child);
                child.Dispose();
            }

            for (int i = 0; i < models.Count; i++)
            {
                NavigationItemBaseViewModel child = kind.Children.FirstOrDefault(item => item.ModelObject == models[i]);
                if (child == null)
                {
                    child = createItem == null
                        ? new NavigationItemBaseViewModel(models[i].DisplayName, kind, _applicationController)
                        : createItem(models[i].DisplayName, kind);
                    child.ModelObject = models[i];
                }
                if (kind.Children.IndexOf(child) != i)
                {
                    kind.Children.Move(kind.Children.IndexOf(child), i);
                }
                child.VisibleName = models[i].DisplayName;
                Refresh(child);
            }
            Refresh(kind);
        }

        private static void Refresh(NavigationItemBaseViewModel item)
        {
            if (item.ModelObject != null)
            {
                item.FetchErrorsForModelObject();
            }
            item.NotifyPropertyChanged(string.Empty);
        }
    }
}
