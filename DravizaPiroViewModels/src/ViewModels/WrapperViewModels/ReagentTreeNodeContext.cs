/*
 * Supplies the tree context menu for one reagent. Each read of ContextMenuViewModels builds a new
 * collection holding one entry. That entry runs ReagentRemoveAppCmd with the reagent as its
 * command parameter. The controller the command needs is resolved once, in the constructor.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands.Reagent;
using Draviza.Common.Utils;
using System.Windows.Controls;
using System;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels {
    /// <summary>
    /// Tree-node context for one reagent; its only menu action removes it.
    /// </summary>
    public class ReagentTreeNodeContext : TreeNodeContext {
        /// <summary>
        /// The reagent passed to the remove command; it is set once and never replaced.
        /// </summary>
        private Reagent _reagent;
        private IApplicationController _applicationController;        

        public ReagentTreeNodeContext(Reagent reagent) {
            _reagent = reagent;
            // The application controller is taken from the composition container at construction,
            // so that container must already be set up.
            _applicationController = Domain.ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();
        }

        
        /// <summary>
        /// Returns a fresh collection on every read.
        /// </summary>
        public override ObservableCollection<TreeNodeContextMenuViewModel> ContextMenuViewModels {
            get {
                // A new AsyncObservableCollection is returned through the
                // ObservableCollection-typed property.
                AsyncObservableCollection<TreeNodeContextMenuViewModel> collection = new AsyncObservableCollection<TreeNodeContextMenuViewModel>();
                TreeNodeContextMenuViewModel removeMix = RemoveMixViewModel;
                collection.Add(removeMix);
                return collection;
            }
        }

        #region "TreeNodeContextMenuViewModels"

        /// <summary>
        /// Each read builds a new menu view model and a new ReagentRemoveAppCmd instance. The icon
        /// is loaded at 16 by 16 from the branded assembly's pack URI, and the image size matches
        /// that.
        /// </summary>
        private TreeNodeContextMenuViewModel RemoveMixViewModel {
            get {
                return new TreeNodeContextMenuViewModel {
                    DisplayName = "RemoveReagentLabel",
                    Icon = GetIconImage(new Uri("pack://application:,,,/" + AppController.Services.BrandingService.Branding.AssemblyName + ";component/Images/Folder-Delete-icon_16x16.png", UriKind.RelativeOrAbsolute), 16, 16),
                    ImageHeight = 16,
                    ImageWidth = 16,
                    IsCheckable = false,
                    Command = new ReagentRemoveAppCmd(_applicationController),
                    CommandParameter = _reagent
                };
            }
        }

        #endregion // "TreeNodeContextMenuViewModels"
    }
}
