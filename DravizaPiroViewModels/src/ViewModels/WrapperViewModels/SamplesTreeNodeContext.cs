/*
 * Supplies the context menu of the samples tree node, which has a single entry for creating a
 * sample group. The constructor resolves the application controller from the composition container
 * and builds the command once. Each read of ContextMenuViewModels builds a new collection holding
 * a new entry, and every entry is bound to that same command.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary_doc src="/Serena/serenaViewModelSummaryDoc"/>
    public class SamplesTreeNodeContext : TreeNodeContext
    {
        /// <summary>
        /// Adds a new sample group
        /// </summary>
        public ICommand AddSampleGroupCommand { get; set; }
        /// <constructor_doc src="/Serena/serenaViewModelConstructorDoc"/>
        public SamplesTreeNodeContext(SampleArea sampleArea)
        {
            AppController.Interfaces.IApplicationController appCtrl =
                ApplicationContext.Context().CompositionContainer.GetExportedValue<AppController.Interfaces.IApplicationController>();

            AddSampleGroupCommand = new SampleGroupCreateAppCmd(appCtrl);            
        }

        /// <summary_doc src="/Serena/serenaViewModelContextMenuDoc"/>
        public override ObservableCollection<TreeNodeContextMenuViewModel> ContextMenuViewModels
        {
            get
            {
                // A new collection is built on every read, so changes to one returned menu do not
                // carry over to the next read.
                ObservableCollection<TreeNodeContextMenuViewModel> contextMenuItems = new AsyncObservableCollection<TreeNodeContextMenuViewModel>();
                TreeNodeContextMenuViewModel addSampleGroup = this.AddSampleGroupViewModel;

                contextMenuItems.Add(addSampleGroup);

                return contextMenuItems;
            }
        }

        private TreeNodeContextMenuViewModel AddSampleGroupViewModel
        {
            get
            {
                // The icon's pack URI is built from the branding service's assembly name, so the
                // image is loaded from that assembly's resources; its 16 by 16 decode size matches
                // ImageHeight and ImageWidth.
                return new TreeNodeContextMenuViewModel()
                {
                    DisplayName = "AddSampleGroupLabel",
                    Icon = GetIconImage(new System.Uri(@"pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png", System.UriKind.RelativeOrAbsolute), 16, 16),
                    ImageHeight = 16,
                    ImageWidth = 16,
                    IsCheckable = false,
                    Command = AddSampleGroupCommand
                };
            }
        }
    }
}
