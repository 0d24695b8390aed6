using System;
using System.Collections.ObjectModel;
using Draviza.Piro.Domain;

namespace Draviza.Piro.Domain.Services
{
    /// <summary>
    /// The store of the plate definitions the program knows (plates, tip racks and their tips).
    /// </summary>
    public interface IPlateRepository
    {
        /// <summary>
        /// The version of the plate database, recorded with an executed project.
        /// </summary>
        string CurrentVersion { get; }

        /// <summary>
        /// Returns the plate definition with the given guid; throws PlateNotFoundException when
        /// there is none.
        /// </summary>
        Plate GetPlateForGuid(Guid plateGuid);

        ReadOnlyCollection<Plate> GetPlatesForCategory(PlateCategory category);

        ReadOnlyCollection<Plate> GetFavoritePlatesForCategory(PlateCategory category);

        /// <summary>
        /// Returns the tip with the given tip id of the given manufacturer, or null.
        /// </summary>
        Tip GetTipForTipIdAndManufacturerId(byte tipId, byte manufacturerId);
    }
}
