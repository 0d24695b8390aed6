/*
 * Builds the context menu for a normalization definition's tree node. The constructor resolves the
 * application controller from the composition container, keeps the definition and creates one
 * remove command. Each read of the menu property then wraps that command in a single menu entry
 * that carries the stored definition as its command parameter.
 */
using System;
using System.Collections.ObjectModel;
using Draviza.Common.Utils;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands.Normalization;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using System.Windows.Input;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;


namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Tree node for a normalization definition. Its context menu offers only removal.
    /// </summary>
    public class NormalizationTreeNodeContext : TreeNodeContext
    {
        #region Fields

        private NormalizationDefinition _normalizationDefinition;
        private IApplicationController _applicationController;

        #endregion

        #region public Properties

        /// <summary>
        /// The setter is public, and each new menu entry reads this property when it is built, so
        /// replacing the command changes only entries built afterwards.
        /// </summary>
        public ICommand RemoveNormalizationCommand { get; set; }

        #endregion


        public NormalizationTreeNodeContext(NormalizationDefinition normalization)
        {
            // This needs the composition container to be set up before any node is constructed; if
            // it is null, this line throws.
            _applicationController = ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();
            _normalizationDefinition = normalization;

            // A node creates one command, and every menu entry built for that node shares it.
            RemoveNormalizationCommand = new NormalizationDefinitionRemoveAppCmd(_applicationController);
        }

        /// <summary>
        /// A new collection is built on every read, so each opening of the menu gets fresh view
        /// models.
        /// </summary>
        public override ObservableCollection<TreeNodeContextMenuViewModel> ContextMenuViewModels
        {
            get
            {
                AsyncObservableCollection<TreeNodeContextMenuViewModel> viewModels = new AsyncObservableCollection<TreeNodeContextMenuViewModel>();

                // Remove
                TreeNodeContextMenuViewModel removeViewModel = RemoveNormalizationViewModel();
                viewModels.Add(removeViewModel);

                return viewModels;
            }
        }

        private TreeNodeContextMenuViewModel RemoveNormalizationViewModel()
        {
            // The icon is a resource in the branded assembly, found through its assembly name and
            // loaded at 16 by 16 pixels.
            TreeNodeContextMenuViewModel viewModel = new TreeNodeContextMenuViewModel
            {
                Icon = GetIconImage(new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Delete-icon_16x16.png", UriKind.RelativeOrAbsolute), 16, 16),
                ImageHeight = 16,
                ImageWidth = 16,
                IsCheckable = false,
                Command = RemoveNormalizationCommand,
                DisplayName = "RemoveNormalizationLabel",
                CommandParameter = _normalizationDefinition
            };

            return viewModel;
        }
    }

}
