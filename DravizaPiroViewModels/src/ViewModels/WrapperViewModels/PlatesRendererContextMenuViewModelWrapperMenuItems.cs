/*
 * Builds the WPF context-menu items for a plate renderer from whatever the user has selected. The
 * MenuItems getter tests the selection in a fixed order (only arrestors, then only plates, then
 * only positions, contents or functional areas) and returns a read-only list of items with headers
 * and 16x16 icons taken from pack resources in the branding assembly. Every icon goes through
 * GetIconImage, which gives null on any failure, so such an item just shows no icon. The
 * favorite-plate helpers turn repository plates into items grouped by category, and each item
 * carries its plate as the command parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Common.Utils;
using System.Collections.ObjectModel;
using Draviza.Piro.AppController.Services;
using System.IO;
using System.Reflection;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    [Export]
    public class PlatesRendererContextMenuViewModelWrapperMenuItems {
        #region Fields

        /// <summary>
        /// Enumerated afresh on every read of MenuItems and of the two Should properties, so each
        /// menu reflects the selection's contents at that moment.
        /// </summary>
        private IEnumerable<ModelBase> _selectedItems;
        /// <summary>
        /// Read only by GetPlatesForPlateCategory to fetch the favorite plates of a category.
        /// </summary>
        private IPlateRepository _plateRepository;

        #endregion // Fields


        public PlatesRendererContextMenuViewModelWrapperMenuItems(IEnumerable<ModelBase> selectedItems, IPlateRepository plateRepository) {
            
            _selectedItems = selectedItems;
            _plateRepository = plateRepository;
        }

        /// <summary>
        /// Builds new controls on every get. The first matching branch wins, so an arrestor-only
        /// selection never reaches the plate or functional-area checks. A selection matching none
        /// of the branches yields an empty list.
        /// </summary>
        public ReadOnlyCollection<Control> MenuItems {
            get {
                var menuItems = new List<Control>();

                if (ListCompareTools.ContainsOnly(_selectedItems, typeof(Arrestor))) {
                    var addPlate = new MenuItem();
                    addPlate.Header = "AddPlate";
                    addPlate.Icon = GetIconImage(new Uri("pack://application:,,,/" + AppController.Services.BrandingService.Branding.AssemblyName + ";component/Images/desktop-icon-16x16.png", UriKind.RelativeOrAbsolute), 16, 16);                    
                    menuItems.Add(addPlate);
                } else if (ListCompareTools.ContainsOnly(_selectedItems, typeof(Plate))) {
                    
                    var removePlate = new MenuItem();
                    removePlate.Header = "RemovePlate";
                    removePlate.Icon = GetIconImage(new Uri("pack://application:,,,/" + AppController.Services.BrandingService.Branding.AssemblyName + ";component/Images/Delete-icon-16.png", UriKind.RelativeOrAbsolute), 16, 16);
                    menuItems.Add(removePlate);

                    var changePlate = new MenuItem();
                    changePlate.Header = "ChangePlate";
                    changePlate.Icon = GetIconImage(new Uri("pack://application:,,,/" + AppController.Services.BrandingService.Branding.AssemblyName + ";component/Images/desktop-icon-16x16.png", UriKind.RelativeOrAbsolute), 16, 16);
                    menuItems.Add(changePlate);                    
                    
                } else if (ShouldDisplayFunctionalAreaContextMenu) {

                    var removeFunc = new MenuItem();
                    removeFunc.Header = "RemoveFunction";
                    removeFunc.Icon = GetIconImage(new Uri("pack://application:,,,/" + AppController.Services.BrandingService.Branding.AssemblyName + ";component/Images/Delete-icon-16.png", UriKind.RelativeOrAbsolute), 16, 16);
                    menuItems.Add(removeFunc);
                    // The remove item stays in the menu but is greyed out when nothing removable
                    // is selected, which keeps the menu layout the same.
                    if (!ShouldDisplayRemoveFunctionalAreaContextMenu) {
                        removeFunc.IsEnabled = false;
                    }

                    var addFunc = new MenuItem();
                    addFunc.Header = "AddFunction";
                    addFunc.Icon = GetIconImage(new Uri("pack://application:,,,/" + AppController.Services.BrandingService.Branding.AssemblyName + ";component/Images/chemical-utilites-icon-32x32.png", UriKind.RelativeOrAbsolute), 16, 16);
                    menuItems.Add(addFunc);

                }
                return menuItems.AsReadOnly();
            }
        }

        /// <summary>
        /// True only when ListCompareTools.ContainsOnly accepts the selection as made up of
        /// Position, Content and FunctionalArea instances.
        /// </summary>
        private bool ShouldDisplayFunctionalAreaContextMenu {
            get {
                if (ListCompareTools.ContainsOnly(_selectedItems, typeof(Position), typeof(Content), typeof(FunctionalArea))) {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true at the first qualifying item and false when none qualify, including an
        /// empty selection. For two positions, one on an empty well and one on a well with content,
        /// the loop returns true on the second.
        /// </summary>
        private bool ShouldDisplayRemoveFunctionalAreaContextMenu {
            get {
                foreach (var plateFunctionalAreaModel in _selectedItems) {
                    if (ReflectionUtils.IsSubClass(plateFunctionalAreaModel.GetType(), typeof(FunctionalArea))) {
                        return true;
                    }
                    if (ReflectionUtils.IsSubClass(plateFunctionalAreaModel.GetType(), typeof(Content))) {
                        return true;
                    }
                    if (ReflectionUtils.IsSubClass(plateFunctionalAreaModel.GetType(), typeof(Position))) {
                        var position = (Position)plateFunctionalAreaModel;
                        // A position counts as removable only through its allocation: it must be a
                        // Well whose Content is set.
                        if (position.Allocation is Well) {
                            var well = (Well)position.Allocation;
                            if (well.Content != null) {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Any exception while loading the bitmap is swallowed and null is returned. The Image is
        /// given the requested size so the menu lays out the same whatever the source pixel size.
        /// </summary>
        private Image GetIconImage(Uri imageSource, int width, int height) {
            try {
                System.Windows.Media.Imaging.BitmapImage originalImage = new System.Windows.Media.Imaging.BitmapImage();
                originalImage.DecodePixelWidth = width;
                originalImage.DecodePixelHeight = height;
                originalImage.BeginInit();
                originalImage.UriSource = imageSource;
                originalImage.EndInit();
                Image image = new Image();
                image.Source = originalImage;
                image.Width = width;
                image.Height = height;
                return image;
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Groups come in the order Well, Deepwell, Microarray, with a separator between each pair.
        /// The separators are added even when a category has no favorites.
        /// </summary>
        private ReadOnlyCollection<Control> FavoritePlates(System.Windows.Input.ICommand commandToExecute) {
            List<Control> menus = new List<Control>();
            menus.AddRange(GetPlatesForPlateCategory(PlateCategory.Well, commandToExecute));
            menus.Add(new Separator());
            menus.AddRange(GetPlatesForPlateCategory(PlateCategory.Deepwell, commandToExecute));
            menus.Add(new Separator());
            menus.AddRange(GetPlatesForPlateCategory(PlateCategory.Microarray, commandToExecute));
            return menus.AsReadOnly();
        }

        private ReadOnlyCollection<Control> GetPlatesForPlateCategory(PlateCategory pc, System.Windows.Input.ICommand commandToExecute) {
            List<Control> menus = new List<Control>();
            foreach (Plate plate in _plateRepository.GetFavoritePlatesForCategory(pc)) {
                MenuItem mi = new MenuItem();
                mi.Header = plate.DisplayName;
                // The icon path joins the directory of the executing assembly and plate.ImagePath
                // with a backslash, and it is drawn at 48x48 rather than the 16x16 used above.
                mi.Icon = GetIconImage(new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + plate.ImagePath), 48, 48);
                mi.Command = commandToExecute;
                // The plate is passed as the command parameter so one shared command can tell
                // which favorite was chosen.
                mi.CommandParameter = plate;
                menus.Add(mi);
            }
            return menus.AsReadOnly();
        }
    }
}
