/*
 * Supplies the context menu for a tree node that represents a StandardDefinition. The constructor
 * resolves IApplicationController from the application's composition container and creates both
 * remove commands up front. Each read of ContextMenuViewModels builds a fresh one-item menu. That
 * single remove entry uses the group command or the single-standard command, depending on the
 * standard's runtime type.
 */
using System;
using System.Collections.ObjectModel;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands.Standard;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    public class StandardTreeNodeContext : TreeNodeContext
    {
        private StandardDefinition _standard;
        private readonly IApplicationController _appController;

        public System.Windows.Input.ICommand RemoveStandardCommand { get; set; }
        public System.Windows.Input.ICommand RemoveStandardGroupCommand { get; set; }

        public StandardTreeNodeContext(StandardDefinition standard)
        {
            _standard = standard;
            _appController = ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();

            RemoveStandardCommand = new StandardRemoveAppCmd(_appController);
            RemoveStandardGroupCommand = new StandardGroupRemoveAppCmd(_appController);
        }

        public override ObservableCollection<TreeNodeContextMenuViewModel> ContextMenuViewModels
        {
            get
            {
                // A new collection is built on every read, so callers never share or mutate a
                // cached menu.
                var items = new AsyncObservableCollection<TreeNodeContextMenuViewModel>();

                TreeNodeContextMenuViewModel removeStandard = RemoveStandardViewModel;
                items.Add(removeStandard);

                return items;
            }
        }

        private TreeNodeContextMenuViewModel RemoveStandardViewModel
        {
            get
            {
                TreeNodeContextMenuViewModel vm = new TreeNodeContextMenuViewModel();


                // The pack URI is assembled from the branding assembly name, so the icon is
                // resolved from whichever assembly the current branding names.
                vm.Icon = GetIconImage(new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Delete-icon_16x16.png", UriKind.RelativeOrAbsolute), 16, 16);

                vm.ImageHeight = 16;
                vm.ImageWidth = 16;
                vm.IsCheckable = false;

                // A StandardGroup gets the group-removal command and label key, and any other
                // StandardDefinition gets the single-standard ones; DisplayName holds the key
                // string as written.
                if (_standard is StandardGroup)
                {
                    vm.Command = RemoveStandardGroupCommand;
                    vm.DisplayName = "RemoveStandardGroupLabel";
                }
                else
                {
                    vm.Command = RemoveStandardCommand;
                    vm.DisplayName = "RemoveStandardLabel";
                }
                // The wrapped standard is passed as the command parameter, so the chosen command
                // receives this node's definition when invoked.
                vm.CommandParameter = _standard;

                return vm;

            }
        }
    }
}
