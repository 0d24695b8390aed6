/*
 * Writes a project's definition groups into XML elements and reads dilution and normalization
 * definitions back into the project. Each export method looks up one functional area on the
 * project, builds a container element and appends one child per matching definition. Settings go
 * into attributes, while positions, samples and components become child elements that point to
 * other objects only by GUID. Dilutions and normalizations share one helper that writes their
 * common attributes and one generic helper that reads them back. On import, the shared
 * GUID-to-object mapping must already hold the referenced sample groups, positions and diluents,
 * and each newly built definition is added to that mapping.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Services;

#endregion

namespace Draviza.Piro.AppController.Services.ProjectService
{
    public partial class XMLProjectService : IXMLProjectService
    {
        /// <summary>
        /// Returns a SampleGroups element even when the project has no SampleArea, so the output
        /// always contains this element, possibly with no children.
        /// </summary>
        private XmlNode CreateSampleGroupsNode(XmlDocument doc, Project project)
        {
            XmlNode sampleGroupsNode = GetXmlNode(doc, "SampleGroups");

            // positionGroups stays null when the SampleArea lookup finds nothing, and the null
            // check below then skips the loop.
            ReadOnlyCollection<PositionGroup> positionGroups = null;
            if (project.FindFunctionalArea<SampleArea>() != null)
            {
                positionGroups = project.FindFunctionalArea<SampleArea>().PositionGroups;
            }
            if (positionGroups != null)
            {
                // The foreach casts every PositionGroup of the area to SampleGroup, so this area
                // must hold only sample groups; any other type makes the cast throw
                // InvalidCastException.
                foreach (SampleGroup sampleGroup in positionGroups)
                {
                    // The group element is attached first and filled afterwards; this order gives
                    // the same output because the attributes are added to that same attached node
                    // object.
                    XmlNode xmlSampleGroup = GetXmlNode(doc, "SampleGroup");
                    sampleGroupsNode.AppendChild(xmlSampleGroup);

                    xmlSampleGroup.Attributes.Append(GetXmlAttribute(doc, "name", sampleGroup.DisplayName));
                    xmlSampleGroup.Attributes.Append(GetXmlAttribute(doc, "guid", sampleGroup.ObjectId));
                    xmlSampleGroup.Attributes.Append(GetXmlAttribute(doc, "viscosity", sampleGroup.Viscosity));
                    xmlSampleGroup.Attributes.Append(GetXmlAttribute(doc, "doChangeTipsOnDilutions",
                                                                     sampleGroup.DoChangeTipsOnDilutions));
                    xmlSampleGroup.Attributes.Append(GetXmlAttribute(doc, "shouldReturnRemainingSampleQuantity",
                                                                     sampleGroup.ShouldReturnRemainingSampleQuantity));

                    // Samples are written only as refGuid references, with no sample data of their
                    // own, so a reader has to resolve each refGuid against sample objects it
                    // already knows by GUID.
                    foreach (Content content in sampleGroup.ContentList)
                    {
                        Sample sample = content as Sample;

                        XmlNode xmlSample = GetXmlNode(doc, "Sample");
                        xmlSample.Attributes.Append(GetXmlAttribute(doc, "refGuid", sample.ObjectId));
                        xmlSampleGroup.AppendChild(xmlSample);
                    }
                }
            }
            return sampleGroupsNode;
        }

        /// <summary>
        /// Builds the Normalizations element from the NormalizationArea's groups and hands each
        /// group to CreateNormalizationNodeFromDomainObject; when there is no area or no group, it
        /// returns an empty Normalizations element.
        /// </summary>
        private XmlNode CreateNormalizationsNode(XmlDocument doc, Project project)
        {
            XmlNode normalizationsNode = GetXmlNode(doc, "Normalizations");

            NormalizationArea normalizationArea = project.FindFunctionalArea<NormalizationArea>();
            ReadOnlyCollection<PositionGroup> normalizationDefinitions = null;
            if (normalizationArea != null)
            {
                normalizationDefinitions = normalizationArea.PositionGroups;
            }

            // The Count check only skips an empty loop; the container is returned in both cases.
            if (normalizationDefinitions != null && normalizationDefinitions.Count > 0)
            {
                // The foreach casts each PositionGroup to NormalizationDefinition, so the
                // NormalizationArea must contain only normalization definitions.
                foreach (NormalizationDefinition normalization in normalizationDefinitions)
                {
                    XmlNode normalizationNodeNode = CreateNormalizationNodeFromDomainObject(doc, normalization);
                    normalizationsNode.AppendChild(normalizationNodeNode);
                }
            }
            return normalizationsNode;
        }

        /// <summary>
        /// Mirrors the normalization export for the DilutionArea, returning an empty Dilutions
        /// element when there is no area or no group.
        /// </summary>
        private XmlNode CreateDilutionsNode(XmlDocument doc, Project project)
        {
            XmlNode dilutionsNode = GetXmlNode(doc, "Dilutions");

            DilutionArea dilutionArea = project.FindFunctionalArea<DilutionArea>();
            ReadOnlyCollection<PositionGroup> dilutionDefinitions = null;
            if (dilutionArea != null)
            {
                dilutionDefinitions = dilutionArea.PositionGroups;
            }

            if (dilutionDefinitions != null && dilutionDefinitions.Count > 0)
            {
                // Each PositionGroup is cast to DilutionDefinition by the foreach, so the
                // DilutionArea must contain only dilution definitions.
                foreach (DilutionDefinition dilution in dilutionDefinitions)
                {
                    XmlNode dilutionNode = CreateDilutionNodeFromDomainObject(doc, dilution);
                    dilutionsNode.AppendChild(dilutionNode);
                }
            }
            return dilutionsNode;
        }

        /// <summary>
        /// Writes the shared DilutionBase attributes and the Positions child through the base
        /// helper, then appends four normalization attributes whose names are exactly those that
        /// ImportNormalizationDefinitionsFromXml reads back.
        /// </summary>
        private XmlNode CreateNormalizationNodeFromDomainObject(XmlDocument doc, NormalizationDefinition normalization)
        {
            XmlNode normalizationNode = CreateDilutionBaseNodeFromDomainObject(doc, normalization, "Normalization");

            // The double is formatted with _enCulture, and import parses it with the same
            // _enCulture, so the decimal separator written matches the one expected when reading,
            // whatever the machine's current culture is.
            normalizationNode.Attributes.Append(GetXmlAttribute(doc, "targetConcentration",
                                                                normalization.TargetConcentration.ToString(_enCulture)));
            // Import restores this value with Enum.Parse, so the attribute text must be a
            // NormalizationType member name or its number.
            normalizationNode.Attributes.Append(GetXmlAttribute(doc, "normalizationType",
                                                                normalization.NormalizationType));
            // Both volumes are read back with int.Parse, so their text must be a plain integer.
            normalizationNode.Attributes.Append(GetXmlAttribute(doc, "minimumSampleVolume",
                                                                normalization.MinimumSampleVolume));
            normalizationNode.Attributes.Append(GetXmlAttribute(doc, "minimumUsableVolume",
                                                                normalization.MinimumUsableVolume));
            return normalizationNode;
        }

        /// <summary>
        /// Builds a Dilution element on the same base attributes, then adds the ratio and trigger
        /// level as doubles formatted with _enCulture and three volumes that import reads with
        /// int.Parse.
        /// </summary>
        private XmlNode CreateDilutionNodeFromDomainObject(XmlDocument doc, DilutionDefinition dilution)
        {
            XmlNode dilutionNode = CreateDilutionBaseNodeFromDomainObject(doc, dilution, "Dilution");

            // The human-readable ratio is stored as its own text next to the numeric
            // dilutionRatio; import copies it back unchanged and does not derive one from the
            // other.
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "humanReadableDilutionRatio",
                                                           dilution.HumanReadableDilutionRatio));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "dilutionRatio",
                                                           dilution.DilutionRatio.ToString(_enCulture)));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "totalUsableVolume", dilution.TotalUsableVolume));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "sampleVolume", dilution.SampleVolume));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "diluentVolume", dilution.DiluentVolume));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "triggerConcentrationLevel",
                                                           dilution.TriggerConcentrationLevel.ToString(_enCulture)));
            return dilutionNode;
        }

        /// <summary>
        /// Reads the Dilutions child of projectNode and adds each dilution not yet known to the
        /// project's DilutionArea. If the Dilutions element is missing, there is nothing to do. An
        /// empty Dilutions element is accepted even without a DilutionArea, but any child without
        /// the area throws FunctionalAreaNotFoundException. incomplete is only ever set to true
        /// here, never reset, so the caller's flag builds up across calls.
        /// </summary>
        private void ImportDilutionDefinitionsFromXml(XmlNode projectNode, Project project, ref bool incomplete)
        {
            XmlNode dilutionsNode = projectNode.SelectSingleNode("Dilutions");
            if (dilutionsNode == null)
            {
                return;
            }

            DilutionArea dilutionArea = project.FindFunctionalArea<DilutionArea>();
            // The check sits before the loop, so with a missing area no dilution of this node is
            // imported at all, instead of only some of them.
            if (dilutionArea == null && dilutionsNode.ChildNodes.Count != 0)
            {
                throw new FunctionalAreaNotFoundException(string.Format("DilutionArea not found."));
            }
            // Every child is treated as a dilution and must carry guid and sampleGroupGuid
            // attributes; an absent attribute makes the Attributes indexer return null before
            // .Value is read.
            foreach (XmlNode dilutionNode in dilutionsNode.ChildNodes)
            {
                // A dilution whose guid is already in the mapping is skipped. Importing the same
                // node twice therefore creates no second definition and no second Add for the same
                // key.
                if (!_guidToModelBaseObjectMapping.ContainsKey(new Guid(dilutionNode.Attributes["guid"].Value)))
                {
                    Guid sampleGroupGuid = new Guid(dilutionNode.Attributes["sampleGroupGuid"].Value);
                    // If the owning sample group is not registered yet, the entry is left out and
                    // incomplete is raised instead of an exception being thrown, and the loop goes
                    // on with the remaining dilutions.
                    if (!_guidToModelBaseObjectMapping.ContainsKey(sampleGroupGuid))
                    {
                        incomplete = true;
                    }
                    else
                    {
                        // The generic helper creates the object, links its sample group, diluent
                        // and positions and registers it in the mapping before the
                        // dilution-specific values below are set.
                        DilutionDefinition definition =
                            ImportDilutionBaseValuesFromXml<DilutionDefinition>(dilutionNode, project);

                        definition.HumanReadableDilutionRatio = dilutionNode.Attributes["humanReadableDilutionRatio"].Value;
                        // The doubles use _enCulture to match the export, while the three volumes
                        // use int.Parse with the current culture.
                        definition.DilutionRatio = double.Parse(dilutionNode.Attributes["dilutionRatio"].Value, _enCulture);
                        definition.TotalUsableVolume = int.Parse(dilutionNode.Attributes["totalUsableVolume"].Value);
                        definition.SampleVolume = int.Parse(dilutionNode.Attributes["sampleVolume"].Value);
                        definition.DiluentVolume = int.Parse(dilutionNode.Attributes["diluentVolume"].Value);
                        definition.TriggerConcentrationLevel =
                            double.Parse(dilutionNode.Attributes["triggerConcentrationLevel"].Value, _enCulture);

                        // The definition joins the area first, and only then is RearrangePositions
                        // called, once all positions from the helper are already attached.
                        dilutionArea.AddPositionGroup(definition);
                        definition.RearrangePositions();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ImportDilutionDefinitionsFromXml for the Normalizations child of the given node
        /// and the NormalizationArea, with the same skip, incomplete and missing-area rules.
        /// </summary>
        private void ImportNormalizationDefinitionsFromXml(XmlNode sampleGroupNode, Project project, ref bool incomplete)
        {
            XmlNode normalizationsNode = sampleGroupNode.SelectSingleNode("Normalizations");
            if (normalizationsNode == null)
            {
                return;
            }

            NormalizationArea normalizationArea = project.FindFunctionalArea<NormalizationArea>();
            if (normalizationArea == null && normalizationsNode.ChildNodes.Count != 0)
            {
                throw new FunctionalAreaNotFoundException(string.Format("NormalizationArea not found."));
            }

            foreach (XmlNode normalizationNode in normalizationsNode.ChildNodes)
            {
                // The guid check makes a repeated import of a normalization a no-op instead of a
                // duplicate.
                if (!_guidToModelBaseObjectMapping.ContainsKey(new Guid(normalizationNode.Attributes["guid"].Value)))
                {
                    Guid sampleGroupGuid = new Guid(normalizationNode.Attributes["sampleGroupGuid"].Value);
                    // An unregistered sample group holds this normalization back and sets
                    // incomplete, and the loop continues.
                    if (!_guidToModelBaseObjectMapping.ContainsKey(sampleGroupGuid))
                    {
                        incomplete = true;
                    }
                    else
                    {
                        NormalizationDefinition definition =
                            ImportDilutionBaseValuesFromXml<NormalizationDefinition>(normalizationNode, project);

                        definition.TargetConcentration =
                            double.Parse(normalizationNode.Attributes["targetConcentration"].Value, _enCulture);
                        // Enum.Parse with this overload is case-sensitive and throws
                        // ArgumentException when the text is neither a NormalizationType name nor
                        // a number.
                        definition.NormalizationType =
                            (NormalizationType)
                            Enum.Parse(typeof (NormalizationType),
                                       normalizationNode.Attributes["normalizationType"].Value);
                        definition.MinimumSampleVolume =
                            int.Parse(normalizationNode.Attributes["minimumSampleVolume"].Value);
                        definition.MinimumUsableVolume =
                            int.Parse(normalizationNode.Attributes["minimumUsableVolume"].Value);

                        // As with dilutions, the area takes the definition before
                        // RearrangePositions runs on it.
                        normalizationArea.AddPositionGroup(definition);
                        definition.RearrangePositions();
                    }
                }
            }
        }

        /// <summary>
        /// Creates a T with its parameterless constructor and fills in the attributes shared by
        /// dilutions and normalizations. The name, guid, concentrationUnits, countMixing, the
        /// concentration bounds, sampleGroupGuid and the Positions child are read in every case.
        /// The flags, dilutionLevel, orientations and diluent are applied only when present;
        /// otherwise the values set by T's constructor remain. Callers must have checked that
        /// sampleGroupGuid is already in the mapping.
        /// </summary>
        private T ImportDilutionBaseValuesFromXml<T>(XmlNode definitionNode, Project project)
            where T : DilutionBase, new()
        {
            Guid sampleGroupGuid = new Guid(definitionNode.Attributes["sampleGroupGuid"].Value);
            // The as cast yields null when the GUID maps to an object that is not a SampleGroup.
            SampleGroup sampleGroup = _guidToModelBaseObjectMapping[sampleGroupGuid] as SampleGroup;

            T definition = new T();
            definition.SampleGroup = sampleGroup;
            definition.DisplayName = definitionNode.Attributes["name"].Value;
            // ObjectId is taken from the XML, so the definition keeps the GUID the export wrote,
            // and existing references to it stay valid.
            definition.ObjectId = new Guid(definitionNode.Attributes["guid"].Value);
            definition.ConcentrationUnits = definitionNode.Attributes["concentrationUnits"].Value;
            // countMixing is parsed with the current culture, while both concentration bounds
            // below use _enCulture.
            definition.CountMixing = int.Parse(definitionNode.Attributes["countMixing"].Value);
            definition.MinimumSampleConcentration =
                double.Parse(definitionNode.Attributes["minimumSampleConcentration"].Value, _enCulture);
            definition.MaximumSampleConcentration =
                double.Parse(definitionNode.Attributes["maximumSampleConcentration"].Value, _enCulture);
            // Each optional boolean is parsed with bool.Parse, which accepts only the text True or
            // False, ignoring case and surrounding whitespace.
            if (definitionNode.Attributes["shouldFilterSamples"] != null)
            {
                definition.ShouldFilterSamples = bool.Parse(definitionNode.Attributes["shouldFilterSamples"].Value);
            }
            if (definitionNode.Attributes["shouldCreateAliquot"] != null)
            {
                definition.ShouldCreateAliquot = bool.Parse(definitionNode.Attributes["shouldCreateAliquot"].Value);
            }
            if (definitionNode.Attributes["isManualOrientation"] != null)
            {
                definition.IsManualOrientation = bool.Parse(definitionNode.Attributes["isManualOrientation"].Value);
            }
            if (definitionNode.Attributes["dilutionLevel"] != null)
            {
                definition.DilutionLevel = int.Parse(definitionNode.Attributes["dilutionLevel"].Value);
            }

            // The export writes these enums with ToString, which gives the member name of any
            // defined value, so Enum.Parse turns that name back into the same member.
            if (definitionNode.Attributes["areaOrientation"] != null)
            {
                definition.Orientation =
                    (AreaOrientation) Enum.Parse(typeof (AreaOrientation),
                                                 definitionNode.Attributes["areaOrientation"].Value);
            }
            if (definitionNode.Attributes["horizontalOrientation"] != null)
            {
                definition.HorizontalOrientation =
                    (HorizontalOrientation) Enum.Parse(typeof (HorizontalOrientation),
                                                       definitionNode.Attributes["horizontalOrientation"].Value);
            }
            if (definitionNode.Attributes["verticalOrientation"] != null)
            {
                definition.VerticalOrientation =
                    (VerticalOrientation) Enum.Parse(typeof (VerticalOrientation),
                                                     definitionNode.Attributes["verticalOrientation"].Value);
            }

            // The diluent is looked up in the mapping by diluentGuid, so the diluent must already
            // be registered when a definition refers to it.
            if (definitionNode.Attributes["diluentGuid"] != null)
            {
                Guid diluentGuid = new Guid(definitionNode.Attributes["diluentGuid"].Value);
                Diluent diluent = _guidToModelBaseObjectMapping[diluentGuid] as Diluent;
                definition.Diluent = diluent;
            }

            // The Positions child is read in every case; foreach over an XmlNode walks its child
            // nodes, and each child must carry a refGuid that is already in the mapping.
            XmlNode positions = definitionNode.SelectSingleNode("Positions");
            foreach (XmlNode position in positions)
            {
                Guid positionGuid = new Guid(position.Attributes["refGuid"].Value);
                Position pos = _guidToModelBaseObjectMapping[positionGuid] as Position;
                // Positions are added in document order, each with -1 as the second argument of
                // AddPosition.
                definition.AddPosition(pos, -1);
            }

            // Registering the definition by its ObjectId lets later lookups find it, including the
            // guid check that the import loops use to skip nodes already imported.
            _guidToModelBaseObjectMapping.Add(definition.ObjectId, definition);
            return definition;
        }

        /// <summary>
        /// Writes every attribute common to DilutionBase plus a Positions child, under an element
        /// named nameOfNode, so that the dilution and normalization exports can share one layout
        /// that ImportDilutionBaseValuesFromXml reads back.
        /// </summary>
        private XmlNode CreateDilutionBaseNodeFromDomainObject(XmlDocument doc, DilutionBase definition,
                                                               string nameOfNode)
        {
            XmlNode dilutionNode = GetXmlNode(doc, nameOfNode);

            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "name", definition.DisplayName));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "guid", definition.ObjectId));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "concentrationUnits", definition.ConcentrationUnits));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "countMixing", definition.CountMixing));
            // The three orientation values are written with ToString so that the import can
            // restore them by name with Enum.Parse.
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", definition.Orientation.ToString()));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "verticalOrientation",
                                                           definition.VerticalOrientation.ToString()));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "horizontalOrientation",
                                                           definition.HorizontalOrientation.ToString()));
            // The concentration bounds are formatted with _enCulture, the same culture the import
            // uses to parse them.
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "minimumSampleConcentration",
                                                           definition.MinimumSampleConcentration.ToString(_enCulture)));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "maximumSampleConcentration",
                                                           definition.MaximumSampleConcentration.ToString(_enCulture)));
            // These four values are always written here, although the import treats them as
            // optional and keeps the constructor defaults when they are absent.
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "shouldFilterSamples", definition.ShouldFilterSamples));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "shouldCreateAliquot", definition.ShouldCreateAliquot));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "isManualOrientation", definition.IsManualOrientation));
            dilutionNode.Attributes.Append(GetXmlAttribute(doc, "dilutionLevel", definition.DilutionLevel));

            // sampleGroupGuid and diluentGuid are written only when set; the import requires
            // sampleGroupGuid but treats a missing diluentGuid as no diluent.
            if (definition.SampleGroup != null)
            {
                dilutionNode.Attributes.Append(GetXmlAttribute(doc, "sampleGroupGuid",
                                                               definition.SampleGroup.ObjectId));
            }
            if (definition.Diluent != null)
            {
                dilutionNode.Attributes.Append(GetXmlAttribute(doc, "diluentGuid", definition.Diluent.ObjectId));
            }

            XmlNode positionsNode = GetXmlNode(doc, "Positions");
            dilutionNode.AppendChild(positionsNode);

            // Positions are written in the order of definition.Positions, and the import adds them
            // again in that same order.
            foreach (Position positionItem in definition.Positions)
            {
                XmlNode positionNode = GetXmlNode(doc, "Position");
                positionNode.Attributes.Append(GetXmlAttribute(doc, "refGuid", positionItem.ObjectId));
                positionsNode.AppendChild(positionNode);
            }

            return dilutionNode;
        }

        /// <summary>
        /// Builds StandardDefinitions with one StandardDefinition element for each entry of
        /// StandardArea.PositionGroups that is not a StandardGroup, followed by a StandardGroups
        /// child filled from StandardArea.StandardGroups. Positions here are referenced through a
        /// refPosition attribute instead of the refGuid used by dilutions and samples.
        /// </summary>
        private XmlNode CreateStandardsNode(XmlDocument doc, Project project)
        {
            XmlNode standardsNode = GetXmlNode(doc, "StandardDefinitions");

            ReadOnlyCollection<PositionGroup> standardDefinitions = null;

            if (project.FindFunctionalArea<StandardArea>() != null)
            {
                standardDefinitions = project.FindFunctionalArea<StandardArea>().PositionGroups;
            }
            if (standardDefinitions != null)
            {
                // The foreach casts each entry to StandardDefinition, so every entry of this area
                // must be a StandardDefinition or the cast throws.
                foreach (StandardDefinition standard in standardDefinitions)
                {
                    // StandardGroup entries get no StandardDefinition element; group elements are
                    // written only in the StandardGroups section below.
                    if (!(standard is StandardGroup))
                    {
                        XmlNode standardDefinitionNode = GetXmlNode(doc, "StandardDefinition");
                        standardsNode.AppendChild(standardDefinitionNode);

                        standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "name", standard.DisplayName));
                        standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "guid", standard.ObjectId));

                        if (standard.Diluent != null)
                        {
                            standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "diluentGuid",
                                                                                     standard.Diluent.ObjectId));
                        }
                        else
                        {
                            // The diluentGuid attribute is always present; it is written as an
                            // empty string when Diluent is null.
                            standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "diluentGuid", string.Empty));
                        }

                        standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "isPreMade", standard.IsPremade));
                        standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "countMixing",
                                                                                 standard.CountMixing));
                        standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "doChangeTips",
                                                                                 standard.DoChangeTips));
                        standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "minimumAmountToCreate",
                                                                                 standard.MinimumAmountToCreate));
                        standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "concentrationUnits",
                                                                                 standard.ConcentrationUnits));
                        standardDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "standardId", standard.Id));

                        // Each standard carries its own Positions child, with one refPosition per
                        // position in the order of standard.Positions.
                        XmlNode positionsNode = GetXmlNode(doc, "Positions");
                        standardDefinitionNode.AppendChild(positionsNode);

                        foreach (Position position in standard.Positions)
                        {
                            XmlNode positionNode = GetXmlNode(doc, "Position");
                            positionsNode.AppendChild(positionNode);

                            positionNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", position.ObjectId));
                        }
                    }
                }
            }

            // StandardArea is looked up again here, and standardGroups stays null when the project
            // has none.
            ReadOnlyCollection<StandardGroup> standardGroups = null;
            if (project.FindFunctionalArea<StandardArea>() != null)
            {
                standardGroups = project.FindFunctionalArea<StandardArea>().StandardGroups;
            }

            // Unlike the other containers, StandardGroups is appended only when at least one group
            // exists, so if this element is absent from the XML, the project had no standard
            // groups.
            if (standardGroups != null && standardGroups.Count > 0)
            {
                XmlNode standardGroupsNode = GetXmlNode(doc, "StandardGroups");
                standardsNode.AppendChild(standardGroupsNode);

                // Group elements carry only a name, a guid and their position references, none of
                // the standard settings.
                foreach (StandardGroup group in standardGroups)
                {
                    XmlNode groupNode = GetXmlNode(doc, "StandardGroup");
                    standardGroupsNode.AppendChild(groupNode);

                    groupNode.Attributes.Append(GetXmlAttribute(doc, "name", group.DisplayName));
                    groupNode.Attributes.Append(GetXmlAttribute(doc, "guid", group.ObjectId));

                    XmlNode positionsNode = GetXmlNode(doc, "Positions");
                    groupNode.AppendChild(positionsNode);

                    foreach (Position position in group.Positions)
                    {
                        XmlNode positionNode = GetXmlNode(doc, "Position");
                        positionsNode.AppendChild(positionNode);

                        positionNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", position.ObjectId));
                    }
                }
            }

            return standardsNode;
        }

        /// <summary>
        /// Builds StorageDefinitions from StorageArea.PositionGroups and skips entries that are not
        /// StorageDefinition without writing anything for them. Each element holds orientation
        /// settings, a Positions list of refPosition references and a StorageComponents list that
        /// points to each component's source by ObjectId.
        /// </summary>
        private XmlNode CreateStorageDefinitionsNode(XmlDocument doc, Project project)
        {
            XmlNode storageDefinitionsNode = GetXmlNode(doc, "StorageDefinitions");

            ReadOnlyCollection<PositionGroup> storageDefinitions = null;

            if (project.FindFunctionalArea<StorageArea>() != null)
            {
                storageDefinitions = project.FindFunctionalArea<StorageArea>().PositionGroups;
            }
            if (storageDefinitions != null)
            {
                foreach (PositionGroup positionGroup in storageDefinitions)
                {
                    // The as cast filters the area's entries, so mixed group types are tolerated
                    // here, unlike the casting foreach loops used for dilutions and
                    // normalizations.
                    StorageDefinition storageDefinition = positionGroup as StorageDefinition;
                    if (storageDefinition != null)
                    {
                        XmlNode storageDefinitionNode = GetXmlNode(doc, "StorageDefinition");
                        storageDefinitionsNode.AppendChild(storageDefinitionNode);

                        storageDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "name",
                                                                                positionGroup.DisplayName));
                        storageDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "guid",
                                                                                positionGroup.ObjectId));
                        // The attribute names here (manualOrientation, orientation,
                        // verticalDirection, horizontalDirection) differ from those of dilutions,
                        // so a reader for storage must use these exact names.
                        storageDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "manualOrientation",
                                                                                storageDefinition.IsManualOrientation));
                        storageDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "orientation",
                                                                                storageDefinition.Orientation));
                        storageDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection",
                                                                                storageDefinition.VerticalDirection));
                        storageDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection",
                                                                                storageDefinition.HorizontalDirection));

                        XmlNode positionsNode = GetXmlNode(doc, "Positions");
                        storageDefinitionNode.AppendChild(positionsNode);

                        foreach (Position position in positionGroup.Positions)
                        {
                            XmlNode positionNode = GetXmlNode(doc, "Position");
                            positionsNode.AppendChild(positionNode);

                            positionNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", position.ObjectId));
                        }

                        // The components list is written after the positions list inside the same
                        // definition element.
                        XmlNode storageComponentsNode = GetXmlNode(doc, "StorageComponents");
                        storageDefinitionNode.AppendChild(storageComponentsNode);

                        // storage refers to the same object as storageDefinition, which is already
                        // known to be non-null at this point.
                        StorageDefinition storage = positionGroup as StorageDefinition;

                        // Each component records its source's ObjectId, its volume and its mixing
                        // counts at aspiration and dispension; the source object itself is not
                        // written here.
                        foreach (StorageComponent storageComponent in storage.Components)
                        {
                            XmlNode storageComponentNode = GetXmlNode(doc, "Component");
                            storageComponentsNode.AppendChild(storageComponentNode);

                            storageComponentNode.Attributes.Append(GetXmlAttribute(doc, "refObjectId",
                                                                                   storageComponent.Source.ObjectId));
                            storageComponentNode.Attributes.Append(GetXmlAttribute(doc, "vol",
                                                                                   storageComponent.Volume));
                            storageComponentNode.Attributes.Append(GetXmlAttribute(doc, "mixingAtAspiration",
                                                                                   storageComponent.
                                                                                       CountMixingAtAspiration));
                            storageComponentNode.Attributes.Append(GetXmlAttribute(doc, "mixingAtDispension",
                                                                                   storageComponent.
                                                                                       CountMixingAtDispension));
                        }
                    }
                }
            }

            return storageDefinitionsNode;
        }

        /// <summary>
        /// Mirrors the storage export for ReactionArea: entries that are not ReactionDefinition are
        /// skipped, and each reaction gets orientation, repeat and multidispensing attributes, a
        /// Positions list of refPosition references and a ReactionComponents list.
        /// </summary>
        private XmlNode CreateReactionDefinitionsNode(XmlDocument doc, Project project)
        {
            XmlNode reactionSelectionSourceNode = GetXmlNode(doc, "ReactionDefinitions");

            ReadOnlyCollection<PositionGroup> reactionDefinitions = null;

            if (project.FindFunctionalArea<ReactionArea>() != null)
            {
                reactionDefinitions = project.FindFunctionalArea<ReactionArea>().PositionGroups;
            }
            if (reactionDefinitions != null)
            {
                foreach (PositionGroup positionGroup in reactionDefinitions)
                {
                    ReactionDefinition reactionDefinition = positionGroup as ReactionDefinition;
                    if (reactionDefinition != null)
                    {
                        XmlNode reactionDefinitionNode = GetXmlNode(doc, "ReactionDefinition");
                        reactionSelectionSourceNode.AppendChild(reactionDefinitionNode);

                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "name",
                                                                                 positionGroup.DisplayName));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "guid",
                                                                                 positionGroup.ObjectId));
                        // isSticky and repeatCount come before the orientation values, but
                        // attribute order has no meaning when a reader looks the attributes up by
                        // name.
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "isSticky",
                                                                                 reactionDefinition.IsSticky));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "manualOrientation",
                                                                                 reactionDefinition.IsManualOrientation));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "orientation",
                                                                                 reactionDefinition.Orientation));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection",
                                                                                 reactionDefinition.VerticalDirection));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection",
                                                                                 reactionDefinition.HorizontalDirection));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "repeatCount",
                                                                                 reactionDefinition.RepeatCount));
                        // This attribute name starts with a capital letter unlike its neighbours;
                        // XML attribute names are case-sensitive, so a reader must use exactly
                        // this spelling.
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "ShouldAllowMixDispensationWithoutSamples",
                                                                                 reactionDefinition.ShouldAllowMixDispensationWithoutSamples));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "isReplicatesMultidispensingEnabled",
                                                                                 reactionDefinition.IsReplicatesMultidispensingEnabled));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "isComprehensiveMultidispensingEnabled",
                                                                                 reactionDefinition.IsComprehensiveMultidispensingEnabled));
                        // The offset properties are written under the names
                        // multidispensationOffsetX, Y and Z, so a reader must use these attribute
                        // names and not the property names.
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "multidispensationOffsetX",
                                                                                 reactionDefinition.SampleMultidispensationXOffset));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "multidispensationOffsetY",
                                                                                 reactionDefinition.SampleMultidispensationYOffset));
                        reactionDefinitionNode.Attributes.Append(GetXmlAttribute(doc, "multidispensationOffsetZ",
                                                                                 reactionDefinition.SampleMultidispensationZOffset));

                        // Reaction positions use the same refPosition attribute as the standard
                        // and storage exports.
                        XmlNode positionsNode = GetXmlNode(doc, "Positions");
                        reactionDefinitionNode.AppendChild(positionsNode);

                        foreach (Position position in positionGroup.Positions)
                        {
                            XmlNode positionNode = GetXmlNode(doc, "Position");
                            positionsNode.AppendChild(positionNode);

                            positionNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", position.ObjectId));
                        }

                        XmlNode reactionComponentsNode = GetXmlNode(doc, "ReactionComponents");
                        reactionDefinitionNode.AppendChild(reactionComponentsNode);

                        // reaction refers to the same object as reactionDefinition, which is
                        // already checked to be non-null.
                        ReactionDefinition reaction = positionGroup as ReactionDefinition;

                        // Each reaction component is written like a storage component: source
                        // ObjectId, volume and the two mixing counts.
                        foreach (ReactionComponent reactionComponent in reaction.Components)
                        {
                            XmlNode reactionComponentNode = GetXmlNode(doc, "Component");
                            reactionComponentsNode.AppendChild(reactionComponentNode);

                            reactionComponentNode.Attributes.Append(GetXmlAttribute(doc, "refObjectId",
                                                                                    reactionComponent.Source.
                                                                                        ObjectId));
                            reactionComponentNode.Attributes.Append(GetXmlAttribute(doc, "vol",
                                                                                    reactionComponent.Volume));
                            reactionComponentNode.Attributes.Append(GetXmlAttribute(doc, "mixingAtAspiration",
                                                                                    reactionComponent.
                                                                                        CountMixingAtAspiration));
                            reactionComponentNode.Attributes.Append(GetXmlAttribute(doc, "mixingAtDispension",
                                                                                    reactionComponent.
                                                                                        CountMixingAtDispension));
                        }
                    }
                }
            }

            return reactionSelectionSourceNode;
        }
    }
}
