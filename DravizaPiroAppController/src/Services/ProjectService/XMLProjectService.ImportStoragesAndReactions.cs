/*
 * Rebuilds a project's storage area, reaction area and the plates on its base plate from a project
 * XML node. The three methods share `_guidToModelBaseObjectMapping`.
 * `PositionPlatesFromProjectXml` registers every placed position, and every well that has a Well
 * node, under its guid. The two import methods look positions, samples and component sources up by
 * guid, then add their own contents and definitions so that later entries can refer to them.
 * Because of this, plates have to be positioned before storage or reaction import runs. Area edits
 * are bracketed by `BeginUpdateArea` and `EndUpdateArea`. A definition that fails validation
 * produces an error dialog, and the import still continues.
 */
using System;
using System.Windows;
using Draviza.Piro.Domain.FunctionalAreas;
using System.Xml;
using System.Linq;
using Draviza.Piro.Domain;
using System.ComponentModel.Composition;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.Interfaces;
using System.Xml.Serialization;

namespace Draviza.Piro.AppController.Services.ProjectService
{
    /// <summary>
    /// Service to deserialize and serialize projects from and 
    /// to XML format.
    /// </summary>
    public partial class XMLProjectService : IXMLProjectService
    {

        /// <summary>
        /// Returns without touching the project when there is no `Functions/StorageArea` node.
        /// Otherwise it places each `StorageContents` entry's position in the storage area and
        /// names its content. It then builds one `StorageDefinition` per `StorageDefinitions`
        /// child, with that definition's positions and components.
        /// </summary>
        private void ImportStorageDefinitionsFromXml(XmlNode projectNode, Project project)
        {

            // Without a `StorageArea` node, `StorageDefinitions` is not read at all, even if it is
            // present.
            if (projectNode.SelectSingleNode("Functions/StorageArea") == null)
                return;
            XmlNode storageAreaNode = projectNode.SelectSingleNode("Functions/StorageArea");

            // Reuses the project's existing `StorageArea` if there is one, so that contents are
            // added to it rather than to a second area; otherwise creates it.
            StorageArea storageArea = (project.FindFunctionalArea<StorageArea>() == null) ? project.CreateFunctionalArea<StorageArea>() :
                                                                                                                                project.FindFunctionalArea<StorageArea>();

            // These defaults reach `EndUpdateArea` in the finally block if an attribute is missing
            // or fails to parse before its value is assigned.
            AreaOrientation areaOrientation = AreaOrientation.Horizontal;
            HorizontalOrientation horizontalOrientation = HorizontalOrientation.Left;
            VerticalOrientation verticalOrientation = VerticalOrientation.Top;
            try
            {


                // `BeginUpdateArea` is paired with `EndUpdateArea` in the finally block, so the
                // area leaves update mode even when a parse or lookup in the loop throws. The
                // exception still propagates to the caller after that.
                storageArea.BeginUpdateArea();
                // `Enum.Parse` is case-sensitive here and throws for a name that the enum does not
                // define. A missing attribute throws on `.Value`.
                areaOrientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), storageAreaNode.Attributes["areaOrientation"].Value);
                horizontalOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), storageAreaNode.Attributes["horizontalDirection"].Value);
                verticalOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), storageAreaNode.Attributes["verticalDirection"].Value);

                
                // When `StorageArea` exists, its `StorageContents` child is required:
                // `SelectSingleNode` returns null without it, and the foreach would then throw.
                foreach (XmlNode contentNode in projectNode.SelectSingleNode("Functions/StorageArea/StorageContents"))
                {
                    string displayName = contentNode.Attributes["name"].Value;
                    Guid guid = new Guid(contentNode.Attributes["guid"].Value);
                    Guid sampleGuid = Guid.Empty;
                    // An empty `refSample` leaves `sampleGuid` as `Guid.Empty`. Whether a sample
                    // is attached is then decided only by the `ContainsKey` check below; with no
                    // match, sample stays null.
                    if (!contentNode.Attributes["refSample"].Value.Equals(""))
                        sampleGuid = new Guid(contentNode.Attributes["refSample"].Value);

                    // `refPosition` is required and must be a well-formed guid; the Guid
                    // constructor throws otherwise.
                    Guid refPositionGuid = new Guid(contentNode.Attributes["refPosition"].Value);

                    // The position must already be mapped under this guid, as a `posId` from plate
                    // positioning. A mapped entry that is not a Position yields null, and the
                    // calls below then throw.
                    Position position = _guidToModelBaseObjectMapping[refPositionGuid] as Position;

                    Sample sample = null;
                    if (_guidToModelBaseObjectMapping.ContainsKey(sampleGuid))
                        sample = _guidToModelBaseObjectMapping[sampleGuid] as Sample;

                    // After `AddPosition`, the position's allocation is expected to be a Well
                    // whose `Content` is a `StorageContent`; if it is not, content is null and the
                    // assignments below throw. The next line sets the well's minimum fluid level
                    // to a fixed 500, replacing the `minimumLevel` read during plate positioning.
                    storageArea.AddPosition(position);

                    (position.Allocation as Well).MinimumFluidLevel = 500;

                    StorageContent content = (position.Allocation as Well).Content as StorageContent;

                    content.DisplayName = displayName;
                    content.ObjectId = guid;
                    content.SampleContent = sample;
                    // Registers the content under its own guid so that a storage component's
                    // `refObjectId` can point at it later in this method or from the reaction
                    // import.
                    _guidToModelBaseObjectMapping.Add(guid, content);

                }
            } finally
            {
                // Note the argument order: vertical before horizontal, which differs from the
                // order in which the attributes are parsed.
                storageArea.EndUpdateArea(areaOrientation, verticalOrientation, horizontalOrientation);
            }

            // Definitions are optional. Returning here also skips the closing `RearrangePositions`
            // call at the end of the method.
            if (projectNode.SelectSingleNode("Functions/StorageDefinitions") == null)
                return;
            foreach (XmlNode storageDefinitionNode in projectNode.SelectSingleNode("Functions/StorageDefinitions"))
            {
                string displayName = storageDefinitionNode.Attributes["name"].Value;
                Guid guid = new Guid(storageDefinitionNode.Attributes["guid"].Value);
                // `manualOrientation` and the three orientation attributes are required on every
                // definition and are parsed independently of the area-level orientation.
                bool isManualOrientation = bool.Parse(storageDefinitionNode.Attributes["manualOrientation"].Value);
                AreaOrientation orientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), storageDefinitionNode.Attributes["orientation"].Value);
                VerticalOrientation verticalPositionOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), storageDefinitionNode.Attributes["verticalDirection"].Value);
                HorizontalOrientation horizontalPositionOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), storageDefinitionNode.Attributes["horizontalDirection"].Value);
                // The area exists by this point, so this lookup returns the same `StorageArea`
                // that received the contents above.
                storageArea = (project.FindFunctionalArea<StorageArea>() == null) ? project.CreateFunctionalArea<StorageArea>() :
                                                                                                                                    project.FindFunctionalArea<StorageArea>();
                StorageDefinition storageDefinition = new StorageDefinition();
                storageDefinition.DisplayName = displayName;
                storageDefinition.ObjectId = guid;
                storageDefinition.IsManualOrientation = isManualOrientation;
                // Sorting is requested only for non-manual orientation, and it happens before any
                // positions or components are added to the definition.
                if (!storageDefinition.IsManualOrientation)
                    storageDefinition.PerformPositionSorting(orientation, verticalPositionOrientation, horizontalPositionOrientation);
                storageArea.AddPositionGroup(storageDefinition);
                // Registering the definition under its guid lets other entries refer to it by
                // `refObjectId`.
                _guidToModelBaseObjectMapping.Add(guid, storageDefinition);

                // Each listed position is added to the area only if it is not already there; for
                // example, it was already placed through `StorageContents`. It is appended to the
                // definition with index -1 only if the definition does not hold it yet, so a
                // position listed twice is added once.
                if (storageDefinitionNode.SelectSingleNode("Positions") != null)
                    foreach (XmlNode positionNode in storageDefinitionNode.SelectSingleNode("Positions"))
                    {
                        Guid refPositionGuid = new Guid(positionNode.Attributes["refPosition"].Value);
                        Position position = _guidToModelBaseObjectMapping[refPositionGuid] as Position;

                        if (!storageArea.Positions.Contains(position))
                            storageArea.AddPosition(position);
                        if (!storageDefinition.Positions.Contains(position))
                            storageDefinition.AddPosition(position, -1);
                    }


                // `StorageComponents` is optional; each component's `refObjectId`, `vol` and both
                // mixing counts are required integers or guids.
                if (storageDefinitionNode.SelectSingleNode("StorageComponents") != null)
                foreach (XmlNode productionComponentNode in storageDefinitionNode.SelectSingleNode("StorageComponents"))
                {
                    Guid objectId = new Guid(productionComponentNode.Attributes["refObjectId"].Value);
                    int volume = int.Parse(productionComponentNode.Attributes["vol"].Value);
                    int mixAtAspiration = int.Parse(productionComponentNode.Attributes["mixingAtAspiration"].Value);
                    int mixAtDispension = int.Parse(productionComponentNode.Attributes["mixingAtDispension"].Value);
                    ModelBase source = null;
                    // The source must already be in the mapping, for example a `StorageContent`
                    // registered in the contents loop above. If the entry is not an
                    // `ITransportSource`, `Source` becomes null.
                    source = _guidToModelBaseObjectMapping[objectId];
                    StorageComponent productionComponent = new StorageComponent();
                    productionComponent.Source = source as ITransportSource;
                    // Every component takes the enclosing definition's display name, not a name of
                    // its own.
                    productionComponent.DisplayName = displayName;
                    // `IsSample` is set only while the definition reports no sample and the
                    // component's source is one of the area's `SampleSources`.
                    if (!storageDefinition.HasSample && storageArea.SampleSources.Contains(productionComponent.Source))
                    {
                        productionComponent.IsSample = true;
                    }
                    productionComponent.Volume = volume;
                    productionComponent.CountMixingAtAspiration = mixAtAspiration;
                    productionComponent.CountMixingAtDispension = mixAtDispension;
                    // Components are appended with index -1, in document order.
                    storageDefinition.AddComponent(productionComponent, -1);
                    
                }
                // A validation exception is shown in an error dialog, and the loop continues with
                // the next definition. The definition stays in the area and in the mapping either
                // way.
                try
                {
                    IValidator validator = project.GetValidationEngine().GetValidator<StorageDefinition>();
                    validator.Validate(storageDefinition);
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
            }
            // After all definitions are built, positions are rearranged once with a null argument.
            // The null check guards the lookup, although the area was created at the top of this
            // method.
            storageArea = project.FindFunctionalArea<StorageArea>();
            if(storageArea != null){
                storageArea.RearrangePositions(null);
            }
        }


        /// <summary>
        /// Imports `Functions/ReactionArea` and `Functions/ReactionDefinitions` by the same steps
        /// as the storage import. In addition, it reads the area's `isAutoArrange` flag and, per
        /// definition, the sticky flag, repeat count, the optional mix-without-samples flag and the
        /// multidispensing settings.
        /// </summary>
        private void ImportReactionsFromXml(XmlNode projectNode, Project project)
        {
            if (projectNode.SelectSingleNode("Functions/ReactionArea") == null)
                return;
            XmlNode storageAreaNode = projectNode.SelectSingleNode("Functions/ReactionArea");

            // Reuses an existing `ReactionArea` or creates one, so that reaction contents and
            // definitions share a single area.
            ReactionArea storageArea = project.FindFunctionalArea<ReactionArea>();
            if (storageArea == null)
                storageArea = project.CreateFunctionalArea<ReactionArea>();

            AreaOrientation areaOrientation = AreaOrientation.Horizontal;
            HorizontalOrientation horizontalOrientation = HorizontalOrientation.Left;
            VerticalOrientation verticalOrientation = VerticalOrientation.Top;
            try
            {
                storageArea.BeginUpdateArea();
                areaOrientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), storageAreaNode.Attributes["areaOrientation"].Value);
                horizontalOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), storageAreaNode.Attributes["horizontalDirection"].Value);
                verticalOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), storageAreaNode.Attributes["verticalDirection"].Value);
                // `isAutoArrange` is required and is applied inside the update block, before any
                // position is added.
                bool isAutoArrange = bool.Parse(storageAreaNode.Attributes["isAutoArrange"].Value);
                storageArea.IsAutoArrange = isAutoArrange;
                // `ReactionContents` is required once `ReactionArea` exists; a null node makes the
                // foreach throw.
                foreach (XmlNode contentNode in projectNode.SelectSingleNode("Functions/ReactionArea/ReactionContents"))
                {
                    string displayName = contentNode.Attributes["name"].Value;
                    Guid guid = new Guid(contentNode.Attributes["guid"].Value);
                    Guid sampleGuid = Guid.Empty;
                    if (!contentNode.Attributes["refSample"].Value.Equals(""))
                        sampleGuid = new Guid(contentNode.Attributes["refSample"].Value);

                    Guid refPositionGuid = new Guid(contentNode.Attributes["refPosition"].Value);

                    Position position = _guidToModelBaseObjectMapping[refPositionGuid] as Position;
                    Sample sample = null;
                    if (_guidToModelBaseObjectMapping.ContainsKey(sampleGuid))
                        sample = _guidToModelBaseObjectMapping[sampleGuid] as Sample;

                    // After `AddPosition`, the well's `Content` is expected to be a
                    // `ReactionContent`. The minimum fluid level is then fixed at 500, as in the
                    // storage import.
                    storageArea.AddPosition(position);
                    (position.Allocation as Well).MinimumFluidLevel = 500;
                    ReactionContent content = (position.Allocation as Well).Content as ReactionContent;
                    content.DisplayName = displayName;
                    content.ObjectId = guid;
                    content.SampleContent = sample;
                    // Registers the reaction content under its guid so that reaction components
                    // can reference it by `refObjectId`.
                    _guidToModelBaseObjectMapping.Add(guid, content);
                }
            } finally
            {
                // Runs even if a content entry throws, so the area always leaves update mode.
                storageArea.EndUpdateArea(areaOrientation, verticalOrientation, horizontalOrientation);
            }

            // Without `ReactionDefinitions`, the method returns before the final
            // `RearrangePositions` call.
            if (projectNode.SelectSingleNode("Functions/ReactionDefinitions") == null)
                return;
            foreach (XmlNode storageDefinitionNode in projectNode.SelectSingleNode("Functions/ReactionDefinitions"))
            {
                string displayName = storageDefinitionNode.Attributes["name"].Value;
                Guid guid = new Guid(storageDefinitionNode.Attributes["guid"].Value);
                // `isSticky`, `manualOrientation` and `repeatCount` are required; `bool.Parse`
                // accepts only "True" or "False" in any casing, and `int.Parse` throws on
                // non-numeric text.
                bool isSticky = bool.Parse(storageDefinitionNode.Attributes["isSticky"].Value);
                bool isManualOrientation = bool.Parse(storageDefinitionNode.Attributes["manualOrientation"].Value);
                int repeatCount = int.Parse(storageDefinitionNode.Attributes["repeatCount"].Value);

                // These five attributes are optional. Each one is applied below only when present,
                // so an absent attribute leaves the definition's own default in place.
                XmlAttribute isReplicatesNode = storageDefinitionNode.Attributes["isReplicatesMultidispensingEnabled"] as XmlAttribute;
                XmlAttribute isComperhansiveNode = storageDefinitionNode.Attributes["isComprehensiveMultidispensingEnabled"] as XmlAttribute;
                XmlAttribute offsetXNode = storageDefinitionNode.Attributes["multidispensationOffsetX"] as XmlAttribute;
                XmlAttribute offsetYNode = storageDefinitionNode.Attributes["multidispensationOffsetY"] as XmlAttribute;
                XmlAttribute offsetZNode = storageDefinitionNode.Attributes["multidispensationOffsetZ"] as XmlAttribute;

                AreaOrientation orientation = (AreaOrientation)Enum.Parse(typeof(AreaOrientation), storageDefinitionNode.Attributes["orientation"].Value);
                VerticalOrientation verticalPositionOrientation = (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), storageDefinitionNode.Attributes["verticalDirection"].Value);
                HorizontalOrientation horizontalPositionOrientation = (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), storageDefinitionNode.Attributes["horizontalDirection"].Value);

                bool shouldAllowMixDispensationWithoutSamples = false;
                // When this attribute is absent the flag stays false; when present it must parse
                // as a bool.
                if (storageDefinitionNode.Attributes["ShouldAllowMixDispensationWithoutSamples"] != null)
                    shouldAllowMixDispensationWithoutSamples = bool.Parse(storageDefinitionNode.Attributes["ShouldAllowMixDispensationWithoutSamples"].Value);

                // Returns the `ReactionArea` already created or found above.
                storageArea = project.FindFunctionalArea<ReactionArea>();
                if (storageArea == null)
                    storageArea = project.CreateFunctionalArea<ReactionArea>();
                ReactionDefinition storageDefinition = new ReactionDefinition();
                storageDefinition.DisplayName = displayName;
                storageDefinition.ObjectId = guid;
                storageDefinition.IsSticky = isSticky;
                storageDefinition.IsManualOrientation = isManualOrientation;
                storageDefinition.ShouldAllowMixDispensationWithoutSamples = shouldAllowMixDispensationWithoutSamples;
                // Each multidispensing setting is assigned only if its attribute exists; the
                // offsets must parse as integers.
                if (isReplicatesNode != null)
                {
                    storageDefinition.IsReplicatesMultidispensingEnabled = bool.Parse(isReplicatesNode.Value);
                }
                if (isComperhansiveNode != null)
                {
                    storageDefinition.IsComprehensiveMultidispensingEnabled = bool.Parse(isComperhansiveNode.Value);
                }
                if (offsetXNode != null)
                {
                    storageDefinition.SampleMultidispensationXOffset = int.Parse(offsetXNode.Value);
                }
                if (offsetYNode != null)
                {
                    storageDefinition.SampleMultidispensationYOffset = int.Parse(offsetYNode.Value);
                }
                if (offsetZNode != null)
                {
                    storageDefinition.SampleMultidispensationZOffset = int.Parse(offsetZNode.Value);
                }
                // Automatic sorting is requested before `RepeatCount` is set and before any
                // positions are added.
                if (!storageDefinition.IsManualOrientation)
                    storageDefinition.PerformPositionSorting(orientation, verticalPositionOrientation, horizontalPositionOrientation);
                storageDefinition.RepeatCount = repeatCount;
                storageArea.AddPositionGroup(storageDefinition);
                // Registers the definition by guid, in the same mapping used for positions and
                // contents.
                _guidToModelBaseObjectMapping.Add(guid, storageDefinition);

                // Positions are added to the area and the definition only if missing, so positions
                // already placed through `ReactionContents` are not added twice.
                if (storageDefinitionNode.SelectSingleNode("Positions") != null)
                    foreach (XmlNode positionNode in storageDefinitionNode.SelectSingleNode("Positions"))
                    {
                        Guid refPositionGuid = new Guid(positionNode.Attributes["refPosition"].Value);
                        Position position = _guidToModelBaseObjectMapping[refPositionGuid] as Position;

                        if (!storageArea.Positions.Contains(position))
                            storageArea.AddPosition(position);
                        if (!storageDefinition.Positions.Contains(position))
                            storageDefinition.AddPosition(position, -1);
                    }


                // `ReactionComponents` is optional; each `refObjectId` must already be mapped.
                if (storageDefinitionNode.SelectSingleNode("ReactionComponents") != null)
                foreach (XmlNode productionComponentNode in storageDefinitionNode.SelectSingleNode("ReactionComponents"))
                {
                    Guid objectId = new Guid(productionComponentNode.Attributes["refObjectId"].Value);
                    int volume = int.Parse(productionComponentNode.Attributes["vol"].Value);
                    int mixAtAspiration = int.Parse(productionComponentNode.Attributes["mixingAtAspiration"].Value);
                    int mixAtDispension = int.Parse(productionComponentNode.Attributes["mixingAtDispension"].Value);
                    ModelBase source = null;
                    source = _guidToModelBaseObjectMapping[objectId];
                    ReactionComponent productionComponent = new ReactionComponent();
                    productionComponent.Source = source as ITransportSource;
                    // As with storage components, every component takes the definition's display
                    // name.
                    productionComponent.DisplayName = displayName;
                    // `IsSample` is set only while `HasSample` is false for the definition and the
                    // source is among the area's `SampleSources`.
                    if (!storageDefinition.HasSample && storageArea.SampleSources.Contains(productionComponent.Source))
                    {
                        productionComponent.IsSample = true;
                    }
                    productionComponent.Volume = volume;
                    productionComponent.CountMixingAtAspiration = mixAtAspiration;
                    productionComponent.CountMixingAtDispension = mixAtDispension;
                    storageDefinition.AddComponent(productionComponent, -1);
                    
                }
                // Validation failures go to an error dialog, and the import proceeds with the next
                // definition.
                try
                {
                    IValidator validator = project.GetValidationEngine().GetValidator<ReactionDefinition>();
                    validator.Validate(storageDefinition);
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
            }
            // Rearranges the reaction area's positions once, after every definition has been
            // added.
            storageArea = project.FindFunctionalArea<ReactionArea>();
            if (storageArea != null)
                storageArea.RearrangePositions(null);
        }


        /// <summary>
        /// For each plate under `Robot/BasePlate/Plates`, finds a template by guid and clones it.
        /// It applies orientation, name, offsets, id and fluid-plate settings to the clone,
        /// registers its positions and wells by guid, and attaches it to a reference-point
        /// arrestor. Any missing template or arrestor aborts with an exception.
        /// </summary>
        private void PositionPlatesFromProjectXml(XmlNode projectNode, BasePlate basePlate)
        {
            // The `Plates` node is required; when it is absent, `platesNode` is null and reading
            // `ChildNodes` throws.
            XmlNode platesNode = projectNode.SelectSingleNode("Robot/BasePlate/Plates");
            foreach (XmlNode plateNode in platesNode.ChildNodes)
            {
                {
                    // `refGuid`, `parentArrestor`, the three orientation attributes and
                    // `displayName` are required on every plate.
                    Guid plateGuid = new Guid(plateNode.Attributes["refGuid"].Value);
                    int parentArrestorId = int.Parse(plateNode.Attributes["parentArrestor"].Value);
                    string plateOrientation = plateNode.Attributes["plateOrientation"].Value;
                    string verticalOrientation = plateNode.Attributes["verticalDirection"].Value;
                    string horizontalOrientation = plateNode.Attributes["horizontalDirection"].Value;
                    string plateDisplayName = plateNode.Attributes["displayName"].Value;
                    // Offsets default to "0". The presence of `xOffset` alone decides whether all
                    // three are read, so once `xOffset` exists, `yOffset` and `zOffset` must exist
                    // too.
                    string xOffset = "0";
                    string yOffset = "0";
                    string zOffset = "0";
                       // `plateId` stays empty when the attribute is absent.
                       string plateId = string.Empty;
                    if (plateNode.Attributes["xOffset"] != null)
                    {
                        xOffset = plateNode.Attributes["xOffset"].Value;
                        yOffset = plateNode.Attributes["yOffset"].Value;
                        zOffset = plateNode.Attributes["zOffset"].Value;
                    }
                    if(plateNode.Attributes["plateId"] != null){
                        plateId = plateNode.Attributes["plateId"].Value;
                    }
                    // Matches on the `parentArrestor` number converted back to text. For example,
                    // `parentArrestor`="07" parses to 7 and matches an arrestor whose
                    // `DisplayCoordinate` is "7" and whose type is `ReferencePoint`.
                    Arrestor arrestorForPlate = basePlate.Arrestors.Where(o => o.DisplayCoordinate == parentArrestorId.ToString()
                        && o.ArrestorType == ArrestorType.ReferencePoint).FirstOrDefault<Arrestor>();
                    if (arrestorForPlate == null)
                        throw new NullReferenceException("Parent arrestor not found on base plate.");

                    Plate templatePlate = null;
                    // With `_savePlateInformations` set, a guid unknown to the repository falls
                    // back to a Plate already registered in the mapping under that guid. Without
                    // it, the repository is the only source.
                    if (_savePlateInformations)
                    {
                        try
                        {
                            templatePlate = _plateRepository.GetPlateForGuid(plateGuid);
                        }
                        catch (PlateNotFoundException)
                        {
                            templatePlate = _guidToModelBaseObjectMapping[plateGuid] as Plate;
                        }
                    }
                    else
                    {
                        try
                        {
                            templatePlate = _plateRepository.GetPlateForGuid(plateGuid);
                        }
                        catch (PlateNotFoundException)
                        {
                            templatePlate = null;
                        }
                    }
                    // Either lookup path ending in null raises `PlateNotFoundException`, carrying
                    // the guid text and the plate's display name.
                    if (templatePlate == null)
                        throw new PlateNotFoundException(plateGuid.ToString(), plateDisplayName);

                    // All placement settings below are applied to the clone returned by `Clone`.
                    Plate newPlate = templatePlate.Clone();
                    newPlate.PerformPositionSorting((AreaOrientation)Enum.Parse(typeof(AreaOrientation), plateOrientation),
                                                        (VerticalOrientation)Enum.Parse(typeof(VerticalOrientation), verticalOrientation),
                                                        (HorizontalOrientation)Enum.Parse(typeof(HorizontalOrientation), horizontalOrientation));
                    newPlate.DisplayName = plateDisplayName;
                    // The defaults of "0" give offset 0 on each axis when the file has no offsets.
                    newPlate.PositionOffset.X = int.Parse(xOffset);
                    newPlate.PositionOffset.Y = int.Parse(yOffset);
                    newPlate.PositionOffset.Z = int.Parse(zOffset);
                    newPlate.PlateId = plateId;
                    // This is an exact type comparison, so a type derived from `FluidPlate` does
                    // not get level sensing, multidispensing, segment or aspiration-delta
                    // settings.
                    if (typeof(FluidPlate) == newPlate.GetType()){
                        if (plateNode.Attributes["shouldDoLevelsensing"] != null)
                        {
                            bool shouldDoLevelsensing = bool.Parse(plateNode.Attributes["shouldDoLevelsensing"].Value);
                            ((FluidPlate)newPlate).ShouldDoLevelsensing = shouldDoLevelsensing;
                        }
                        if (plateNode.Attributes["shouldDoMultidispensing"] != null)
                        {
                            bool shouldDoMultidispensing = bool.Parse(plateNode.Attributes["shouldDoMultidispensing"].Value);
                            ((FluidPlate)newPlate).ShouldDoMultidispensing = shouldDoMultidispensing;
                        }
                        // `Segments` is optional; each child may carry `internalNumber`, `id` and
                        // `isFixed`.
                        var segmentsNode = plateNode.SelectSingleNode("Segments");
                        if (segmentsNode != null && segmentsNode.HasChildNodes)
                        {
                            foreach (XmlNode segmentNode in segmentsNode.ChildNodes)
                            {
                                // Defaults: number 0, empty id, fixed true. A segment with no
                                // `internalNumber` stays at 0 and is skipped by the check below.
                                int internalNumber = 0;
                                string id = String.Empty;
                                bool isFixed = true;
                                if (segmentNode != null && segmentNode.Attributes["internalNumber"] != null)
                                    internalNumber = int.Parse(segmentNode.Attributes["internalNumber"].Value);
                                if (segmentNode != null && segmentNode.Attributes["id"] != null)
                                    id = segmentNode.Attributes["id"].Value;
                                if (segmentNode != null && segmentNode.Attributes["isFixed"] != null)
                                    isFixed = bool.Parse(segmentNode.Attributes["isFixed"].Value);
                                // Only positive internal numbers are looked up. For example,
                                // internalNumber="2" with id="A" and no `isFixed` gives segment 2
                                // Id "A" and `IsFixed` true; an unmatched number is ignored.
                                if (internalNumber > 0)
                                {
                                    Segment segment = (newPlate as FluidPlate).FindSegmentForInternalNumber(internalNumber);
                                    if (segment != null)
                                    {
                                        segment.Id = id;
                                        segment.IsFixed = isFixed;
                                    }
                                }
                            }
                        }
                        // The aspiration delta is optional and, when present, must parse as an
                        // integer.
                        if (plateNode.Attributes["aspirationDeltaAfterLLS"] != null)
                        {
                            (newPlate as FluidPlate).AspirationDeltaAfterLLS = int.Parse(plateNode.Attributes["aspirationDeltaAfterLLS"].Value);
                        }
                    }
                    // `plateNode["Positions"]` is the first child element named `Positions` and is
                    // required for every plate.
                    foreach (XmlNode posNode in plateNode["Positions"])
                    {
                        Guid posId = new Guid(posNode.Attributes["posId"].Value);
                        int internalId = int.Parse(posNode.Attributes["internalId"].Value);
                        // Positions are located on the clone by `internalId`, and each one then
                        // takes the saved `posId` as its object id.
                        Position pos = newPlate.GetPositionForInternalId(internalId);
                        pos.ObjectId = posId;
                        if (pos.Allocation is Tip) {
                            // A tip is marked `Unavailable` when `tipState` is missing or equals
                            // "Unavailable"; any other value leaves the cloned tip state
                            // unchanged.
                            if(posNode.Attributes["tipState"] == null || posNode.Attributes["tipState"].Value.ToString().Equals("Unavailable")){
                                (pos.Allocation as Tip).TipState = TipState.Unavailable;
                            }
                        }
                        XmlNode wellNode = posNode.SelectSingleNode("Well");
                        // Well data is applied only when a `Well` child exists and the allocation
                        // is a Well; `objId` and `minimumLevel` are then required.
                        if (wellNode != null && pos.Allocation is Well)
                        {
                            string objId = wellNode.Attributes["objId"].Value;
                            string minLevel = wellNode.Attributes["minimumLevel"].Value;
                            Well well = pos.Allocation as Well;
                            well.ObjectId = new Guid(objId);
                            well.MinimumFluidLevel = int.Parse(minLevel);
                            // The well and its position are registered under separate guids, and
                            // the storage and reaction imports later look the position up by
                            // `posId`.
                            _guidToModelBaseObjectMapping.Add(well.ObjectId, well);
                        }
                        _guidToModelBaseObjectMapping.Add(posId, pos);
                    }
                    // The plate is attached to the base plate only after all of its positions have
                    // been mapped, so a failure partway through leaves that plate unattached.
                    basePlate.AddPlate(newPlate, arrestorForPlate);
                }
            }
        }


    }
}
