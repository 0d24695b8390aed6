using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    /// <summary>
    /// The base of the context menus: the entries, built by the derived menu, and the helpers
    /// that make an entry with its icon.
    /// </summary>
    public abstract class ContextMenuViewModelWrapper : TreeNodeContext
    {
        public abstract ReadOnlyCollection<PlatesRendererContextMenuViewModel> ViewModels { get; }

        /// <summary>
        /// A transparent pixel, for entries that show no icon but keep the text aligned.
        /// </summary>
        protected Uri PixelPlaceholder
        {
            get { return ImageUri("Pixel.png"); }
        }

        protected Uri NoImage()
        {
            return ImageUri("NoImage.png");
        }

        protected PlatesRendererContextMenuViewModel GetViewModel(string displayName, Uri imageSource, List<PlatesRendererContextMenuViewModel> subItems,
            int imageWidth, int imageHeight, ICommand command, object commandParameter)
        {
            return new PlatesRendererContextMenuViewModel
            {
                DisplayName = displayName,
                Icon = GetIconImage(imageSource, imageWidth, imageHeight),
                ImageWidth = imageWidth,
                ImageHeight = imageHeight,
                SubItems = (subItems ?? new List<PlatesRendererContextMenuViewModel>()).AsReadOnly(),
                Command = command,
                CommandParameter = commandParameter
            };
        }

        private static Uri ImageUri(string fileName)
        {
            return new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/" + fileName);
        }
    }
}
