using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// The base of the tree node contexts whose menu is a fixed list of commands; the menu is built
    /// anew on every read.
    /// </summary>
    public abstract class CommandTreeNodeContext : TreeNodeContext
    {
        protected readonly IApplicationController _applicationController =
            ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();

        protected abstract IEnumerable<TreeNodeContextMenuViewModel> MenuEntries { get; }

        public override ObservableCollection<TreeNodeContextMenuViewModel> ContextMenuViewModels
        {
            get
            {
                AsyncObservableCollection<TreeNodeContextMenuViewModel> items = new AsyncObservableCollection<TreeNodeContextMenuViewModel>();
                foreach (TreeNodeContextMenuViewModel entry in MenuEntries)
                    items.Add(entry);
                return items;
            }
        }

        /// <summary>
        /// An entry with a 16x16 icon from the branded assembly's images; DisplayName is a text key.
        /// </summary>
        protected TreeNodeContextMenuViewModel Entry(string displayName, string iconFileName, ICommand command, object commandParameter)
        {
            return new TreeNodeContextMenuViewModel
            {
                DisplayName = displayName,
                Icon = GetIconImage(new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/" + iconFileName, UriKind.RelativeOrAbsolute), 16, 16),
                ImageHeight = 16,
                ImageWidth = 16,
                Command = command,
                CommandParameter = commandParameter
            };
        }
    }
}
