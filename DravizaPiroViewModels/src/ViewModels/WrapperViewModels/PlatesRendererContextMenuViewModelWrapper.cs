/*
 * Builds the plate view's right-click menu as a read-only list of menu view models, rebuilt on
 * every read of ViewModels from the selection given to the constructor and from the current
 * project. ViewModels lays out the top-level entries in a fixed order and calls private helpers
 * that turn project content (sample, reaction, standard, normalization, dilution and storage
 * groups, functional areas, favorite plates) into child entry lists. Each entry comes from the
 * inherited GetViewModel, which takes a display key, an icon URI, optional child entries, an icon
 * size, a command and one more argument. Which entries are enabled depends on the runtime types of
 * the selected items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Input;
using Draviza.Piro.AppController.Interfaces;
using AppController = Draviza.Piro.AppController;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.ViewModels.ViewModels.DomainViewModels;
using Domain = Draviza.Piro.Domain;
using Draviza.Common.Utils;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// Menu source for the plate renderer; it holds references only, and all menu content is
    /// computed on demand in the property getters below.
    /// </summary>
    public class PlatesRendererContextMenuViewModelWrapper : ContextMenuViewModelWrapper
    {
        /// <summary>
        /// The selection the menu is built for; the enable rules in ViewModels and the two
        /// Should... properties enumerate it on every read.
        /// </summary>
        private IEnumerable<ModelBase> _selectedItems;
        /// <summary>
        /// Supplies the favorite plates per category that fill the add-plate and change-tip-rack
        /// submenus.
        /// </summary>
        private IPlateRepository _plateRepository;
        /// <summary>
        /// Owner of most commands bound to the entries (add plate, groups, standards,
        /// normalization, dilution, storage, functions).
        /// </summary>
        private PlatesViewModel _platesViewModel;
        /// <summary>
        /// Gives access to the current project, the transports toggle state and a second selection
        /// list read by AreOnlyTipsSelected.
        /// </summary>
        private IApplicationController _applicationController;
        /// <summary>
        /// Owner of the edit, zoom and show-transports commands.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;


        /// <summary>
        /// Stores the five references as given, with no checks; any null reference only fails
        /// later, when the menu is read.
        /// </summary>
        public PlatesRendererContextMenuViewModelWrapper(IEnumerable<ModelBase> selectedItems, IPlateRepository plateRepository, PlatesViewModel platesViewModel, IApplicationController applicationController, MainWindowViewModel mainWindowViewModel)
        {
            _selectedItems = selectedItems;
            _plateRepository = plateRepository;
            _platesViewModel = platesViewModel;
            _applicationController = applicationController;
            _mainWindowViewModel = mainWindowViewModel;
        }
        /// <summary>
        /// Creates a new list and new view models on every get, so callers see the project and
        /// selection state at the moment of the read. The order is: project, zoom, delete, edit
        /// commands, transports toggle, plates, functions, sample groups, reactions, standards,
        /// normalization, dilution, storage.
        /// </summary>
        public override ReadOnlyCollection<PlatesRendererContextMenuViewModel> ViewModels
        {
            get
            {
                // Null entries are added between blocks of items, so whatever consumes this list
                // has to accept null elements.
                List<PlatesRendererContextMenuViewModel> outViewModels = new List<PlatesRendererContextMenuViewModel>();

                // The first two entries are submenus built by the private properties further down
                // in this class.
                outViewModels.Add(ProjectContextMenu);
                outViewModels.Add(ZoomMenuItem);

                // Icons are addressed with pack URIs into the assembly named by the branding
                // service, so the same image paths work under any branding.
                outViewModels.Add(GetViewModel("DeleteLabel", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Delete-icon-16.png"), null, 16, 16, _mainWindowViewModel.DeleteCommand, null));
                outViewModels.Add(null);
                outViewModels.Add(GetViewModel("CutLabel", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Cut_16x16.png"), null, 16, 16, _mainWindowViewModel.CutCommand, null));
                outViewModels.Add(GetViewModel("CopyLabel", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Copy_16x16.png"), null, 16, 16, _mainWindowViewModel.CopyCommand, null));
                outViewModels.Add(GetViewModel("PasteLabel", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Paste_16x16.png"), null, 16, 16, _mainWindowViewModel.PasteCommand, null));
                outViewModels.Add(null);
                // The last argument is the negation of IsShowTransportsChecked, while IsChecked
                // below copies the flag itself. For example, with transports shown the flag is
                // true, so the argument is false and the check mark is on.
                PlatesRendererContextMenuViewModel showTransportsCheckboxViewModel = GetViewModel("ShowTransportsLabel",
                                                                                                  new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/show_transports_32x32.png"),
                                                                                                  null, 16, 16, _mainWindowViewModel.ShowTransportsCommand, (_applicationController.IsShowTransportsChecked) ? false : true);
                // Marked checkable so the entry shows a check state and not just an icon.
                showTransportsCheckboxViewModel.IsCheckable = true;
                if (_applicationController.IsShowTransportsChecked)
                {
                    showTransportsCheckboxViewModel.IsChecked = true;
                }
                else
                {
                    showTransportsCheckboxViewModel.IsChecked = false;                    
                }

                outViewModels.Add(showTransportsCheckboxViewModel);
                // The top-level AddPlateTopLevelCommand sits on the parent entry, and each plate
                // leaf in the category submenus carries AddPlateCommand with its plate.
                PlatesRendererContextMenuViewModel addPlateGroupViewModel = GetViewModel("AddPlate", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/plates.png"),
                                                                                       GetPlateCategorySubViewModels(_platesViewModel.AddPlateCommand), 16, 16, _platesViewModel.AddPlateTopLevelCommand, null);
                outViewModels.Add(null);

                outViewModels.Add(addPlateGroupViewModel);
                // A selected tip rack is changed for one of the library's tip racks (as the plates to add).
                if (ListCompareTools.ContainsOnly(_selectedItems, typeof(TipPlate)))
                {
                    outViewModels.Add(GetViewModel("ChangeTipRack", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/plates.png"), GetPlateViewModelsForPlateCategory(PlateCategory.TipRacks, _platesViewModel.ChangeRemoveTipRackCommand), 16, 16, _platesViewModel.ChangeRemoveTipRackCommand, null));
                }

                outViewModels.Add(null);


                // Shown only when at least one selected item is a functional area, content, or a
                // well position with content.
                if (ShouldDisplayRemoveFunctionalAreaContextMenu)
                {
                    PlatesRendererContextMenuViewModel removeFunctionViewModel = GetViewModel("RemoveFunction", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Delete-icon-16.png"), null, 16, 16, _platesViewModel.RemoveFunctionCommand, null);
                    outViewModels.Add(removeFunctionViewModel);
                }
                // Read into a local because the getter builds a new entry on each access. It
                // returns null when the project has no eligible functional areas, and the null
                // check keeps that case from adding an extra null entry.
                PlatesRendererContextMenuViewModel functionalAreaMenuItem = FunctionalAreaMenuItem;
                if (functionalAreaMenuItem != null)
                {
                    outViewModels.Add(functionalAreaMenuItem);
                }

                outViewModels.Add(null);

                PlatesRendererContextMenuViewModel addSamplesToGroupViewModel = GetViewModel("AddSamplesToExistingGroup", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), GetExistingSampleGroupViewModels(), 16, 16, _platesViewModel.AddSamplesToGroupCommand, null);
                // Starts enabled and is turned off by the first item whose exact type is not
                // Sample, SampleGroup, SampleArea or Position. An empty selection leaves it
                // enabled.
                addSamplesToGroupViewModel.IsEnabled = true;
                foreach (ModelBase item in _selectedItems)
                {
                    // GetType equality matches exact types only, so an instance of a subclass of
                    // any of these four types disables the entry.
                    if (item.GetType() != typeof(Sample) && item.GetType() != typeof(SampleGroup) && item.GetType() != typeof(SampleArea) && item.GetType() != typeof(Position))
                    {
                        addSamplesToGroupViewModel.IsEnabled = false;
                        break;
                    }
                }
                outViewModels.Add(addSamplesToGroupViewModel);

                PlatesRendererContextMenuViewModel removeSamplesFromGroupViewModel = GetViewModel("RemoveSamplesFromExistingGroup", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Delete-icon_16x16.png"), GetExistingSampleGroupViewModelsToRemoveSamples(), 16, 16, _platesViewModel.RemoveSamplesFromGroupCommand, null);
                // Inverse pattern: starts disabled and is turned on by the first item whose exact
                // type is Sample, SampleGroup or SampleArea. Position alone is not enough here,
                // and an empty selection leaves it disabled.
                removeSamplesFromGroupViewModel.IsEnabled = false;
                foreach (ModelBase item in _selectedItems)
                {
                    if (item.GetType() == typeof(Sample) || item.GetType() == typeof(SampleGroup) || item.GetType() == typeof(SampleArea))
                    {
                        removeSamplesFromGroupViewModel.IsEnabled = true;
                        break;
                    }
                }
                outViewModels.Add(removeSamplesFromGroupViewModel);

                PlatesRendererContextMenuViewModel createSampleGroupViewModel = GetViewModel("CreateSampleGroup", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), null, 16, 16, _platesViewModel.CreateSampleGroupCommand, null);
                // Same rule as the add-to-group entry above: enabled unless an item falls outside
                // the four exact types, and enabled for an empty selection.
                createSampleGroupViewModel.IsEnabled = true;
                foreach (ModelBase item in _selectedItems)
                {
                    if (item.GetType() != typeof(Sample) && item.GetType() != typeof(SampleGroup) && item.GetType() != typeof(SampleArea) && item.GetType() != typeof(Position))
                    {
                        createSampleGroupViewModel.IsEnabled = false;
                        break;
                    }
                }
                outViewModels.Add(createSampleGroupViewModel);
                outViewModels.Add(null);

                // The child entries list only sticky reaction groups, so SubItems.Count is zero
                // when the project has none.
                PlatesRendererContextMenuViewModel addReactionsToGroupViewModel = GetViewModel("AddReactionsToExistingReactionGroup", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Reaction_fixed_Add_16x16.png"), GetExistingReactionGroups(), 16, 16, _platesViewModel.AddReactionContentToReactionGroupCommand, null);
                // Enabled only when there is at least one sticky reaction group, the selection
                // holds positions alone, and every one of those positions is allocated to a Well.
                if (addReactionsToGroupViewModel.SubItems.Count > 0 && ListCompareTools.ContainsOnly(_selectedItems, typeof(Position)))
                {
                    bool isNonWellPositionSelected = false;
                    foreach (ModelBase item in _selectedItems)
                    {
                        // The first position not allocated to a Well stops the scan. For example,
                        // selecting two wells and one tip position disables the entry.
                        if (item is Position && !(((Position)item).Allocation is Well))
                        {
                            isNonWellPositionSelected = true;
                            break;
                        }
                    }
                    if (!isNonWellPositionSelected)
                    {
                        addReactionsToGroupViewModel.IsEnabled = true;
                    }
                    else
                    {
                        addReactionsToGroupViewModel.IsEnabled = false;
                    }
                }
                else
                {
                    addReactionsToGroupViewModel.IsEnabled = false;
                }
                outViewModels.Add(addReactionsToGroupViewModel);
                outViewModels.Add(GetViewModel("CreateReactionGroup", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Reaction_fixed_16x16.png"), null, 16, 16, _platesViewModel.CreateReactionGroupCommand, null));
                outViewModels.Add(null);
                outViewModels.Add(GetViewModel("CreateStandard", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), null, 16, 16, _platesViewModel.CreateStandardCommand, null));

                PlatesRendererContextMenuViewModel addPositionToStandardViewModel = GetViewModel("AddPositionToExistingStandard", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), GetExistingStandardDefinitionViewModels(), 16, 16, _platesViewModel.AddPositionToStandard, null);
                // Starts enabled and is turned off by the first item whose exact type is not
                // StandardContent, StandardDefinition, StandardArea or Position. An empty
                // selection leaves it enabled.
                addPositionToStandardViewModel.IsEnabled = true;
                foreach (ModelBase item in _selectedItems)
                {
                    if (item.GetType() != typeof(StandardContent) && item.GetType() != typeof(StandardDefinition) && item.GetType() != typeof(StandardArea) && item.GetType() != typeof(Position))
                    {
                        addPositionToStandardViewModel.IsEnabled = false;
                        break;
                    }
                }
                outViewModels.Add(addPositionToStandardViewModel);

                outViewModels.Add(GetViewModel("CreateStandardGroup", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), null, 16, 16, _platesViewModel.StandardGroupCreateAppCmd, null));
                // Its children list standard groups, while AddPositionToExistingStandard lists the
                // standard definitions that are not standard groups.
                outViewModels.Add(GetViewModel("AddStandardpositionToStandardGroup", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), StandardGroupAddStandardContentsChildViewModels(), 16, 16, _platesViewModel.AddStandardPositionToStandardGroupTopLevel, null));

                PlatesRendererContextMenuViewModel removeStandardPositionViewModel = GetViewModel("RemoveStandardpositionFromStandardGroup", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Delete-icon_16x16.png"), StandardGroupRemoveStandardContentsChildViewModels(), 16, 16, _platesViewModel.RemoveStandardPositionFromStandardGroupTopLevel, null);
                // Enabled by the first item of exact type StandardContent, StandardDefinition or
                // StandardArea; a selection of bare positions leaves it disabled.
                removeStandardPositionViewModel.IsEnabled = false;
                foreach (ModelBase item in _selectedItems)
                {
                    if (item.GetType() == typeof(StandardContent) || item.GetType() == typeof(StandardDefinition) || item.GetType() == typeof(StandardArea))
                    {
                        removeStandardPositionViewModel.IsEnabled = true;
                        break;
                    }
                }
                outViewModels.Add(removeStandardPositionViewModel);

                outViewModels.Add(null);

                // The selection copied as a new normalization from the position under the cursor on (e.g. after a drop).
                outViewModels.Add(GetViewModel("CreateNormalization", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), null, 16, 16, _platesViewModel.NormalizationCreateFormCopyCommand, null));
                // Both normalization and dilution put one command on the top-level entry and a
                // different per-definition command on each child entry.
                outViewModels.Add(GetViewModel("AddPositionToNormalization", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), GetExistingNormalizationDefinitions(), 16, 16, _platesViewModel.NormalizationAddPositionFirstLevelCommand, null));
                // Remove entries for normalization and dilution have no children and are never
                // disabled here.
                outViewModels.Add(GetViewModel("RemovePositionFromNormalization", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Delete-icon_16x16.png"), null, 16, 16, _platesViewModel.NormalizationRemovePositionCommand, null));

                outViewModels.Add(null);

                outViewModels.Add(GetViewModel("AddPositionToDilution", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), GetExistingDilutionDefinitions(), 16, 16, _platesViewModel.DilutionAddPositionFirstLevelCommand, null));
                outViewModels.Add(GetViewModel("RemovePositionFromDilution", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Delete-icon_16x16.png"), null, 16, 16, _platesViewModel.DilutionRemovePositionCommand, null));

                outViewModels.Add(null);

                // This entry has no command of its own; only its children carry
                // StorageAddPositionToDefinitionAppCmd.
                outViewModels.Add(GetViewModel("AddPositionToStorage", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Folder-Add-icon_16x16.png"), GetExistingStorageDefinitions(), 16, 16, null, null));

                return outViewModels.AsReadOnly();
            }
        }
        /// <summary>
        /// Compares all items in the controller's SelectedItems, not the constructor's selection,
        /// with the number of items that are exactly Position and allocated to a Tip. An empty
        /// selection gives 0 == 0, so the result is true. Three tips plus one well give 4 != 3, so
        /// it is false.
        /// </summary>
        private bool AreOnlyTipsSelected
        {
            get
            {
                int count = _applicationController.SelectedItems.Count;
                int tipCount = _applicationController.SelectedItems.Where(item => item.GetType() == typeof(Position) && (((Position)item).Allocation is Tip)).Count();
                if (count == tipCount)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// One child entry per position group of the project's SampleArea, each with a 1x1 pixel
        /// icon and the group as its last argument. The list is empty when the project has no
        /// SampleArea.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> GetExistingSampleGroupViewModels()
        {
            List<PlatesRendererContextMenuViewModel> outGroupViewModels = new List<PlatesRendererContextMenuViewModel>();

            ContentArea contentArea = _applicationController.GetCurrentProject().FindFunctionalArea<SampleArea>();
            if (contentArea == null)
            {
                return outGroupViewModels;
            }
            foreach (PositionGroup group in contentArea.PositionGroups)
            {
                outGroupViewModels.Add(GetViewModel(group.DisplayName, new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.AddSamplesToGroupCommand, group));
            }
            return outGroupViewModels;
        }
        /// <summary>
        /// Same source as GetExistingSampleGroupViewModels, but the list opens with a
        /// RemoveFromAllGroups entry whose last argument is null, followed by a null entry and then
        /// one entry per group. The list is empty if there is no SampleArea.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> GetExistingSampleGroupViewModelsToRemoveSamples()
        {
            List<PlatesRendererContextMenuViewModel> outGroupViewModels = new List<PlatesRendererContextMenuViewModel>();

            ContentArea contentArea = _applicationController.GetCurrentProject().FindFunctionalArea<SampleArea>();
            if (contentArea == null)
            {
                return outGroupViewModels;
            }
            outGroupViewModels.Add(GetViewModel("RemoveFromAllGroups", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.RemoveSamplesFromGroupCommand, null));
            outGroupViewModels.Add(null);
            foreach (PositionGroup group in contentArea.PositionGroups)
            {
                outGroupViewModels.Add(GetViewModel(group.DisplayName, new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.RemoveSamplesFromGroupCommand, group));
            }
            return outGroupViewModels;
        }
        /// <summary>
        /// Lists the StandardArea position groups that are not StandardGroup instances; standard
        /// groups get their own submenus from the two methods below.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> GetExistingStandardDefinitionViewModels()
        {
            List<PlatesRendererContextMenuViewModel> outStandards = new List<PlatesRendererContextMenuViewModel>();


            ContentArea contentArea = _applicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            if (contentArea == null)
            {
                return outStandards;
            }
            foreach (PositionGroup group in contentArea.PositionGroups)
            {
                if (!(group is StandardGroup))
                {
                    outStandards.Add(GetViewModel(group.DisplayName, new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.AddPositionToStandard, group));
                }
            }

            return outStandards;
        }
        /// <summary>
        /// One entry per standard group of the StandardArea, bound to the child-level add command
        /// with that group.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> StandardGroupAddStandardContentsChildViewModels()
        {
            List<PlatesRendererContextMenuViewModel> outStandardGroups = new List<PlatesRendererContextMenuViewModel>();

            StandardArea contentArea = _applicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            if (contentArea == null)
            {
                return outStandardGroups;
            }
            foreach (StandardGroup group in contentArea.StandardGroups)
            {
                outStandardGroups.Add(GetViewModel(group.DisplayName, new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.AddStandardPositionToStandardGroupChildLevel, group));
            }

            return outStandardGroups;
        }
        /// <summary>
        /// Like the add variant, but it opens with a remove-from-all entry whose last argument is
        /// null and a null entry before the per-group entries.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> StandardGroupRemoveStandardContentsChildViewModels()
        {
            List<PlatesRendererContextMenuViewModel> outStandardGroups = new List<PlatesRendererContextMenuViewModel>();

            StandardArea contentArea = _applicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();
            if (contentArea == null)
            {
                return outStandardGroups;
            }
            outStandardGroups.Add(GetViewModel("RemoveStandardPositionsFromAllStandardGroups", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.RemoveStandardPositionFromStandardGroupChildLevel, null));
            outStandardGroups.Add(null);
            foreach (StandardGroup group in contentArea.StandardGroups)
            {
                outStandardGroups.Add(GetViewModel(group.DisplayName, new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.RemoveStandardPositionFromStandardGroupChildLevel, @group));
            }
            return outStandardGroups;
        }

        /// <summary>
        /// The foreach casts every position group of the ReactionArea to ReactionDefinition, so a
        /// group of another type there would throw InvalidCastException. Only groups with IsSticky
        /// set get an entry.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> GetExistingReactionGroups()
        {
            List<PlatesRendererContextMenuViewModel> outGroupViewModels = new List<PlatesRendererContextMenuViewModel>();

            ReactionArea contentArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            if (contentArea == null)
            {
                return outGroupViewModels;
            }
            foreach (ReactionDefinition group in contentArea.PositionGroups)
            {
                if (group.IsSticky)
                {
                    outGroupViewModels.Add(GetViewModel(group.DisplayName, new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.AddReactionContentToReactionGroupCommand, group));
                }
            }
            return outGroupViewModels;
        }

        #region -- ZoomMenuItems --

        /// <summary>
        /// Builds a Zoom parent with no command and three children in display order fit, zoom in,
        /// zoom out. The children are attached through SubItems after the parent is created, and
        /// the parent is rebuilt on every read.
        /// </summary>
        private PlatesRendererContextMenuViewModel ZoomMenuItem
        {
            get
            {
                PlatesRendererContextMenuViewModel zoomInPlatesRendererContextMenuViewModel = GetViewModel("ZoomInButtonLabel",
                    new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Gnome-Zoom-In-32.png"),
                    null, 16, 16, _mainWindowViewModel.ZoomInCommand, null);

                PlatesRendererContextMenuViewModel zoomOutPlatesRendererContextMenuViewModel = GetViewModel("ZoomOutButtonLabel",
                    new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Gnome-Zoom-Out-32.png"),
                    null, 16, 16, _mainWindowViewModel.ZoomOutCommand, null);

                PlatesRendererContextMenuViewModel zoomFitScreenPlatesRendererContextMenuViewModel = GetViewModel("ZoomFitScreenLabel",
                    new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Gnome-Zoom-Fit-Best-32.png"),
                    null, 16, 16, _mainWindowViewModel.ZoomFitScreenCommand, null);

                List<PlatesRendererContextMenuViewModel> zoomInvOutPlatesRendererContextSubItemMenuViewModel = new List<PlatesRendererContextMenuViewModel>();

                zoomInvOutPlatesRendererContextSubItemMenuViewModel.Add(zoomFitScreenPlatesRendererContextMenuViewModel);
                zoomInvOutPlatesRendererContextSubItemMenuViewModel.Add(zoomInPlatesRendererContextMenuViewModel);
                zoomInvOutPlatesRendererContextSubItemMenuViewModel.Add(zoomOutPlatesRendererContextMenuViewModel);

                PlatesRendererContextMenuViewModel platesRendererContextMenuViewModel = GetViewModel("ZoomGroupLabel",
                    new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Zoom-16x16.png"),
                    null, 16, 16, null, null);

                platesRendererContextMenuViewModel.SubItems = zoomInvOutPlatesRendererContextSubItemMenuViewModel.AsReadOnly();

                return platesRendererContextMenuViewModel;
            }
        }
        #endregion

        #region -- AddNewFunction --

        /// <summary>
        /// Returns null when AllFunctions is empty; otherwise it returns an AddFunction parent
        /// whose children each carry AddFunctionCommand with their functional area.
        /// </summary>
        private PlatesRendererContextMenuViewModel FunctionalAreaMenuItem
        {
            get
            {
                ReadOnlyCollection<FunctionalAreaViewModel> functionalAreas = AllFunctions;
                List<PlatesRendererContextMenuViewModel> subViewModels = new List<PlatesRendererContextMenuViewModel>();

                foreach (FunctionalAreaViewModel functionalAreaViewModel in functionalAreas)
                {
                    subViewModels.Add(GetViewModel(functionalAreaViewModel.DisplayName, functionalAreaViewModel.UriImageSource, null, 16, 16, _platesViewModel.AddFunctionCommand, functionalAreaViewModel.FunctionalArea));

                    // Only the ReactionArea entry has an extra rule, and it is checked against the
                    // project's own ReactionArea, not the view model's area object.
                    if (functionalAreaViewModel.FunctionalArea is ReactionArea)
                    {
                        ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
                        if (reactionArea != null)
                        {
                            if (reactionArea.IsAutoArrange)
                            {
                                // LastOrDefault is the entry added just above for this reaction
                                // area, so only that child is disabled while auto-arrange is on.
                                subViewModels.LastOrDefault().IsEnabled = false;
                            }
                        }
                    }
                }

                if (functionalAreas.Count > 0)
                {
                    // Built directly instead of through GetViewModel, so DisplayName, Icon, image
                    // size, SubItems and Command are set here explicitly.
                    return new PlatesRendererContextMenuViewModel()
                    {
                        DisplayName = "AddFunction",
                        Icon = GetIconImage(new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/chemical-utilites-icon-32x32.png"), 16, 16),
                        ImageHeight = 16,
                        ImageWidth = 16,
                        SubItems = subViewModels.AsReadOnly(),
                        Command = _platesViewModel.FunctionalAreaAddApplicationCommand
                    };
                }
                return null;
            }
        }
        #endregion

        #region -- ProjectContextMenu --
        /// <summary>
        /// Project submenu with four children. The two open entries share OpenProjectCommand and
        /// differ only in the last argument: "OpenTemplate" for the template entry and null for the
        /// plain one.
        /// </summary>
        private PlatesRendererContextMenuViewModel ProjectContextMenu
        {
            get
            {
                List<PlatesRendererContextMenuViewModel> outChildViewModels = new List<PlatesRendererContextMenuViewModel>();

                outChildViewModels.Add(GetViewModel("NewDefaultProjectLabel", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/FolderYellow-32x32.png"), null, 16, 16, _platesViewModel.NewDefaultProjectCommand, null));
                outChildViewModels.Add(GetViewModel("NewEmptyProjectLabel", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/FolderGreen-32x32.png"), null, 16, 16, _platesViewModel.NewProjectCommand, null));
                outChildViewModels.Add(GetViewModel("OpenTemplateProjectLabel", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/FolderBlue-32x32.png"), null, 16, 16, _platesViewModel.OpenProjectCommand, "OpenTemplate"));
                outChildViewModels.Add(GetViewModel("OpenProjectLabel", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Open_32x32.png"), null, 16, 16, _platesViewModel.OpenProjectCommand, null));

                // The parent entry has no command; only its children act.
                PlatesRendererContextMenuViewModel projectContextMenu = GetViewModel("ProjectLabel", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/FolderYellow-32x32.png"), outChildViewModels, 16, 16, null, null);

                return projectContextMenu;
            }
        }

        #endregion

        /// <summary>
        /// True when the selection holds only positions, content or functional areas and is not
        /// made entirely of tip positions. An empty selection fails the type check, so it returns
        /// false.
        /// </summary>
        private bool ShouldDisplayFunctionalAreaContextMenu
        {
            get
            {
                // Only when ContainsOnly accepts the selection for Position, Content and
                // FunctionalArea does the tip check below run.
                if (ListCompareTools.ContainsOnly(_selectedItems, typeof(Position), typeof(Content), typeof(FunctionalArea)))
                {
                    // Starts true, and any non-tip position or any non-position item clears it.
                    // The loop does not break, but once the value is false it stays false.
                    bool isOnlyTipsSelected = true;
                    foreach (ModelBase item in _selectedItems)
                    {
                        if (item is Position && !(((Position)item).Allocation is Tip))
                        {
                            isOnlyTipsSelected = false;
                        }
                        else if (!(item is Position))
                        {
                            isOnlyTipsSelected = false;
                        }
                    }
                    if (isOnlyTipsSelected)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }
        private bool ShouldDisplayRemoveFunctionalAreaContextMenu
        {
            get
            {
                // Returns true at the first qualifying item, so the order of items does not matter
                // and an empty selection returns false.
                foreach (ModelBase item in _selectedItems)
                {
                    if (ReflectionUtils.IsSubClass(item.GetType(), typeof(FunctionalArea)))
                    {
                        return true;
                    }
                    else if (ReflectionUtils.IsSubClass(item.GetType(), typeof(Content)))
                    {
                        return true;
                    }
                    else if (ReflectionUtils.IsSubClass(item.GetType(), typeof(Position))
                        && ((Position)item).Allocation is Well
                        && ((Well)((Position)item).Allocation).Content != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Always returns three category entries in the order TipRacks, StandardPlates,
        /// SpecialPlates, even when a category has no favorites and its child list is empty. The
        /// same command goes to every plate leaf.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> GetPlateCategorySubViewModels(ICommand command)
        {
            List<PlatesRendererContextMenuViewModel> outSubViewModels = new List<PlatesRendererContextMenuViewModel>();
            List<PlatesRendererContextMenuViewModel> childViewModels = GetPlateViewModelsForPlateCategory(PlateCategory.TipRacks, command);
            PlatesRendererContextMenuViewModel tipPlateCategorySubViewModel = GetViewModel("TipRacks", PixelPlaceholder, childViewModels, 16, 16, null, null);
            outSubViewModels.Add(tipPlateCategorySubViewModel);
            childViewModels = GetPlateViewModelsForPlateCategory(PlateCategory.StandardPlates, command);
            PlatesRendererContextMenuViewModel standardPlateCategorySubViewModel = GetViewModel("StandardPlates", PixelPlaceholder, childViewModels, 16, 16, null, null);
            outSubViewModels.Add(standardPlateCategorySubViewModel);
            childViewModels = GetPlateViewModelsForPlateCategory(PlateCategory.SpecialPlates, command);
            PlatesRendererContextMenuViewModel specialPlateCategorySubViewModel = GetViewModel("SpecialPlates", PixelPlaceholder, childViewModels, 16, 16, null, null);
            outSubViewModels.Add(specialPlateCategorySubViewModel);

            return outSubViewModels;
        }
        /// <summary>
        /// One entry per favorite plate of the category, labelled "manufacturer: name"; a plate
        /// from maker M named P96 appears as "M: P96". Plate icons are 48x48, not the 16x16 used
        /// elsewhere.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> GetPlateViewModelsForPlateCategory(PlateCategory category, ICommand command)
        {
            List<PlatesRendererContextMenuViewModel> outViewModels = new List<PlatesRendererContextMenuViewModel>();
            foreach (Plate plate in _plateRepository.GetFavoritePlatesForCategory(category))
            {
                Uri thumbnailUri = null;
                // A non-null ThumbnailPath becomes a relative-or-absolute URI; otherwise the
                // NoImage() URI is used.
                if (plate.ThumbnailPath != null)
                {
                    thumbnailUri = new Uri(plate.ThumbnailPath, UriKind.RelativeOrAbsolute);
                }
                else
                {
                    thumbnailUri = NoImage();
                }
                PlatesRendererContextMenuViewModel plateChildViewModel = GetViewModel(plate.Manufacturer + ": " + plate.DisplayName, thumbnailUri, null, 48, 48, command, plate);
                outViewModels.Add(plateChildViewModel);
            }
            return outViewModels;
        }
        /// <summary>
        /// Returns an empty list when there is no current project. Standard, dilution and
        /// normalization areas are left out; those three kinds have their own entries further down
        /// in ViewModels.
        /// </summary>
        private ReadOnlyCollection<FunctionalAreaViewModel> AllFunctions
        {
            get
            {
                Project project = _applicationController.GetCurrentProject();
                if (project == null)
                {
                    return new List<FunctionalAreaViewModel>().AsReadOnly();
                }
                List<FunctionalArea> functionalAreas = new List<FunctionalArea>();
                foreach (FunctionalArea functionalArea in project.AllExistingFunctionalAreas)
                {
                    if (functionalArea is StandardArea || functionalArea is DilutionArea || functionalArea is NormalizationArea)
                    {
                        continue;
                    }
                    functionalAreas.Add(functionalArea);
                }

                // The filtered areas are passed to FunctionalAreaViewModelWrapper with a null
                // second argument, and its view model list becomes the result.
                FunctionalAreaViewModelWrapper functionalAreaViewModelWrapper = new FunctionalAreaViewModelWrapper(functionalAreas.AsReadOnly(), null);

                return functionalAreaViewModelWrapper.AsViewModelList;
            }
        }

        #region Not in used
        /// <summary>
        /// Two tip-state entries that bind SetTipStateCommand with TipState.Available and
        /// TipState.Unavailable; ViewModels does not read this property.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> TipsContextChildren
        {
            get
            {
                List<PlatesRendererContextMenuViewModel> outChildrenMenu = new List<PlatesRendererContextMenuViewModel>();

                PlatesRendererContextMenuViewModel availableTipViewModel = GetViewModel("MarkTipsAvailable", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.SetTipStateCommand, TipState.Available);
                outChildrenMenu.Add(availableTipViewModel);
                PlatesRendererContextMenuViewModel usedTipViewModel = GetViewModel("MarkTipsUsed", new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.SetTipStateCommand, TipState.Unavailable);
                outChildrenMenu.Add(usedTipViewModel);
                return outChildrenMenu;
            }
        }
        #endregion
        /// <summary>
        /// Every normalization position group is expected to be a NormalizationDefinition; for any
        /// other type the as-cast yields null and reading SampleGroup then throws.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> GetExistingNormalizationDefinitions()
        {
            List<PlatesRendererContextMenuViewModel> outDefinitionViewModels = new List<PlatesRendererContextMenuViewModel>();

            NormalizationArea contentArea = _applicationController.GetCurrentProject().FindFunctionalArea<NormalizationArea>();
            if (contentArea == null)
            {
                return outDefinitionViewModels;
            }
            // GroupBy keeps each sample group in order of first appearance, and flattening the
            // groups puts definitions that share a sample group next to each other. For example,
            // A(S1), B(S2), C(S1) becomes A, C, B.
            IEnumerable<IGrouping<SampleGroup, PositionGroup>> groups = contentArea.PositionGroups.GroupBy(pg => ((DilutionBase)(pg as NormalizationDefinition)).SampleGroup);

            foreach (IGrouping<SampleGroup, PositionGroup> group in groups)
            {
                foreach (PositionGroup positionGroup in group)
                {
                    PlatesRendererContextMenuViewModel viewModel = GetViewModel(positionGroup.DisplayName, new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.NormalizationAddPositionToDefinitionCommand, positionGroup);
                    outDefinitionViewModels.Add(viewModel);
                }
            }
            return outDefinitionViewModels;
        }
        /// <summary>
        /// Same grouping and flattening as for normalization, but over the DilutionArea; it expects
        /// every position group there to be a DilutionDefinition.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> GetExistingDilutionDefinitions()
        {
            List<PlatesRendererContextMenuViewModel> outDefinitionViewModels = new List<PlatesRendererContextMenuViewModel>();

            DilutionArea contentArea = _applicationController.GetCurrentProject().FindFunctionalArea<DilutionArea>();
            if (contentArea == null)
            {
                return outDefinitionViewModels;
            }
            // Grouping by SampleGroup only changes the order: definitions of one sample group
            // become adjacent, in order of first appearance.
            IEnumerable<IGrouping<SampleGroup, PositionGroup>> groups = contentArea.PositionGroups.GroupBy(pg => ((DilutionBase)(pg as DilutionDefinition)).SampleGroup);

            foreach (IGrouping<SampleGroup, PositionGroup> group in groups)
            {
                foreach (PositionGroup positionGroup in group)
                {
                    PlatesRendererContextMenuViewModel viewModel = GetViewModel(positionGroup.DisplayName, new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.DilutionAddPositionToDefinitionCommand, positionGroup);
                    outDefinitionViewModels.Add(viewModel);
                }
            }
            return outDefinitionViewModels;
        }
        /// <summary>
        /// Groups the StorageArea definitions by the component returned by GetSampleComponent and
        /// flattens the groups the same way, so definitions with the same component end up
        /// adjacent.
        /// </summary>
        private List<PlatesRendererContextMenuViewModel> GetExistingStorageDefinitions()
        {
            List<PlatesRendererContextMenuViewModel> outDefinitionViewModels = new List<PlatesRendererContextMenuViewModel>();

            StorageArea contentArea = _applicationController.GetCurrentProject().FindFunctionalArea<StorageArea>();
            if (contentArea == null)
            {
                return outDefinitionViewModels;
            }
            // Any position group that is not a StorageDefinition makes the as-cast yield null, and
            // calling GetSampleComponent on it throws.
            IEnumerable<IGrouping<StorageComponent, PositionGroup>> groups = contentArea.PositionGroups.GroupBy(pg => (pg as StorageDefinition).GetSampleComponent());

            foreach (IGrouping<StorageComponent, PositionGroup> group in groups)
            {
                foreach (PositionGroup positionGroup in group)
                {
                    PlatesRendererContextMenuViewModel viewModel = GetViewModel(positionGroup.DisplayName, new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/Pixel.png"), null, 1, 1, _platesViewModel.StorageAddPositionToDefinitionAppCmd, positionGroup);
                    outDefinitionViewModels.Add(viewModel);
                }
            }
            return outDefinitionViewModels;
        }
    }
}
