using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Draviza.Piro.AppController.ImportFilters.Interfaces;
using System.Management.Instrumentation;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using System;

namespace Draviza.Piro.AppController.ImportFilters
{
	/// <summary>
	/// Container class holding import filters, which can be integrated as plug-ins.
	/// It provides methods for retrieving the registered import filters as and adapted for graphical components,
	/// e.g. menu entries or <see cref="IImportFilter"/> wizards.
	/// </summary>
	[Export]
	public class ImportFilterRegistry
	{
		#region Properties

		#region _importFilterList

		/// <summary>
		/// MEF fills this list on composition, so it is null until the registry has been composed.
		/// Every member below reads it unguarded and would throw before that.
		/// </summary>
		[ImportMany]
		private List<IImportFilter> _importFilterList;

		/// <summary>
		/// Read-Only access to the <see cref="_importFilterList"/>;.
		/// </summary>
		public ReadOnlyCollection<IImportFilter> ImportFilters
		{
			get
			{
				// A read-only wrapper over the live list, so filters registered later still show
				// up through a view already handed out.
				return _importFilterList.AsReadOnly();
			}
		}

		#endregion

		#endregion

		#region Methods


		/// <summary>
		/// Register an <see cref="IImportFilter"/>
		/// </summary>
		/// <param name="filter">The <see cref="IImportFilter"/> to be added</param>
		public void RegisterImportFilter(IImportFilter filter)
		{
			// Duplicates are not checked. A second filter with the same name is never returned by
			// the name lookup, because the first match wins.
			_importFilterList.Add(filter);
		}


		/// <summary>
		/// Gets an <see cref="IImportFilter"/> with the specified <paramref name="name"/>.
		/// </summary>
		/// <param name="name">The filter name its looking for.</param>
		/// <returns>>An instance of <see cref="IImportFilter"/>.</returns>
		/// <exception cref="InstanceNotFoundException"/>
		public IImportFilter GetImportFilterForName(string name)
		{
			// Name matching is ordinal and case-sensitive. A filter whose FilterName is null makes
			// this lambda throw.
			var result = _importFilterList.Where(f => f.FilterName.Equals(name)).FirstOrDefault();

			if (result == null)
				throw new InstanceNotFoundException();

			return result;
		}


		/// <summary>
		/// Gets a read-only list of currently registered <see cref="ImportFilterType"/>s.
		/// This is currently used when have to determine wether start-up should
		/// show certain menu entries or not.
		/// </summary>
		/// <value>
		/// A read-only list of <see cref="List{ImportFilterType}"/>.
		/// </value>
		public ReadOnlyCollection<ImportFilterType> RegisteredImportTypes
		{
			get
			{
				// The set drops duplicate types: three filters across two types give two entries.
				// List order follows the HashSet and is not guaranteed.
				var result = new HashSet<ImportFilterType>();
				foreach (var filter in _importFilterList)
				{
					result.Add(filter.FilterType);
				}

				return result.ToList().AsReadOnly();
			}
		}


		/// <summary>
		/// Returns a read-only list of <see cref="IImportFilter"/> objects for the given <see cref="ImportFilterType"/>.
		/// </summary>
		/// <param name="filterType">Type of the filter.</param>
		/// <returns>A read-only list of <see cref="IImportFilter"/></returns>
		public ReadOnlyCollection<IImportFilter> GetAllImportFiltersForType(ImportFilterType filterType)
		{
			var result = _importFilterList.Where(filter => filter.FilterType == filterType).ToList();
			return result.AsReadOnly();
		}


		/// <summary>
		/// Gets the icon location of an icon suitable for the given filter type.
		/// </summary>
		/// <param name="importType">Type of the import.</param>
		/// <returns>A string containing the absolute path of the graphical resource.</returns>
		public string GetIconLocationForImportType(ImportFilterType importType)
		{
			// Only the two known types get an icon. Any other type yields an empty string, and
			// callers must handle that.
			switch (importType)
			{
				case ImportFilterType.SampleDataImport:
					// Only AbsolutePath of the pack URI is returned, so scheme and authority are
					// dropped and the resource part remains.
					return new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/sample_data-32x32.png", UriKind.RelativeOrAbsolute).AbsolutePath;
				case ImportFilterType.VolumeDataImport:
					return new Uri("pack://application:,,,/" + BrandingService.Branding.AssemblyName + ";component/Images/beaker_empty-32x32.png", UriKind.RelativeOrAbsolute).AbsolutePath;
				default:
					return "";
			}
		}

		#endregion
	}
}
