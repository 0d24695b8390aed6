/*
 * Defines the Rotor Gene sample types and a writer that holds the target location, encoding,
 * export type and the plate to export. The plate is assigned separately through PlateToExport,
 * while the other three come from the constructor. The helpers build XML elements and attributes
 * on a caller's XmlDocument.
 */
using System;
using System.Text;
using System.Xml;
using Draviza.Common;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel;
namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.Writer
{
    /// <summary>
    /// The explicit values are kept as written; the numbering skips 4.
    /// </summary>
    public enum SampleType { None = 0, Standard = 1, Sample = 2, NonTemplateControl = 3, PTC = 5, NTC = 6, Calibrator = 7 };

    public partial class RotorGeneExportWriter : IReactionExportWriter
    {
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        private String _location;
        private Encoding _encoding;
        private Draviza.Piro.Domain.FluidPlate _plateToExport;
        private RotorGeneExportType _rotorGeneExportType;
        /// <summary>
        /// 0xFFFFFF is the colour used for positions without a reaction.
        /// </summary>
        private int _emptyReactionPositionColor = 0xFFFFFF;

        public RotorGeneExportWriter(String location, Encoding encoding, RotorGeneExportType rotorGeneExportType)
        {
            this._location = location;
            this._encoding = encoding;
            this._rotorGeneExportType = rotorGeneExportType;
        }

        /// <summary>
        /// The filter's Export reads this to enumerate positions, so it must be set before Export
        /// runs.
        /// </summary>
        public Draviza.Piro.Domain.FluidPlate PlateToExport
        {
            get { return _plateToExport; }
            set { _plateToExport = value; }
        }

        /// <summary>
        /// The element is created but not attached; the caller must insert it into the tree.
        /// </summary>
        private XmlNode GetXmlNode(XmlDocument doc, String name)
        {
            return doc.CreateElement(name);
        }

        private XmlNode GetXmlNode(XmlDocument doc, String name, String value)
        {
            XmlNode node = doc.CreateElement(name);
            // InnerText stores the value as text, so characters such as "<" are escaped when
            // saved.
            node.InnerText = value;
            return node;
        }

        /// <summary>
        /// The attribute is not attached to any element, and its value comes from ToString, e.g. an
        /// int 5 becomes "5".
        /// </summary>
        private XmlAttribute GetXmlAttribute(XmlDocument doc, String attName, object attValue)
        {
            XmlAttribute newAtt = doc.CreateAttribute(attName);
            // A null value leaves the attribute present but empty.
            if (attValue != null)
                newAtt.InnerText = attValue.ToString();
            return newAtt;
        }
    }
}
