using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Draviza.Piro.AppController.ExportFilters;
using Draviza.Piro.Domain;
using Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.ViewModel;

namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.Writer
{
    public partial class RotorGeneExportWriter
    {
        /// <summary>
        /// The colours of the targets, in the order the targets first appear on the plate.
        /// </summary>
        private static readonly int[] _targetColors = { 0xFF0000, 0x0000FF, 0x008000, 0xFF8000, 0x800080, 0x008080, 0x808000, 0xFF00FF };

        /// <summary>
        /// Writes the run file: one page with all reactions, or, with an evaluation-page layout, one
        /// page per reaction or per mix. Each page lists every position of the plate in order (the
        /// rotor position is its place in the list); a position whose reaction is on the page carries
        /// its sample name and id, sample type, target name, concentration and the target's colour,
        /// any other is empty. A plate without reactions throws before a file is made.
        /// </summary>
        public void Write(List<ReactionExport> reactionExports)
        {
            List<String> targets = reactionExports.Where(r => r.ReactionDefinition != null).Select(GetTargetName).Distinct().ToList();
            if (targets.Count == 0)
                throw new InvalidOperationException("The plate holds no reactions.");
            // null stands for the one page that holds all reactions.
            List<String> pages = this._rotorGeneExportType == RotorGeneExportType.EvaluationPageNone ? new List<String> { null } : targets;

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", this._encoding.WebName, null));
            XmlNode samplesNode = doc.AppendChild(GetXmlNode(doc, "Samples"));
            foreach (String page in pages)
            {
                XmlNode pageNode = samplesNode.AppendChild(GetXmlNode(doc, "Page"));
                pageNode.Attributes.Append(GetXmlAttribute(doc, "Name", page ?? "Page 1"));
                int position = 0;
                foreach (ReactionExport reaction in reactionExports)
                {
                    String target = reaction.ReactionDefinition != null ? GetTargetName(reaction) : null;
                    bool onPage = target != null && (page == null || target == page);
                    XmlNode sampleNode = pageNode.AppendChild(GetXmlNode(doc, "Sample"));
                    sampleNode.Attributes.Append(GetXmlAttribute(doc, "Position", ++position));
                    sampleNode.Attributes.Append(GetXmlAttribute(doc, "Well", reaction.Coordinate));
                    sampleNode.Attributes.Append(GetXmlAttribute(doc, "Type", (int)(onPage ? GetSampleType(reaction.ReactionContent) : SampleType.None)));
                    sampleNode.Attributes.Append(GetXmlAttribute(doc, "Colour", onPage ? _targetColors[targets.IndexOf(target) % _targetColors.Length] : this._emptyReactionPositionColor));
                    if (onPage)
                    {
                        sampleNode.AppendChild(GetXmlNode(doc, "Name", reaction.SampleName));
                        sampleNode.AppendChild(GetXmlNode(doc, "ID", reaction.SampleID));
                        sampleNode.AppendChild(GetXmlNode(doc, "Target", target));
                        sampleNode.AppendChild(GetXmlNode(doc, "GivenConc", reaction.Concentration));
                    }
                }
            }
            using (StreamWriter writer = new StreamWriter(this._location, false, this._encoding))
                doc.Save(writer);
        }

        /// <summary>
        /// The reaction definition's name, or, with the layout based on mixes, the name of its mix
        /// where it has one.
        /// </summary>
        private String GetTargetName(ReactionExport reaction)
        {
            if (this._rotorGeneExportType == RotorGeneExportType.EvaluationPageBasedOnMixes && reaction.ReactionDefinition.HasMix)
                return ((Mix)reaction.ReactionDefinition.MixComponent.Source).DisplayName;
            return reaction.ReactionDefinition.DisplayName;
        }

        private static SampleType GetSampleType(ReactionContent reaction)
        {
            if (reaction.SampleContent is StandardContent)
                return SampleType.Standard;
            return reaction.SampleContent != null ? SampleType.Sample : SampleType.NonTemplateControl;
        }
    }
}
