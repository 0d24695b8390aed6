/*
 * Wraps a Plate for data binding by passing its properties through and adding a thumbnail image
 * plus change notifications. The constructor queues the thumbnail load on the given dispatcher, so
 * PlateImage is null until that callback runs and raises PropertyChanged. Setting IsActive or
 * IsFavorite writes through to the Plate, raises the dependent notifications, and asks the owner
 * to refresh its bulk state. That last step happens only when Owner has been set to a
 * PlateLibraryViewModel; without such an owner, IsActiveVisibility is Collapsed.
 */
using System;
using System.IO;
using System.Waf.Applications;
using System.Waf.Foundation;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Draviza.Common.Texts;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.Plates;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    public class PlateViewModelWrapper : Model
    {
        private ViewModel _owner;
        private Plate _plate;
        private BitmapImage _plateImage;

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "PlateViewModelWrapper");

        public PlateViewModelWrapper(Plate plate, Dispatcher staDispatcher)
        {
            _plate = plate;

            // The image is created and initialised inside this queued callback rather than on the
            // constructing thread, so bindings only see it once the PlateImage notification at the
            // end fires.
            staDispatcher.BeginInvoke(DispatcherPriority.Normal,
               new DispatcherOperationCallback((param) =>
               {
                   _plateImage = new BitmapImage();
                   // Any failure to open or decode the thumbnail is swallowed, leaving an
                   // uninitialised BitmapImage in _plateImage, and the PlateImage notification is
                   // still raised.
                   try
                   {
                       using (FileStream stream = File.Open(_plate.ThumbnailPath, FileMode.Open, FileAccess.Read))
                       {
                           _plateImage.BeginInit();
                           // OnLoad reads the whole stream during EndInit, so the image stays
                           // usable after the using block closes the file.
                           _plateImage.CacheOption = BitmapCacheOption.OnLoad;
                           _plateImage.StreamSource = stream;
                           _plateImage.EndInit();
                       }
                   }
                   catch (Exception)
                   {
                   }

                   // Tell the UI to update the thumbnail image.
                   RaisePropertyChanged("PlateImage");

                   return true;
               }),
              null);
        }

        public string DisplayName { get { return _plate.DisplayName; } }

        public PlateCategory PlateCategory { get { return _plate.PlateCategory; } }
        public string TranslatedPlateCategory { get { return _moduleTexts.GetText(_plate.PlateCategory.ToString(), _plate.PlateCategory.ToString()); } }

        public bool IsActive
        {
            get { return _plate.IsActive; }
            set
            {
                _plate.IsActive = value;

                // Activating a plate also marks it favourite, but deactivating leaves IsFavorite
                // unchanged.
                if (value)
                {
                    IsFavorite = true;
                    RaisePropertyChanged("IsFavorite");
                }

                // IsFavoriteEnabled mirrors IsActive, so it is re-announced on every set, whether
                // the value is true or false.
                RaisePropertyChanged("IsFavoriteEnabled");

                // The exact type comparison means an owner that is a subclass of
                // PlateLibraryViewModel is not notified.
                if (_owner != null &&
                    _owner.GetType() == typeof(PlateLibraryViewModel))
                {
                    (_owner as PlateLibraryViewModel).RaiseActivateAllPlates();
                }
            }
        }


        public bool IsFavorite
        {
            get { return _plate.IsFavorite; }
            set
            {
                _plate.IsFavorite = value;

                if (_owner != null &&
                    _owner.GetType() == typeof(PlateLibraryViewModel))
                {
                    (_owner as PlateLibraryViewModel).RaiseFavoriteAllPlates();
                }
            }
        }

        public Visibility IsActiveVisibility
        {
            get
            {
                if (_owner != null &&
                    _owner.GetType() == typeof(PlateLibraryViewModel))
                {
                    return (_owner as PlateLibraryViewModel).IsActiveVisibility;
                }
                else
                {
                    return Visibility.Collapsed;
                }

            }
        }

        /// <summary>
        /// Favourite toggling is offered only for active plates.
        /// </summary>
        public bool IsFavoriteEnabled { get { return _plate.IsActive; } }
        /// <summary>
        /// Write-only, and it must be assigned before the owner-dependent notifications and
        /// IsActiveVisibility can take effect.
        /// </summary>
        public ViewModel Owner { set { _owner = value; } }

        public int PositionCount { get { return _plate.Positions.Count; } }
        public string Manufacturer { get { return _plate.Manufacturer; } }

        public BitmapImage PlateImage { get { return _plateImage; } }

        public Plate Plate { get { return _plate; } }

        public string PlateCategoryTag { get { return _plate.PlateCategory.ToString(); } }
        /// <summary>
        /// Returns the same category string as PlateCategoryTag.
        /// </summary>
        public string Tag { get { return _plate.PlateCategory.ToString(); } }
    }
}
