/*
 * Tree node for a StorageDefinition whose context menu holds one entry that removes the storage.
 * The constructor resolves the application controller from the composition container and wraps it
 * in a DeleteButtonAppCmd. Each read of ContextMenuViewModels rebuilds the menu list around a
 * freshly created item bound to that command.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Input;
using System.Windows.Markup;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ApplicationCommands.DialogMessageBox;
using Draviza.Piro.ViewModels.ViewModels.WrapperViewModels;
using System;
using Draviza.Common.Utils;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    public class StorageDefinitionTreeNodeContext : TreeNodeContext
    {
        public ICommand RemoveStorageDefinitionCommand { get; set; }

        /// <summary>
        /// One backing collection is kept for the object's lifetime, so every read of
        /// ContextMenuViewModels returns the same instance.
        /// </summary>
        private readonly ObservableCollection<TreeNodeContextMenuViewModel>
            _ctxViewModels = new AsyncObservableCollection<TreeNodeContextMenuViewModel>();
        
        private StorageDefinition  _storage;

        public StorageDefinitionTreeNodeContext(StorageDefinition storage)
        {
            _storage = storage;

            ApplicationContext applicationContext = ApplicationContext.Context();
            IApplicationController appCtrl =
                applicationContext.CompositionContainer.GetExportedValue<IApplicationController>();
            // The property has a public setter, so a replaced command is picked up the next time
            // the menu item is built.
            RemoveStorageDefinitionCommand = new DeleteButtonAppCmd(appCtrl);
        }

        public override ObservableCollection<TreeNodeContextMenuViewModel> ContextMenuViewModels
        {
            get
            {
                // Clearing first keeps exactly one item however often the getter is read; without
                // it, each read would append another entry.
                _ctxViewModels.Clear();
                _ctxViewModels.Add(RemoveStorageDefinitionViewModel);
                return _ctxViewModels;
            }
        }

        private TreeNodeContextMenuViewModel RemoveStorageDefinitionViewModel
        {
            get
            {
                // The icon is a pack URI into the assembly named by the current branding, so the
                // image comes from that assembly's Images folder at 16×16.
                return new TreeNodeContextMenuViewModel
                {
                    DisplayName = "RemoveStorageLabel",
                    Icon = GetIconImage(
                        new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName +
                                ";component/Images/Folder-Delete-icon_16x16.png", UriKind.RelativeOrAbsolute), 16, 16),
                    ImageHeight = 16,
                    ImageWidth = 16,
                    IsCheckable = false,
                    Command = RemoveStorageDefinitionCommand
                };
            }
        }

        /// <summary>
        /// Read-only; the storage is set only by the constructor.
        /// </summary>
        public StorageDefinition  Storage
        {
            get { return _storage; }
        }
    }
}
