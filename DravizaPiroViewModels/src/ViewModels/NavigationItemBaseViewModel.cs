/*
 * Wraps one ModelBase as a node of a WPF TreeView, keeping its parent link, its child list, its
 * expansion and selection state, and the validation messages that drive its status icons and
 * tooltip. Each node adds itself to its parent's Children when it is constructed and subscribes to
 * the application controller's NotifyDataChangedEvent. Selection runs both ways: setting
 * IsSelected pushes the selection to the controller, and the controller's ModelObjectSelected
 * event sets IsSelected back on every node. FetchErrorsForModelObject loads the messages that
 * HasErrors, HasWarnings and HasInfos scan, and the icon, width, visibility and tooltip properties
 * are computed from those flags. Dispose removes the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Waf.Foundation;
using Draviza.Common.Texts;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Validation;
using System.Windows;

namespace Draviza.Piro.ViewModels.ViewModels
{

    /// <summary>
    /// Wrapper class around the ModelBase class to adapt it to the TreeView control.
    /// </summary>
    public class NavigationItemBaseViewModel : Model
    {
        #region Fields 

        private string _visibleName;

        /// <summary>
        /// Backing field for IsExpanded; setting the property to true also expands every ancestor.
        /// </summary>
        private bool _isExpanded;
        /// <summary>
        /// Protected so subclasses can read the raw flag; DoSelect writes it directly without going
        /// through the setter.
        /// </summary>
        protected bool _isSelected;

        /// <summary>
        /// Shared with subclasses; used for project lookups, selection actions and error dialogs.
        /// </summary>
        protected IApplicationController _appController;

        /// <summary>
        /// Null for a root node; IsExpanded walks up through this link.
        /// </summary>
        private NavigationItemBaseViewModel _parent;

        private ObservableCollection<NavigationItemBaseViewModel> _children;
        /// <summary>
        /// The wrapped domain object; IsSelected and the selection event compare against it.
        /// </summary>
        private ModelBase _modelObject;

        private int _imageWidth;
        private int _imageHeight;
        private string _imageSource;

        /// <summary>
        /// Holds only the path part of each pack URI, in a fixed order: error, warning, info, then
        /// the blank pixel; NotificationImageSource picks an entry by index, so the order must not
        /// change.
        /// </summary>
        protected static List<string> _notificationImageSources = new List<string>()
        {
            new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName +  ";component/Images/error_icon_16x16.png",
                UriKind.RelativeOrAbsolute).AbsolutePath,
            new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/warning_icon_16x16.png",
                UriKind.RelativeOrAbsolute).AbsolutePath,
            new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/info_icon_16x16.png",
                UriKind.RelativeOrAbsolute).AbsolutePath,
            new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png",
                UriKind.RelativeOrAbsolute).AbsolutePath
        };

        /// <summary>
        /// A collection with the messages regarding the underlying model object of this view model node.
        /// </summary>
        protected ReadOnlyCollection<ValidationMessage> _validationMessages = new List<ValidationMessage>().AsReadOnly();
        /// <summary>
        /// Looks up the tooltip texts in Notifications by notification token.
        /// </summary>
        protected ModuleTextsCache _moduleText = new ModuleTextsCache("Piro", "NavigationItemBaseViewModel");
        #endregion Fields

        /// <summary>
        /// Path of the blank pixel image, used as the initial ImageSource of every node.
        /// </summary>
        protected string _defaultImageSource = new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png",
            UriKind.RelativeOrAbsolute).AbsolutePath;



        #region Constructors

        #region NavigationItemBaseViewModel(string nameInit, IApplicationController appController)

        /// <summary>
        /// Creates a root node: it chains with a null parent, so it joins no Children list but
        /// still subscribes to the controller's event.
        /// </summary>
        public NavigationItemBaseViewModel(string nameInit, IApplicationController appController)
            : this(nameInit, null, appController)
        {
            _children = new ObservableCollection<NavigationItemBaseViewModel>();
            _imageSource = _defaultImageSource;

        }

        #endregion NavigationItemBaseViewModel(string nameInit, IApplicationController appController)

        #region NavigationItemBaseViewModel(string nameInit, NavigationItemBaseViewModel parentInit, IApplicationController appController)

        /// <summary>
        /// Constructor
        /// </summary>
        public NavigationItemBaseViewModel(string nameInit, NavigationItemBaseViewModel parentInit, IApplicationController appController)
        {
            // The parent must already be constructed, because this node is added straight into the
            // parent's _children.
            _visibleName = nameInit;
            _parent = parentInit;
            _imageSource = _defaultImageSource;
            if(_parent != null)
            {
                _parent._children.Add(this);
            }
            
            _children = new ObservableCollection<NavigationItemBaseViewModel>();

            _appController = appController;
            // The controller keeps a reference to this handler until Dispose removes it, so nodes
            // that are never disposed keep receiving events.
            _appController.NotifyDataChangedEvent += AppControllerNotifyDataChangedEvent;
        }

        #endregion NavigationItemBaseViewModel(string nameInit, NavigationItemBaseViewModel parentInit, IApplicationController appController)

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns false when the event came from one of the listed detail view models, so
        /// selection changes they raise leave the tree's selection alone; a null sender or any
        /// other type gives true.
        /// </summary>
        protected bool ShouldChangeNode(object eventSender)
        {
            if (eventSender is DetailPlatesViewModel || eventSender is DetailDiluentsViewModel ||
                eventSender is DetailReservedViewModel || eventSender is DetailReagentsViewModel ||
                eventSender is DetailMixesViewModel || eventSender is DetailMixViewModel ||
                eventSender is DetailSampleListViewModel || eventSender is DetailReactionAreaViewModel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the chain of dilutions starting at the sample group (or dilution): only transports
        /// whose target is a DilutionBase are collected, and each such target is searched again
        /// recursively.
        /// </summary>
        protected ReadOnlyCollection<FluidTransport> GetAllTransportsForSampleGroupAndChildren(ITransportSource sampleGroup)
        {
            // Depth first, each transport is followed at once by the transports of its target.
            // Example: group S sends to dilution D1, D1 sends to D2, and S also sends to a target
            // X that is not a DilutionBase; the result is [S→D1, D1→D2], and X is neither added
            // nor searched.
            List<FluidTransport> transports = new List<FluidTransport>();
            ReadOnlyCollection<FluidTransport> tmp =
                        _appController.GetCurrentProject().FindFluidTransportsForSource(sampleGroup);
            foreach (FluidTransport transport in tmp)
            {
                if (transport.Target is DilutionBase)
                {
                    transports.Add(transport);
                    transports.AddRange(GetAllTransportsForSampleGroupAndChildren(transport.Target as ITransportSource));
                }
            }
            return transports.AsReadOnly();
        }

        #region AppControllerNotifyDataChangedEvent(object sender, DataChangedEventArgs e)

        /// <summary>
        /// Event handler for the NotifyDataChangedEvent from the ApplicationController.
        /// The only tasks fulfilled here is setting the IsSelected attribute of this item.
        /// Checking validity of the ModelObject wrapped in this item occurs in the derived classes
        /// because the AppController event NotifyValidityCheckEvent is used there.
        /// </summary>
        public virtual void AppControllerNotifyDataChangedEvent(object sender, DataChangedEventArgs e)
        {
            // Exceptions are shown in an error dialog and do not propagate back into the
            // controller's event.
            try
            {
                if (!ShouldChangeNode(sender))
                {
                    return;
                }
                // Only the selection event is handled here; all other event names fall through
                // without any effect.
                if (e.EventName == DataChangedEvents.ModelObjectSelected)
                {
                    ApplicationContext context = ApplicationContext.Context();
                    NavigationViewModel navigationViewModel = context.CompositionContainer.GetExportedValue<NavigationViewModel>();

                    // A node counts as selected only when exactly one item is selected and that
                    // item is its ModelObject. With two items selected, every node is deselected,
                    // including those whose objects are among them.
                    if ((_appController.SelectedItems.Count == 1) && (_appController.SelectedItems[0] == ModelObject))
                    {
                        // just for safety: If this item should be selected, but is not, select it.
                        if (this.IsSelected != true)
                        {
                            this.IsSelected = true;
                            // Keeps the navigation view model's SelectedItem in step with the node
                            // that has just been selected.
                            navigationViewModel.SelectedItem = this;
                        }
                        // Asks the navigation view model to rebuild the context menu for the newly
                        // selected node.
                        navigationViewModel.NotifyPropertyChanged("ContextMenuViewModels");
                        _appController.SelectedNodeFromNavigationTree = ModelObject;
                    }
                    else
                    {
                        // just for safety: If this item should not be selected, but is, deselect it.
                        this.IsSelected = false;
                    }
                }
            }
            catch (Exception exc)
            {
                _appController.ShowErrorMessageDialog(exc.Message, exc);
            }
        }

        #endregion AppControllerNotifyDataChangedEvent(object sender, DataChangedEventArgs e)

        #endregion Methods

        #region Properties

        #region VisibleName

        /// <summary>
        /// Raises VisibleName only when the text actually changes.
        /// </summary>
        public virtual string VisibleName
        {
            get
            {
                return _visibleName;
            }
            set
            {
                try
                {
                    if (value != _visibleName)
                    {
                        _visibleName = value;
                        RaisePropertyChanged("VisibleName");
                    }
                }
                catch (Exception exc)
                {
                    _appController.ShowErrorMessageDialog(exc.Message, exc);
                }
            }
        }

        #endregion VisibleName

        #region ModelObject

        /// <summary>
        /// A plain setter: it raises no change notification, so bindings that depend on ModelObject
        /// do not refresh by themselves.
        /// </summary>
        public ModelBase ModelObject
        {
            get
            {
                return _modelObject;
            }
            set
            {
                try
                {
                    _modelObject = value;
                }
                catch (Exception exc)
                {
                    _appController.ShowErrorMessageDialog(exc.Message, exc);
                }
            }
        }

        public virtual void FetchErrorsForModelObject()
        {
            // Replaces the message list without raising any notification, so bindings to
            // HasErrors, the visibilities or Notifications update only after their names are
            // raised, for example through NotifyPropertyChanged.
            _validationMessages = _appController.GetCurrentProject().FindValidationMessages(this.ModelObject);
        }

        #endregion ModelObject

        #region IsExpanded

        /// <summary>
        /// Is used to bind to the IsExpanded state of a tree view item.
        /// </summary>
        public virtual bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                try
                {
                    // Raises IsExpanded only on a real change.
                    if (value != _isExpanded)
                    {
                        _isExpanded = value;
                        RaisePropertyChanged("IsExpanded");
                    }

                    // Expand all Parents of this node.
                    if (_isExpanded && _parent != null)
                    {
                        _parent.IsExpanded = true;
                    }
                }
                catch (Exception exc)
                {
                    _appController.ShowErrorMessageDialog(exc.Message, exc);
                }
            }
        }

        #endregion IsExpanded

        #region IsSelected

        /// <summary>
        /// Is used to bind to the IsSelected state of a tree view item.
        /// </summary>
        public virtual bool IsSelected
        {
            get
            {
                try
                {
                    return _isSelected;
                }
                catch (Exception exc)
                {
                    _appController.ShowErrorMessageDialog(exc.Message, exc);
                }
                return false;
            }
            set
            {
                try
                {
                    // Unchanged values are ignored, so re-setting the same state raises nothing
                    // and does not call the controller.
                    if (value != _isSelected)
                    {
                        // Avoid endless-loop
                        if(this.ModelObject != null)
                        {
                            // Nodes without a ModelObject ignore the setter completely, so they
                            // cannot be selected or deselected through it.
                            _isSelected = value;
                            RaisePropertyChanged("IsSelected");
                            if (_isSelected)
                            {
                                // Expand this node so that the user can see what he selected.
                                IsExpanded = true;
                                // Select item in the application controller,
                                // but avoid endless loop when raising an notify event in this method.
                                if (_appController.IsRaisingEvent == false)
                                {
                                    if (ModelObject == null)
                                    {
                                        _appController.ActionDeselectAllItems(this);
                                    }
                                    else
                                    {
                                        // Passes the current Ctrl state, so the controller can add
                                        // to the selection instead of replacing it, and passes
                                        // this node as the sender.
                                        _appController.ActionSelectItem(ModelObject, _appController.IsCtrlPressed, this);
                                    }
                                }
                            }

                            // AppControllerNotifyDataChangedEvent will display the new state.
                        }
                    }
                }
                catch (Exception exc)
                {
                   _appController.ShowErrorMessageDialog(exc.Message, exc);
                }
            }
        }

        /// <summary>
        /// Marks the node selected and expanded without telling the controller. Unlike the setter,
        /// it works when ModelObject is null, and it does nothing if the node is already selected.
        /// </summary>
        public virtual void DoSelect()
        {
            if (_isSelected == true)
            {
                return;
            }
            _isSelected = true;
            IsExpanded = true;
            RaisePropertyChanged("IsSelected");
        }

        #endregion IsSelected
        
        /// <summary>
        /// Reads the same field as VisibleName but raises no notification of its own.
        /// </summary>
        public string Name
        {
            get
            {
                return _visibleName;
            }
        }
        
        public NavigationItemBaseViewModel Parent
        {
            get
            {
                return _parent;
            }
        }
        
        /// <summary>
        /// Filled by child constructors, which add themselves to this collection.
        /// </summary>
        public ObservableCollection<NavigationItemBaseViewModel> Children
        {
            get
            {
                return _children;
            }
        }
        
        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set 
            {
                _imageSource = value;
            }
        }

        public int ImageWidth
        {
            get
            {
                return _imageWidth;
            }
            set
            {
                _imageWidth = value;
            }
        }

        public int ImageHeight
        {
            get
            {
                return _imageHeight;
            }
            set
            {
                _imageHeight = value;
            }
        }

        /// <summary>
        /// Chooses by severity: errors first, then warnings, then infos, otherwise the blank pixel.
        /// </summary>
        public virtual string NotificationImageSource
        {
            get
            {
                if (HasErrors)
                {
                    return _notificationImageSources[0];
                }
                if (HasWarnings)
                {
                    return _notificationImageSources[1];
                }
                if (HasInfos)
                {
                    return _notificationImageSources[2];
                }
                return _notificationImageSources[3];
            }
        }

        /// <summary>
        /// 16 when any error, warning or info message exists, otherwise 0, so a node without
        /// messages reserves no space for the icon.
        /// </summary>
        public int NotificationImageWidth
        {
            get
            {
                if (HasErrors || HasWarnings || HasInfos)
                {
                    return 16;
                }
                return 0;
            }
        }

        #region Visibility Properties

        #region Errors

        /// <summary>
        /// Indicates if there are error messages to be displayed.
        /// </summary>
        /// <remarks>
        /// Should be overridden by subclasses to make adaptions to what gets displayed.
        /// </remarks>
        public virtual Visibility ErrorVisibility
        {
            // Each message type is visible only while no higher severity is present. Example: with
            // errors and infos, ErrorVisibility is Visible and InfoVisibility is Collapsed.
            get
            {
                if (HasErrors)
                    return Visibility.Visible;
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        #endregion Errors

        #region Warnings

        /// <summary>
        /// Indicates if there are warning messages to be displayed.
        /// </summary>
        /// <remarks>
        /// Should be overridden by subclasses to make adaptions to what gets displayed.
        /// </remarks>
        public virtual Visibility WarningVisibility
        {
            get
            {
                if (HasWarnings)
                {
                    if (!HasErrors)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        #endregion Warnings

        #region Infos

        /// <summary>
        /// Indicates if there are info messages to be displayed.
        /// </summary>
        /// <remarks>
        /// Should be overridden by subclasses to make adaptions to what gets displayed.
        /// </remarks>
        public virtual Visibility InfoVisibility
        {
            get
            {
                if (HasInfos)
                {
                    if (!HasWarnings && !HasErrors)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        #endregion Infos

        #region PositionCount

        /// <summary>
        /// The visibility of the element that contains the position count of a position group (plate or area)
        /// </summary>
        public virtual Visibility PositionCountVisibility
        {
            // The base node shows no position count; subclasses override this and
            // DisplayPositionCount.
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The information about the position count of a position group (plate or area)
        /// </summary>
        public virtual string DisplayPositionCount
        {
            get
            {
                return "";
            }
        }

        #endregion PositionCount

        #region MissingSampleCount

        /// <summary>
        /// The information about the sample count
        /// </summary>
        public virtual string DisplayMissingSampleCount
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// The visibility of the element that contains the sample count
        /// </summary>
        public virtual Visibility MissingSampleCountVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        #endregion MissingSampleCount

        #region StickyReaction

        /// <summary>
        /// Collapsed, with empty text below it, unless a subclass overrides it.
        /// </summary>
        public virtual Visibility StickyReactiontVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        public virtual string DisplayStickyReaction
        {
            get
            {
                return "";
            }
        }

        #endregion StickyReaction

        #region Notifications (ToolTip)

        /// <summary>
        /// Lists the notifications of this specific item.
        /// </summary>
        /// <remarks>
        /// Should be overridden by subclasses to make adaptions to what gets displayed.
        /// </remarks>
        public virtual string Notifications
        {
            get
            {
                try
                {
                    // Builds one line per message, as "DisplayName: text" when the message names a
                    // model object and as the text alone when it does not. The text is looked up
                    // by token, with the token itself passed as the second argument; no messages
                    // gives "".
                    List<string> vms = new List<string>();
                    string notificationToken;
                    foreach (ValidationMessage vm in this._validationMessages)
                    {
                        notificationToken = vm.NotificationToken.ToString();
                        if (vm.ModelObject != null)
                        {
                            vms.Add(vm.ModelObject.DisplayName + ": " + _moduleText.GetText(notificationToken, notificationToken));
                        }
                        else
                        {
                            vms.Add(_moduleText.GetText(notificationToken, notificationToken));
                        }
                    }
                    return String.Join("\n", vms);
                }
                catch (Exception exc)
                {
                    _appController.ShowErrorMessageDialog(exc.Message, exc);
                }
                return "";
            }
        }

        #endregion Notifications (ToolTip)

        #endregion Visibility Properties

        /// <summary>
        /// The setter swaps the whole list and raises nothing, the same as
        /// FetchErrorsForModelObject.
        /// </summary>
        public ReadOnlyCollection<ValidationMessage> ValidationMessages
        {
            get
            {
                return _validationMessages;
            }
            set
            {
                _validationMessages = value;
            }
        }

        /// <summary>
        /// Public entry point so other classes can raise change notifications for this node's
        /// computed properties.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            RaisePropertyChanged(property);
        }

        /// <summary>
        /// Scans the list on every read and stops at the first error. On an exception it shows an
        /// error dialog and returns false.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                try
                {
                    foreach (ValidationMessage message in _validationMessages)
                    {
                        if (message.NotificationType == NotificationType.Error)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch (Exception exc)
                {
                    _appController.ShowErrorMessageDialog(exc.Message, exc);
                }
                return false;
            }
        }

        /// <summary>
        /// Same scan as HasErrors, but for warnings.
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                try
                {
                    foreach (ValidationMessage message in _validationMessages)
                    {
                        if (message.NotificationType == NotificationType.Warning)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch (Exception exc)
                {
                    _appController.ShowErrorMessageDialog(exc.Message, exc);
                }
                return false;
            }
        }

        /// <summary>
        /// Same scan as HasErrors, but for infos.
        /// </summary>
        public bool HasInfos
        {
            get
            {
                try
                {
                    foreach (ValidationMessage message in _validationMessages)
                    {
                        if (message.NotificationType == NotificationType.Info)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch (Exception exc)
                {
                    _appController.ShowErrorMessageDialog(exc.Message, exc);
                }
                return false;
            }
        }

        #endregion PROPERTIES

        public virtual void Dispose()
        {
            // Unsubscribes first, so the controller stops calling into this node before its fields
            // are set to null.
            _appController.NotifyDataChangedEvent -= AppControllerNotifyDataChangedEvent;
            _parent = null;
            _modelObject = null;
            _imageSource = null;
            _validationMessages = null;
            _moduleText = null;
            // Children are removed from this node's list but are not disposed here.
            _children.Clear();
            _children = null;
        }
    }
}
