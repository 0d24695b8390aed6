using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using System.Windows;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.AppController.ExportFilters
{
    /// <summary>
    /// This class resisters all available export filters. Export filters derived from IExportFilter are 
    /// imported through MEF.
    /// </summary>
    [Export]
    public class ExportFilterRegistry
    {
        //Imports all available filters
        [ImportMany]
        private List<IExportFilter> _exportFilterList;

        /// <summary>
        /// All registered export filters.
        /// </summary>
        public ReadOnlyCollection<IExportFilter> ExportFilters
        {
            get
            {
                // AsReadOnly wraps the live list, so filters registered later through
                // RegisterExportFilter appear in the returned collection as well.
                return _exportFilterList.AsReadOnly();
            }
        }

        /// <summary>
        /// Adds a new filter to the list. Every filter which should be available in PIRO must be
        /// registered on initialization.
        /// </summary>
        /// <param name="filter">
        /// Filter which shoulb be added to the registry.
        /// </param>
        public void RegisterExportFilter(IExportFilter filter)
        {
            // No duplicate check is made; registering the same filter twice makes it appear twice
            // in every query.
            _exportFilterList.Add(filter);
        }

        /// <summary>
        /// Returns an filter with a specific name. 
        /// </summary>
        /// <param name="name">
        /// The name of the filter. The name can be found in the <see cref="IExportFilter.FilterName"/> property.
        /// </param>
        /// <returns>
        /// The first filter with the given name
        /// </returns>
        public IExportFilter GetExportFilterForName(string name)
        {
            // Matching is case-sensitive and ordinal through string.Equals; a filter whose
            // FilterName is null throws NullReferenceException while the list is searched.
            IExportFilter exportFilter = _exportFilterList.Where(f => f.FilterName.Equals(name)).FirstOrDefault();
            // An unknown name throws instead of returning null, so callers must catch the
            // exception or know that the name exists.
            if(exportFilter == null) throw new System.Management.Instrumentation.InstanceNotFoundException();
            return exportFilter;
        }

        /// <summary>
        /// All registered ExportFilterTypes. The list is used e.g. to provide a group by function in the
        /// print preview.
        /// </summary>
        public ReadOnlyCollection<ExportFilterType> RegisteredExportTypes
        {
            get
            {
                // The HashSet removes duplicate types; the order of the result is not guaranteed
                // to follow the order in which filters were registered.
                var typeList = new HashSet<ExportFilterType>();
                foreach (var filter in _exportFilterList)
                {
                    typeList.Add(filter.FilterType);
                }
                return typeList.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Returns a collection of filters matching a specified type. e.g. this can be used to 
        /// provide export functions which are only valid in a given context
        /// </summary>
        /// <param name="filterType">
        /// The type of the filters
        /// </param>
        /// <returns>
        /// A collection of filters with a matching type
        /// </returns>
        public ReadOnlyCollection<IExportFilter> GetAllExportFiltersForType(ExportFilterType filterType)
        {  
            // ToList takes a snapshot, so filters registered later are not included, unlike
            // ExportFilters.
            var filterList = _exportFilterList.Where(filter => filter.FilterType == filterType).ToList();
            return filterList.AsReadOnly();
        }


        public string GetIconLocationForExportType(ExportFilterType exportType)
        {
            //Icon for StoageLocationExport
            if (exportType == ExportFilterType.StorageInfoExport)
            {
                // AbsolutePath returns only the path part of the pack URI, without the scheme and
                // authority, and it is still URL-escaped.
                return new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/storageInfoExport-32x32.png", UriKind.RelativeOrAbsolute).AbsolutePath;
            }
            //Icon for ContentReactionExport
            if (exportType == ExportFilterType.ReactionExport)
            {
                return new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/sample_data-32x32.png", UriKind.RelativeOrAbsolute).AbsolutePath;
            }

            //Default Icon
            return "";
        }
    }
}
