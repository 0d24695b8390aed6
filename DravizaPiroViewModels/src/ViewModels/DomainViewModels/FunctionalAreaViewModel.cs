/*
 * Wraps a FunctionalArea for a menu entry, giving its display name and an icon path built from the
 * area's runtime type.
 */
using System;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.Domain;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.ViewModels.ViewModels.DomainViewModels
{
    /// <summary>
    /// A functional area in a menu: its name and the icon of its type.
    /// </summary>
    public class FunctionalAreaViewModel : ViewModelBase
    {
        public FunctionalAreaViewModel(FunctionalArea functionalArea)
        {
            _wrappedObject = functionalArea;
        }

        public FunctionalArea FunctionalArea
        {
            get { return (FunctionalArea)_wrappedObject; }
        }

        public string DisplayName
        {
            get { return _wrappedObject.DisplayName; }
        }

        public Uri UriImageSource
        {
            // The icon is a resource in the branding assembly named after the runtime type, so a
            // StandardArea maps to Images/StandardArea_16x16.png, and each subclass needs an image
            // of its own.
            get { return new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/" + _wrappedObject.GetType().Name + "_16x16.png"); }
        }
    }
}
