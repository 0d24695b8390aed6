using System.Linq;

using Draviza.Piro.AppController.ImportFilters.Interfaces;

namespace VolumeImportFilter.Interface
{
    /// <summary>
    /// interface used seen from external. Generic ImportFilter interface + some VolumeImport specific function
    /// </summary>
    public interface IVolumeImportFilter : IImportFilter
    {
        /// <summary>
        /// Adds a volume-specific import step on top of the generic import filter contract.
        /// </summary>
        void Import(VolumeImportResult importResult);
    }
}
