/*
 * Rebuilds the sample, reagent, diluent, normalization, dilution and reserved functional areas of
 * a Project from the Functions element of a project XML node. Each importer returns early when its
 * area element is absent. Otherwise it finds or creates the matching area, wraps its changes in
 * BeginUpdateArea and EndUpdateArea, and reads the area's three orientation attributes. For each
 * child of the area's list element, it resolves the referenced Position through
 * _guidToModelBaseObjectMapping, adds that position to the area, fills the content held by the
 * position's Well, and registers the content under its own guid in the same mapping. Positions
 * must already be in that mapping when these methods run, and so must the alternative wells of
 * reagents and diluents.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using System;
using System.ComponentModel.Composition;
using System.Xml;
using System.Linq;

namespace Draviza.Piro.AppController.Services.ProjectService
{
    public partial class XMLProjectService : IXMLProjectService
    {
        /// <summary>
        /// Imports samples. Besides the shared area steps, it parses a concentration for each
        /// sample and validates each sample, reporting validation failures without stopping the
        /// import.
        /// </summary>
        private void ImportSamplesFromXml(XmlNode projectNode, Project project)
        {
            XmlNode sampleAreaNode = projectNode.SelectSingleNode("Functions/SampleArea");

            // A project without a SampleArea element leaves any existing sample area unchanged.
            if (sampleAreaNode == null)
            {
                return;
            }

            // Reusing an existing area means an import into a project that already has one adds
            // positions to it instead of creating a second sample area.
            SampleArea sampleArea = project.FindFunctionalArea<SampleArea>();
            if (sampleArea == null)
            {
                sampleArea = project.CreateFunctionalArea<SampleArea>();
            }

            // These start at the enum's zero value so the finally block always has values to pass
            // to EndUpdateArea. If a parse below throws, the orientations not yet parsed reach
            // EndUpdateArea as 0.
            AreaOrientation areaOrientation = 0;
            HorizontalOrientation horizontalOrientation = 0;
            VerticalOrientation verticalOrientation = 0;

            try
            {
                // BeginUpdateArea runs inside the try, so every path after it, including a failed
                // attribute parse or lookup, ends with EndUpdateArea.
                sampleArea.BeginUpdateArea();

                // A missing attribute makes the indexer return null and .Value throw
                // NullReferenceException. An unknown name makes Enum.Parse throw
                // ArgumentException. Either one aborts the import once the finally block has run.
                areaOrientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), sampleAreaNode.Attributes["areaOrientation"].Value);
                horizontalOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), sampleAreaNode.Attributes["horizontalDirection"].Value);
                verticalOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), sampleAreaNode.Attributes["verticalDirection"].Value);

                string name, id, concentration;
                Guid objId, refPositionId;
                double conc;
                Position position;
                Sample sample;
                IValidator validator;

                // Enumerating the node walks its child nodes, and each child is taken as one
                // sample element. The path is looked up again from projectNode. If the Samples
                // element is absent, the result is null and the foreach throws.
                foreach (XmlNode child in projectNode.SelectSingleNode("Functions/SampleArea/Samples"))
                {
                    name = child.Attributes["name"].Value;
                    id = child.Attributes["id"].Value;
                    objId = new Guid(child.Attributes["guid"].Value);
                    concentration = child.Attributes["concentration"].Value;
                    // Commas become dots before parsing with _enCulture, so a value written as
                    // "12,5" is read the same as "12.5".
                    concentration = (concentration.Contains(",")) ? concentration.Replace(",", ".") : concentration;
                    conc = double.Parse(concentration, _enCulture);
                    refPositionId = new Guid(child.Attributes["refPosition"].Value);

                    // The position must already be mapped under refPositionId. The as cast yields
                    // null when the mapped object is not a Position.
                    position = _guidToModelBaseObjectMapping[refPositionId] as Position;

                    // The position is added before its content is read, because the code below
                    // expects the position's Well to hold a Sample by this point.
                    sampleArea.AddPosition(position);

                    // hack --> add support of concentrator wells instead of normal wells!
                    (position.Allocation as Well).MinimumFluidLevel = 500;

                    // If Allocation is not a Well or its Content is not a Sample, the as casts
                    // give null and the next assignment throws NullReferenceException.
                    sample = (position.Allocation as Well).Content as Sample;
                    sample.DisplayName = name;
                    sample.Id = id;
                    sample.Concentration = conc;

                    // The sample takes the guid stored in the file, so the mapping entry below
                    // resolves that guid to this object.
                    sample.ObjectId = objId;
                    _guidToModelBaseObjectMapping.Add(objId, sample);

                    // Validation runs after the sample has been added and mapped, so a sample that
                    // fails validation stays in the area. The error dialog is shown and the loop
                    // goes on to the next sample.
                    try
                    {
                        validator = project.GetValidationEngine().GetValidator<Sample>();
                        validator.Validate(sample);
                    }
                    catch (Exception ex)
                    {
                        _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                    }
                }
            }
            finally
            {
                // EndUpdateArea takes the vertical orientation before the horizontal one, the
                // reverse of the parse order above.
                sampleArea.EndUpdateArea(areaOrientation, verticalOrientation, horizontalOrientation);
            }
        }

        /// <summary>
        /// Imports reagents. Most reagent attributes are optional and fall back to defaults that
        /// are set again at the start of each iteration.
        /// </summary>
        private void ImportReagentsFromXml(XmlNode projectNode, Project project)
        {
            XmlNode reagentAreaNode = projectNode.SelectSingleNode("Functions/ReagentsArea");

            if (reagentAreaNode == null)
            {
                return;
            }

            ReagentsArea reagentsArea = project.FindFunctionalArea<ReagentsArea>();
            if (reagentsArea == null)
            {
                reagentsArea = project.CreateFunctionalArea<ReagentsArea>();
            }

            // The zero defaults let the finally block run, as in the sample importer.
            AreaOrientation areaOrientation = 0;
            HorizontalOrientation horizontalOrientation = 0;
            VerticalOrientation verticalOrientation = 0;

            try
            {
                reagentsArea.BeginUpdateArea();

                areaOrientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), reagentAreaNode.Attributes["areaOrientation"].Value);
                horizontalOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), reagentAreaNode.Attributes["horizontalDirection"].Value);
                verticalOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), reagentAreaNode.Attributes["verticalDirection"].Value);

                string name, id;
                Viscosity viscosity;
                Guid objId, refPositionId;
                Position position;
                bool shouldCarryOverFluidIntoAlternativeWells;
                int takeoverFluidVolumePercentage;
                bool isReturnRemainingQuantityEnabled;
                int aberrationMarginPercentage;
                Reagent reagent;
                // Iterates the children of the Reagents element. If that element is absent, the
                // foreach throws NullReferenceException.
                foreach (XmlNode child in projectNode.SelectSingleNode("Functions/ReagentsArea/Reagents"))
                {
                    name = child.Attributes["name"].Value;
                    objId = new Guid(child.Attributes["guid"].Value);
                    viscosity = Viscosity.Normal;

                    // Defaults are reset on every iteration so a value read for one reagent never
                    // carries into the next: empty id, no carry-over, 100 percent takeover and 0
                    // percent aberration margin. Viscosity starts as Normal just above.
                    id = string.Empty;
                    shouldCarryOverFluidIntoAlternativeWells = false;
                    takeoverFluidVolumePercentage = 100;
                    aberrationMarginPercentage = 0;

                    // A viscosity attribute takes precedence over isViscous. The literal "Viscous"
                    // is matched directly, and any other value goes through Enum.Parse.
                    if (child.Attributes["viscosity"] != null)
                    {
                        if (child.Attributes["viscosity"].Value == "Viscous")
                        {
                            viscosity = Viscosity.Viscous;
                        }
                        else
                        {
                            viscosity = (Viscosity)Enum.Parse(typeof(Viscosity), child.Attributes["viscosity"].Value);
                        }
                    }
                    else if (bool.Parse(child.Attributes["isViscous"].Value))
                    {
                        // This is reached only when there is no viscosity attribute, and then
                        // isViscous must exist because its .Value is read unconditionally.
                        // isViscous="true" gives Viscous, while "false" leaves Normal.
                        viscosity = Viscosity.Viscous;
                    }

                    if (child.Attributes["id"] != null)
                    {
                        id = child.Attributes["id"].Value;
                    }

                    refPositionId = new Guid(child.Attributes["refPosition"].Value);

                    // The position is looked up here but added to the area only after all optional
                    // attributes are parsed. A malformed optional value therefore throws before
                    // AddPosition.
                    position = _guidToModelBaseObjectMapping[refPositionId] as Position;

                    if (child.Attributes["shouldCarryOverFluidIntoAlternativeWells"] != null)
                    {
                        shouldCarryOverFluidIntoAlternativeWells = bool.Parse(child.Attributes["shouldCarryOverFluidIntoAlternativeWells"].Value);
                    }

                    // This defaults to true when the attribute is absent. bool.Parse accepts
                    // "true" or "false" in any letter case and throws on anything else.
                    isReturnRemainingQuantityEnabled = true;
                    if (child.Attributes["isReturnRemainingQuantityEnabled"] != null)
                    {
                        isReturnRemainingQuantityEnabled = bool.Parse(child.Attributes["isReturnRemainingQuantityEnabled"].Value);
                    }

                    // int.Parse reads a plain integer such as "80". No range check is applied
                    // here, so the value is passed on exactly as read.
                    if (child.Attributes["takeoverFluidVolumePercentage"] != null)
                    {
                        takeoverFluidVolumePercentage = int.Parse(child.Attributes["takeoverFluidVolumePercentage"].Value);
                    }

                    if (child.Attributes["aberrationMarginPercentage"] != null)
                    {
                        aberrationMarginPercentage = int.Parse(child.Attributes["aberrationMarginPercentage"].Value);
                    }

                    reagentsArea.AddPosition(position);

                    // As with samples, the well's content is expected to be a Reagent once the
                    // position is in the area. Otherwise the cast yields null and the assignments
                    // throw.
                    reagent = (position.Allocation as Well).Content as Reagent;
                    reagent.DisplayName = name;
                    reagent.ObjectId = objId;
                    reagent.Viscosity = viscosity;
                    reagent.Id = id;
                    reagent.IsReturnRemainingQuantityEnabled = isReturnRemainingQuantityEnabled;
                    reagent.ShouldCarryOverFluidToAlternativeWells = shouldCarryOverFluidIntoAlternativeWells;
                    reagent.TakeoverFluidVolumePercentage = takeoverFluidVolumePercentage;
                    reagent.AberrationMarginPercentage = aberrationMarginPercentage;

                    // The reagent is registered before its alternative wells are read, so it stays
                    // in the mapping even if resolving a well below throws.
                    _guidToModelBaseObjectMapping.Add(objId, reagent);

                    // Alternative wells
                    XmlNode alternativeWellsNode = child.SelectSingleNode("AlternativeWells");
                    // AlternativeWells is optional. Only child elements named Well are used, so
                    // comments or other elements inside it are skipped.
                    if (alternativeWellsNode != null)
                    {
                        foreach (XmlNode alternativeWellsChildNode in alternativeWellsNode.ChildNodes)
                        {
                            if (alternativeWellsChildNode.Name == "Well")
                            {
                                // Each Well is identified by its objId attribute and must already
                                // be in the mapping. The as cast yields null when the mapped
                                // object is not a Well, and that null is passed to
                                // AddAlternativeWell.
                                Guid objGuid = new Guid(alternativeWellsChildNode.Attributes["objId"].Value);
                                Well well = _guidToModelBaseObjectMapping[objGuid] as Well;
                                reagent.AddAlternativeWell(well, true);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The argument order matches the sample importer: area, vertical, horizontal.
                reagentsArea.EndUpdateArea(areaOrientation, verticalOrientation, horizontalOrientation);
            }
        }

        /// <summary>
        /// Imports diluents in the same way as reagents, but without viscosity or an aberration
        /// margin, and with id defaulting to null rather than to an empty string.
        /// </summary>
        private void ImportDiluentsFromXml(XmlNode projectNode, Project project)
        {
            XmlNode diluentAreaNode = projectNode.SelectSingleNode("Functions/DiluentArea");

            if (diluentAreaNode == null)
            {
                return;
            }

            DiluentArea diluentArea = project.FindFunctionalArea<DiluentArea>();
            if (diluentArea == null)
            {
                diluentArea = project.CreateFunctionalArea<DiluentArea>();
            }

            AreaOrientation areaOrientation = 0;
            HorizontalOrientation horizontalOrientation = 0;
            VerticalOrientation verticalOrientation = 0;

            try
            {
                diluentArea.BeginUpdateArea();

                areaOrientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), diluentAreaNode.Attributes["areaOrientation"].Value);
                horizontalOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), diluentAreaNode.Attributes["horizontalDirection"].Value);
                verticalOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), diluentAreaNode.Attributes["verticalDirection"].Value);

                string name;
                string id;
                Guid objId;
                Guid refPositionId;
                bool shouldCarryOverFluidIntoAlternativeWells;
                int takeoverFluidVolumePercentage;
                bool isReturnRemainingQuantityEnabled;
                Position position;
                Diluent diluent;

                foreach (XmlNode child in projectNode.SelectSingleNode("Functions/DiluentArea/Diluents"))
                {
                    // These are reset each iteration. id stays null for a diluent that has no id
                    // attribute.
                    id = null;
                    name = child.Attributes["name"].Value;
                    objId = new Guid(child.Attributes["guid"].Value);
                    // guid and refPosition are required. A missing attribute throws
                    // NullReferenceException, and a malformed value makes the Guid constructor
                    // throw FormatException.
                    refPositionId = new Guid(child.Attributes["refPosition"].Value);
                    shouldCarryOverFluidIntoAlternativeWells = false;
                    takeoverFluidVolumePercentage = 100;

                    if (child.Attributes["id"] != null)
                    {
                        id = child.Attributes["id"].Value;
                    }

                    position = _guidToModelBaseObjectMapping[refPositionId] as Position;

                    if (child.Attributes["shouldCarryOverFluidIntoAlternativeWells"] != null)
                    {
                        shouldCarryOverFluidIntoAlternativeWells = bool.Parse(child.Attributes["shouldCarryOverFluidIntoAlternativeWells"].Value);
                    }

                    isReturnRemainingQuantityEnabled = true;
                    if (child.Attributes["isReturnRemainingQuantityEnabled"] != null)
                    {
                        isReturnRemainingQuantityEnabled = bool.Parse(child.Attributes["isReturnRemainingQuantityEnabled"].Value);
                    }

                    if (child.Attributes["takeoverFluidVolumePercentage"] != null)
                    {
                        takeoverFluidVolumePercentage = int.Parse(child.Attributes["takeoverFluidVolumePercentage"].Value);
                    }

                    diluentArea.AddPosition(position);

                    // The content is expected to be a Diluent once the position is in the area.
                    diluent = (position.Allocation as Well).Content as Diluent;
                    diluent.DisplayName = name;
                    diluent.ObjectId = objId;
                    diluent.Id = id;
                    diluent.ShouldCarryOverFluidToAlternativeWells = shouldCarryOverFluidIntoAlternativeWells;
                    diluent.IsReturnRemainingQuantityEnabled = isReturnRemainingQuantityEnabled;
                    diluent.TakeoverFluidVolumePercentage = takeoverFluidVolumePercentage;
                    
                    // The diluent is registered before its alternative wells are read, as with
                    // reagents.
                    _guidToModelBaseObjectMapping.Add(objId, diluent);

                    // Alternative wells
                    XmlNode alternativeWellsNode = child.SelectSingleNode("AlternativeWells");
                    if (alternativeWellsNode != null)
                    {
                        // Alternative wells are resolved exactly as for reagents, so each one must
                        // already be in the mapping.
                        foreach (XmlNode alternativeWellsChildNode in alternativeWellsNode.ChildNodes)
                        {
                            if (alternativeWellsChildNode.Name == "Well")
                            {
                                Guid objGuid = new Guid(alternativeWellsChildNode.Attributes["objId"].Value);
                                Well well = _guidToModelBaseObjectMapping[objGuid] as Well;
                                diluent.AddAlternativeWell(well, true);
                            }
                        }
                    }
                }
            }
            finally
            {
                diluentArea.EndUpdateArea(areaOrientation, verticalOrientation, horizontalOrientation);
            }
        }

        /// <summary>
        /// Imports normalization contents. Each entry carries only a name, its own guid and the
        /// guid of its position, and nothing is validated.
        /// </summary>
        private void ImportNormalizationAreaFromXml(XmlNode projectNode, Project project)
        {
            XmlNode normalizationAreaNode = projectNode.SelectSingleNode("Functions/NormalizationArea");

            if (normalizationAreaNode == null)
            {
                return;
            }

            NormalizationArea normalizationArea = project.FindFunctionalArea<NormalizationArea>();
            if (normalizationArea == null)
            {
                normalizationArea = project.CreateFunctionalArea<NormalizationArea>();
            }

            AreaOrientation areaOrientation = 0;
            HorizontalOrientation horizontalOrientation = 0;
            VerticalOrientation verticalOrientation = 0;

            try
            {
                normalizationArea.BeginUpdateArea();

                areaOrientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), normalizationAreaNode.Attributes["areaOrientation"].Value);
                horizontalOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), normalizationAreaNode.Attributes["horizontalDirection"].Value);
                verticalOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), normalizationAreaNode.Attributes["verticalDirection"].Value);

                string name;
                Guid objId, refPositionId;
                Position position;
                NormalizationContent normalization;

                // If the Normalizations element is absent, the foreach throws, as in the sample
                // importer.
                foreach (XmlNode child in projectNode.SelectSingleNode("Functions/NormalizationArea/Normalizations"))
                {
                    name = child.Attributes["name"].Value;
                    objId = new Guid(child.Attributes["guid"].Value);
                    refPositionId = new Guid(child.Attributes["refPosition"].Value);

                    position = _guidToModelBaseObjectMapping[refPositionId] as Position;

                    normalizationArea.AddPosition(position);

                    // hack --> add support of concentrator wells instead of normal wells!
                    (position.Allocation as Well).MinimumFluidLevel = 500;

                    // The well is expected to hold a NormalizationContent after AddPosition.
                    normalization = (position.Allocation as Well).Content as NormalizationContent;
                    normalization.DisplayName = name;
                    normalization.ObjectId = objId;

                    _guidToModelBaseObjectMapping.Add(objId, normalization);
                }
            }
            finally
            {
                normalizationArea.EndUpdateArea(areaOrientation, verticalOrientation, horizontalOrientation);
            }
        }

        /// <summary>
        /// Imports dilution contents with the same steps and attributes as the normalization
        /// importer.
        /// </summary>
        private void ImportDilutionsFromXml(XmlNode projectNode, Project project)
        {
            XmlNode dilutionAreaNode = projectNode.SelectSingleNode("Functions/DilutionArea");

            if (dilutionAreaNode == null)
            {
                return;
            }

            DilutionArea dilutionArea = project.FindFunctionalArea<DilutionArea>();
            if (dilutionArea == null)
            {
                dilutionArea = project.CreateFunctionalArea<DilutionArea>();
            }

            AreaOrientation areaOrientation = 0;
            HorizontalOrientation horizontalOrientation = 0;
            VerticalOrientation verticalOrientation = 0;

            try
            {
                dilutionArea.BeginUpdateArea();

                areaOrientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), dilutionAreaNode.Attributes["areaOrientation"].Value);
                horizontalOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), dilutionAreaNode.Attributes["horizontalDirection"].Value);
                verticalOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), dilutionAreaNode.Attributes["verticalDirection"].Value);

                string name;
                Guid objId, refPositionId;
                Position position;
                DilutionContent dilution;

                // Each child node of the Dilutions element is one dilution entry. If that element
                // is absent, the foreach throws.
                foreach (XmlNode subNode in projectNode.SelectSingleNode("Functions/DilutionArea/Dilutions"))
                {
                    name = subNode.Attributes["name"].Value;
                    objId = new Guid(subNode.Attributes["guid"].Value);
                    refPositionId = new Guid(subNode.Attributes["refPosition"].Value);

                    position = _guidToModelBaseObjectMapping[refPositionId] as Position;

                    dilutionArea.AddPosition(position);

                    // hack --> add support of concentrator wells instead of normal wells!
                    (position.Allocation as Well).MinimumFluidLevel = 500;

                    // The well is expected to hold a DilutionContent after AddPosition.
                    dilution = (position.Allocation as Well).Content as DilutionContent;
                    dilution.DisplayName = name;
                    dilution.ObjectId = objId;

                    _guidToModelBaseObjectMapping.Add(objId, dilution);
                }
            }
            finally
            {
                dilutionArea.EndUpdateArea(areaOrientation, verticalOrientation, horizontalOrientation);
            }
        }

        /// <summary>
        /// Imports reserved positions with the same per-entry steps as normalizations. It does not
        /// set a minimum fluid level and has no try/finally around the update.
        /// </summary>
        private void ImportReservedFromXml(XmlNode projectNode, Project project)
        {
            XmlNode reservedAreaNode = projectNode.SelectSingleNode("Functions/ReservedArea");

            if (reservedAreaNode == null)
            {
                return;
            }

            ReservedArea reservedArea = project.FindFunctionalArea<ReservedArea>();
            if (reservedArea == null)
            {
                reservedArea = project.CreateFunctionalArea<ReservedArea>();
            }

            // Orientations are parsed before BeginUpdateArea, so a missing or unknown orientation
            // attribute throws before the area enters update mode.
            AreaOrientation areaOrientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), reservedAreaNode.Attributes["areaOrientation"].Value);
            HorizontalOrientation horizontalOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), reservedAreaNode.Attributes["horizontalDirection"].Value);
            VerticalOrientation verticalOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), reservedAreaNode.Attributes["verticalDirection"].Value);

            // No finally follows, so an exception inside the loop leaves the method without
            // EndUpdateArea being called.
            reservedArea.BeginUpdateArea();

            string name;
            Guid objId, refPositionId;
            Position position;
            Reserved reserved;

            // The list element is named Reserved, like the content type, and each of its child
            // nodes is one entry.
            foreach (XmlNode child in projectNode.SelectSingleNode("Functions/ReservedArea/Reserved"))
            {
                name = child.Attributes["name"].Value;
                objId = new Guid(child.Attributes["guid"].Value);
                refPositionId = new Guid(child.Attributes["refPosition"].Value);

                position = _guidToModelBaseObjectMapping[refPositionId] as Position;

                reservedArea.AddPosition(position);

                // The well is expected to hold a Reserved content after AddPosition.
                reserved = (position.Allocation as Well).Content as Reserved;
                reserved.DisplayName = name;
                reserved.ObjectId = objId;

                _guidToModelBaseObjectMapping.Add(objId, reserved);
            }

            // This is reached only when every entry has imported. The argument order matches the
            // other importers.
            reservedArea.EndUpdateArea(areaOrientation, verticalOrientation, horizontalOrientation);
        }
    }
}
