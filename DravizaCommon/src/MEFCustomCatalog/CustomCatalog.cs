/*
 * Passes every part and export query straight to the catalog given at construction, so a container
 * built on it sees exactly that catalog's contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;

namespace Draviza.Common.MEFCustomCatalog
{
    /// <summary>
    /// A catalog that offers the parts and exports of the catalog it wraps.
    /// </summary>
    public class CustomCatalog : ComposablePartCatalog
    {
        private readonly ComposablePartCatalog _catalog;

        public CustomCatalog(ComposablePartCatalog catalog)
        {
            _catalog = catalog;
        }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            get { return _catalog.Parts; }
        }

        /// <summary>
        /// Returns the wrapped catalog's matches for the import unchanged, with no filtering or
        /// caching here.
        /// </summary>
        public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition definition)
        {
            return _catalog.GetExports(definition);
        }
    }
}
