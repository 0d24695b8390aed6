using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.AppController.Services.ProjectService;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;

namespace Draviza.Piro.AppController.Services.PlateRepository
{
    /// <summary>
    /// The plate definitions the program knows, read from the library beside the program
    /// (PlateDefinitions.xml) and the repository folder below the common application data folder
    /// (Branding.RepositoryDir). Every .xml file there whose root element is
    /// PlateDefinitions holds PlateDefinition elements in the form a project file saves them, and is
    /// read by the project reader. The root's version attribute is the database version. With
    /// neither, there are no plates. The files are read on first use.
    /// </summary>
    [Export(typeof(IPlateRepository))]
    public class PlateRepository : IPlateRepository
    {
        private List<Plate> _plates;
        private string _currentVersion;

        #region IPlateRepository Members

        /// <summary>
        /// The version attributes of the repository files, distinct and in file name order, joined
        /// by "; "; null when no file has one.
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                LoadPlates();
                return _currentVersion;
            }
        }

        public Plate GetPlateForGuid(Guid plateGuid)
        {
            LoadPlates();
            Plate plate = _plates.FirstOrDefault(p => p.Guid == plateGuid);
            if (plate == null)
            {
                throw new PlateNotFoundException(plateGuid.ToString(), null);
            }
            return plate;
        }

        public ReadOnlyCollection<Plate> GetPlatesForCategory(PlateCategory category)
        {
            LoadPlates();
            return _plates.Where(p => p.PlateCategory == category).ToList().AsReadOnly();
        }

        /// <summary>
        /// The plates of the category that are marked as favorite (Plate.IsFavorite).
        /// </summary>
        public ReadOnlyCollection<Plate> GetFavoritePlatesForCategory(PlateCategory category)
        {
            return GetPlatesForCategory(category).Where(p => p.IsFavorite).ToList().AsReadOnly();
        }

        public Tip GetTipForTipIdAndManufacturerId(byte tipId, byte manufacturerId)
        {
            LoadPlates();
            foreach (Plate plate in _plates.OfType<TipPlate>())
            {
                foreach (Position position in plate.Positions)
                {
                    Tip tip = position.Allocation as Tip;
                    if (tip != null && tip.Id == tipId && tip.ManufacturerId == manufacturerId)
                    {
                        return tip;
                    }
                }
            }
            return null;
        }

        #endregion

        private void LoadPlates()
        {
            if (_plates != null)
            {
                return;
            }
            // Set before reading: the reader asks this repository for the plates read so far
            // (an unknown guid gives a new plate, a known one is reused).
            _plates = new List<Plate>();
            List<string> versions = new List<string>();

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.RepositoryDir);
            // The library shipped beside the program first, then the repository folder's files.
            List<string> files = new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlateDefinitions" + Branding.XmlFileType) }.Where(File.Exists)
                .Concat(Directory.Exists(folder) ? Directory.GetFiles(folder, "*" + Branding.XmlFileType).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>()).ToList();
            if (files.Count > 0)
            {
                XMLProjectService reader = new XMLProjectService();
                reader.PlateRepository = this;
                foreach (string file in files)
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.Load(file);
                    if (document.DocumentElement == null || document.DocumentElement.Name != "PlateDefinitions")
                    {
                        continue;
                    }
                    foreach (Plate plate in reader.ReadPlateDefinitions(document))
                    {
                        if (!_plates.Contains(plate))
                        {
                            _plates.Add(plate);
                        }
                    }
                    XmlAttribute version = document.DocumentElement.Attributes["version"];
                    if (version != null && !versions.Contains(version.Value))
                    {
                        versions.Add(version.Value);
                    }
                }
            }
            _currentVersion = versions.Count > 0 ? string.Join("; ", versions) : null;
        }
    }
}
