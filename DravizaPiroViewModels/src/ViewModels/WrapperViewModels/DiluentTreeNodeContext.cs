/*
 * Supplies the tree context menu for a diluent node, which holds a single remove entry bound to
 * that diluent. The application controller is taken from the composition container when the node
 * is constructed.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using Draviza.Common.Utils;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.ViewModels.ApplicationCommands.Diluent;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.ViewModels.ApplicationCommands.Standard;
using Draviza.Piro.ViewModels.ApplicationCommands.Normalization;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    #region Public Classes

    public class DiluentTreeNodeContext : TreeNodeContext
    {
        #region Fields

        private Diluent _diluent;
        private IApplicationController _applicationController;

        #endregion Fields

        #region Constructors

        public DiluentTreeNodeContext(Diluent diluent)
        {
            _diluent = diluent;
            // Resolved from the global composition container, because the factory in
            // TreeNodeContext passes only the diluent.
            _applicationController = ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();
        }

        #endregion Constructors

        #region Private Properties

        private TreeNodeContextMenuViewModel RemoveDiluentViewModel
        {
            get
            {
                // Each read builds a new menu entry with a 16×16 icon, and its command removes the
                // diluent given as the CommandParameter.
                TreeNodeContextMenuViewModel tncmVm = new TreeNodeContextMenuViewModel()
                {
                    DisplayName = "RemoveDiluentLabel",
                    Icon = GetIconImage(new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Delete-icon_16x16.png", UriKind.RelativeOrAbsolute), 16, 16),
                    ImageHeight = 16,
                    ImageWidth = 16,
                    IsCheckable = false,
                    Command = new DiluentRemoveAppCmd(_applicationController),
                    CommandParameter = _diluent
                };
                return tncmVm;
            }
        }


        #endregion Private Properties

        public override ObservableCollection<TreeNodeContextMenuViewModel> ContextMenuViewModels
        {
            get
            {
                // Builds a new one-item collection on every read, so the menu always reflects the
                // current diluent and controller.
                AsyncObservableCollection<TreeNodeContextMenuViewModel> result = new AsyncObservableCollection<TreeNodeContextMenuViewModel>();

                TreeNodeContextMenuViewModel removeDiluentViewModel = RemoveDiluentViewModel;
                result.Add(removeDiluentViewModel);
                return result;
            }
        }
    }

    #endregion Public Classes
}
