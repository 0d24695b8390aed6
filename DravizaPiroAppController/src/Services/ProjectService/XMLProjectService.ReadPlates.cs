/*
 * Reads plate definitions from project XML into domain plates, and reads the robot's base plate
 * and its arrestors. CreatePlatesFromProjectXml makes two passes over the PlateDefinition nodes.
 * The first calls CreatePlateFromXml for each node, which reuses a plate the repository already
 * holds for the guid or else builds one of the XML type with its arrestors, labels, positions,
 * allocations and segments. The second pass attaches feasible tips, which GetTipForIds looks up by
 * ids first in the repository's tip racks and then in _guidToModelBaseObjectMapping. Every plate
 * read is registered in that mapping under its guid, so it must exist before a read starts;
 * ReadPlateDefinitions creates it fresh and clears it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using System.Windows;
using System.Xml;
using Draviza.Piro.Domain.Elevation;
using WW.Math.Geometry;
using Rectangle2D = WW.Math.Geometry.Rectangle2D;

namespace Draviza.Piro.AppController.Services.ProjectService
{
    public partial class XMLProjectService : IXMLProjectService
    {
        /// <summary>
        /// Shows an exception to the user. Kept out of CreatePlateFromXml so that reading plates
        /// does not need the WPF assemblies until a message is really shown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowException(Exception exception)
        {
            // The message shows the exception message, a newline, then the stack trace.
            MessageBox.Show(exception.Message + "\n" + exception.StackTrace);
        }

        /// <summary>
        /// Shall create a new Plate if no Plate for the Guid which has been defined in the XML has been defined yet. Also a
        /// new Coordinate object shall be created for every new Plate as their content is based upon the XML.
        /// </summary>
        /// <param name="plateNode"></param>
        /// <returns>the already existing plate for the guid or the newly created plate</returns>
        private Plate CreatePlateFromXml(XmlNode plateNode)
        {
            // Boundaries are parsed before the repository lookup, so they are read even for a
            // plate that is then reused, and that list is dropped.
            List<Coordinates> boundaries = ReadBoundariesFromXml(plateNode["Boundaries"]);
            // The plateGuid attribute must hold a string in a Guid format, or the Guid constructor
            // throws FormatException.
            Guid plateGuid = new Guid(plateNode.Attributes["plateGuid"].Value);

            Plate plate = null;
            try
            {
                // The repository reports a missing plate by throwing PlateNotFoundException, which
                // is swallowed here so that plate stays null and a new plate is built below.
                plate = _plateRepository.GetPlateForGuid(plateGuid);
            }
            catch (PlateNotFoundException exception)
            {
            }

            //if plate with given guid already exists do not create a new plate!
            if (plate != null)
            {
                // A reused plate is still registered in the mapping so the feasible-tips pass and
                // GetTipForIds can reach it by guid; Dictionary.Add throws ArgumentException if
                // the same guid appears twice in one read.
                _guidToModelBaseObjectMapping.Add(plateGuid, plate);
                return plate;
            }

            // These four attributes are required: the attribute indexer returns null for a missing
            // name, and reading Value on it throws.
            string plateName = plateNode.Attributes["name"].Value;
            string plateType = plateNode.Attributes["type"].Value;
            bool isRemovable = bool.Parse(plateNode.Attributes["isRemovable"].Value);
            string description = plateNode.Attributes["description"].Value;
            // The optional attributes start from these defaults and are overwritten only when the
            // matching attribute is present.
            RegularityType regularity = RegularityType.Undefined;
            PlateLabelingStrategy plateLabelingStrategy = PlateLabelingStrategy.None;

            bool keepPositionOrdering = false;

            if (plateNode.Attributes["regularity"] != null)
            {
                // Enum.Parse matches member names case-sensitively and also accepts a numeric
                // string.
                regularity = (RegularityType)Enum.Parse(typeof(RegularityType), plateNode.Attributes["regularity"].Value);
            }
            if (plateNode.Attributes["keepPositionOrdering"] != null)
            {
                keepPositionOrdering = bool.Parse(plateNode.Attributes["keepPositionOrdering"].Value);
            }
            if (plateNode.Attributes["plateLabelingStrategy"] != null)
            {
                plateLabelingStrategy = (PlateLabelingStrategy)Enum.Parse(typeof(PlateLabelingStrategy), plateNode.Attributes["plateLabelingStrategy"].Value);
            }

            Plate plateToCreate = null;

            // The type string picks the concrete plate class here, and the same string picks the
            // allocation kind for every position further down, so both switches must name the same
            // types.
            switch (plateType)
            {
                case "TipPlate":
                    plateToCreate = new TipPlate(boundaries);
                    // TipAdjustmentCoordinates is optional; each of its x, y and z attributes must
                    // parse as int, and when the element is absent a fixed triple is used instead.
                    if (plateNode["TipAdjustmentCoordinates"] != null)
                    {
                        int x = int.Parse(plateNode["TipAdjustmentCoordinates"].Attributes["x"].Value);
                        int y = int.Parse(plateNode["TipAdjustmentCoordinates"].Attributes["y"].Value);
                        int z = int.Parse(plateNode["TipAdjustmentCoordinates"].Attributes["z"].Value);
                        (plateToCreate as TipPlate).CreateTipAdjustmentCoordinates(x, y, z);
                    }
                    else
                    {
                        (plateToCreate as TipPlate).CreateTipAdjustmentCoordinates(-1000, 0, 115400);
                    }
                    break;
                case "FluidPlate":
                    // The FluidPlate is held in a typed local as well, so the elevation and
                    // aspiration settings below need no cast.
                    FluidPlate targetPlate = new FluidPlate(boundaries);
                    plateToCreate = targetPlate;
                    if (plateNode.Attributes["disableCleanTip"] != null)
                    {
                        (plateToCreate as FluidPlate).DisableCleanTip = bool.Parse(plateNode.Attributes["disableCleanTip"].Value);
                    }
                    if (plateNode.Attributes["canAlterMultidispensingOption"] != null)
                    {
                        (plateToCreate as FluidPlate).CanAlterMultidispensingOption = bool.Parse(plateNode.Attributes["canAlterMultidispensingOption"].Value);
                    }
                    if (plateNode.Attributes["multidispensingHeightOffset"] != null)
                    {
                        (plateToCreate as FluidPlate).MultidispensingHeightOffset = int.Parse(plateNode.Attributes["multidispensingHeightOffset"].Value);
                    }
                    // PlateElevations is optional; without it the plate keeps whatever elevations
                    // its constructor gave it.
                    XmlElement plateElevationsElement = (XmlElement)plateNode["PlateElevations"];
                    if (plateElevationsElement != null)
                    {
                        targetPlate.PlateElevations = ReadPlateElevationsFromXml(plateElevationsElement);
                    }
                    if (plateNode.Attributes["aspirationDeltaAfterLLS"] != null)
                    {
                        targetPlate.AspirationDeltaAfterLLS = int.Parse(plateNode.Attributes["aspirationDeltaAfterLLS"].Value);
                    }
                    break;
                case "WastePlate":
                    plateToCreate = new WastePlate(boundaries);
                    // An explicit isWasteholePlate attribute wins; without it, only a plate named
                    // exactly "Wastehole" (case-sensitive) is flagged as a waste-hole plate.
                    if (plateNode.Attributes["isWasteholePlate"] != null)
                    {
                        (plateToCreate as WastePlate).IsWasteHolePlate = bool.Parse(plateNode.Attributes["isWasteholePlate"].Value);
                    }
                    else
                    {
                        if (plateName.Equals("Wastehole"))
                        {
                            (plateToCreate as WastePlate).IsWasteHolePlate = true;
                        }
                    }
                    break;
                // WasteHole is its own plate class, separate from a WastePlate flagged with
                // IsWasteHolePlate.
                case "WasteHole":
                    plateToCreate = new WasteHole(boundaries);
                    break;
                default:
                    break;
            }

            // ObjectId and Guid both take the XML guid, so the plate's identity matches the key it
            // is stored under in the mapping.
            plateToCreate.ObjectId = plateGuid;
            plateToCreate.Guid = plateGuid;

            plateToCreate.DisplayName = plateName;
            plateToCreate.Description = description;
            plateToCreate.IsRemovable = isRemovable;
            plateToCreate.PlateLabelingStrategy = plateLabelingStrategy;
            plateToCreate.KeepPositionOrdering = keepPositionOrdering;

            if (plateNode.Attributes["sortPosition"] != null)
            {
                plateToCreate.SortPosition = int.Parse(plateNode.Attributes["sortPosition"].Value);
            }
            if (plateNode.Attributes["category"] != null)
            {
                plateToCreate.PlateCategory = (PlateCategory)Enum.Parse(typeof(PlateCategory), plateNode.Attributes["category"].Value);
            }

            // This repeats the lookup made at the start only to copy ImagePath; when it throws
            // PlateNotFoundException the new plate keeps its ImagePath unset, and any other
            // exception is shown to the user while reading goes on.
            try
            {
                Plate plateToRetrieveImage = _plateRepository.GetPlateForGuid(plateGuid);
                plateToCreate.ImagePath = plateToRetrieveImage.ImagePath;
            }
            catch (PlateNotFoundException exception)
            {
            }
            catch (Exception exception)
            {
                //we need this because for some reason for some plates GetPlateForGuid throws ExceptionSqlIoError AND Rollback 
                //error, dont know why
                ShowException(exception);
            }

            // The new plate is registered before its arrestors and positions are added; the
            // feasible-tips pass later reads it back by this guid.
            _guidToModelBaseObjectMapping.Add(plateGuid, plateToCreate);
            // The Arrestors element must be present, and each child needs x, y and type
            // attributes; enumerating an XmlElement walks its child nodes.
            foreach (XmlNode arrestorNode in plateNode["Arrestors"])
            {
                int x = int.Parse(arrestorNode.Attributes["x"].Value);
                int y = int.Parse(arrestorNode.Attributes["y"].Value);
                ArrestorType type;
                // Any arrestor type other than exactly "ReferencePoint" becomes a SnapPoint.
                if (arrestorNode.Attributes["type"].Value.ToString().Equals("ReferencePoint"))
                {
                    type = ArrestorType.ReferencePoint;
                }
                else
                {
                    type = ArrestorType.SnapPoint;
                }
                plateToCreate.CreateArrestor(x, y, type);
            }
            // Only the PlateLabeling strategy reads row and column labels. The labeling info is
            // sized from the counts of Row and Column nodes, and the offsets passed are zero.
            if (plateLabelingStrategy == PlateLabelingStrategy.PlateLabeling)
            {
                // Both paths are relative to the plate node; the row and column counts come from
                // how many Row and Column nodes exist, whatever indices they carry.
                XmlNodeList rowNodes = plateNode.SelectNodes("Labels/Rows/Row");
                XmlNodeList columnNodes = plateNode.SelectNodes("Labels/Columns/Column");

                int numberOfRows = rowNodes.Count;
                int numberOfColumns = columnNodes.Count;

                plateToCreate.PlateLabelingInfo = new PlateLabelingInfo(numberOfRows, numberOfColumns, 0, 0);

                // The label index comes from each node's index attribute, not from its order, so
                // rows may appear in any order in the XML.
                foreach (XmlNode rowNode in plateNode.SelectSingleNode("Labels/Rows"))
                {
                    int index = int.Parse(rowNode.Attributes["index"].Value);
                    string label = rowNode.Attributes["label"].Value;
                    plateToCreate.PlateLabelingInfo.SetLabelForRow(index, label);
                }

                // Column nodes follow the same rule as rows: the index attribute, not document
                // order, places each label.
                foreach (XmlNode columnNode in plateNode.SelectSingleNode("Labels/Columns"))
                {
                    int index = int.Parse(columnNode.Attributes["index"].Value);
                    string label = columnNode.Attributes["label"].Value;
                    plateToCreate.PlateLabelingInfo.SetLabelForColumn(index, label);
                }

                // Only plateLabelingPosition is checked for presence; when it exists,
                // labelingOffsetX and labelingOffsetY must exist as well.
                XmlNode labelsNode = plateNode.SelectSingleNode("Labels");
                if (labelsNode.Attributes["plateLabelingPosition"] != null)
                {
                    PlateLabelingPosition positionType = (PlateLabelingPosition)Enum.Parse(typeof(PlateLabelingPosition), labelsNode.Attributes["plateLabelingPosition"].Value);
                    int labelingOffsetX = Convert.ToInt32(labelsNode.Attributes["labelingOffsetX"].Value);
                    int labelingOffsetY = Convert.ToInt32(labelsNode.Attributes["labelingOffsetY"].Value);
                    plateToCreate.PlateLabelingInfo.PlateLabelingPosition = positionType;
                    plateToCreate.PlateLabelingInfo.LabelPositionOffsetX = labelingOffsetX;
                    plateToCreate.PlateLabelingInfo.LabelPositionOffsetY = labelingOffsetY;
                }
            }
            // The Positions element is required; each position needs internalId,
            // displayCoordinate, x, y and an Allocation child carrying diameter.
            foreach (XmlNode positionNode in plateNode["Positions"])
            {
                int internalId = int.Parse(positionNode.Attributes["internalId"].Value);
                string displayCoordinate = positionNode.Attributes["displayCoordinate"].Value;
                int x = int.Parse(positionNode.Attributes["x"].Value);
                int y = int.Parse(positionNode.Attributes["y"].Value);
                XmlElement allocationNode = (XmlElement)positionNode["Allocation"];
                int diameter = int.Parse(allocationNode.Attributes["diameter"].Value);
                // length and heightTopEdge stay 0 when their attributes are absent.
                int length = 0;
                int heightTopEdge = 0;
                
                if (allocationNode.Attributes["length"] != null && allocationNode.Attributes["length"].Value != null)
                {
                    length = Convert.ToInt32(allocationNode.Attributes["length"].Value);
                }
                if (allocationNode.Attributes["heightTopEdge"] != null && allocationNode.Attributes["heightTopEdge"].Value != null)
                {
                    heightTopEdge = Convert.ToInt32(allocationNode.Attributes["heightTopEdge"].Value);
                }
                // CreatePosition adds the position to the plate; its InternalId is what segment
                // definitions later use to find it through GetPositionForInternalId.
                Position createdPosition = plateToCreate.CreatePosition(x, y);
                createdPosition.InternalId = internalId;
                createdPosition.DisplayCoordinate = displayCoordinate;

                // With PositionLabeling, every position must carry offsetX, offsetY and
                // labelSize; showLabel defaults to true when absent.
                if (plateToCreate.PlateLabelingStrategy == PlateLabelingStrategy.PositionLabeling)
                {
                    int offsetX = int.Parse(positionNode.Attributes["offsetX"].Value);
                    int offsetY = int.Parse(positionNode.Attributes["offsetY"].Value);
                    bool showLabel = true;
                    if (positionNode.Attributes["showLabel"] != null)
                    {
                        showLabel = bool.Parse(positionNode.Attributes["showLabel"].Value);
                    }
                    createdPosition.PositionLabelingInfo = new PositionLabelingInfo(new Coordinates(offsetX, offsetY), showLabel);
                    // labelSize is parsed as an int and then widened to double, so a fractional
                    // text such as "2.5" makes int.Parse throw.
                    createdPosition.PositionLabelingInfo.LabelSize = (double) int.Parse(positionNode.Attributes["labelSize"].Value);
                    if (positionNode.Attributes["overwriteLabel"] != null)
                    {
                        createdPosition.PositionLabelingInfo.OverwriteDisplayCoordinate = positionNode.Attributes["overwriteLabel"].Value;
                    }
                }

                // Only areaXOffset is checked for presence; the other three area attributes must
                // then exist too. They are parsed with _enCulture rather than the thread culture,
                // so the decimal format does not depend on machine settings.
                if (positionNode.Attributes["areaXOffset"]!= null)
                {
                    double areaXOffset = double.Parse(positionNode.Attributes["areaXOffset"].Value, _enCulture);
                    double areaYOffset = double.Parse(positionNode.Attributes["areaYOffset"].Value, _enCulture);
                    double areaWidth = double.Parse(positionNode.Attributes["areaWidth"].Value, _enCulture);
                    double areaHeight = double.Parse(positionNode.Attributes["areaHeight"].Value, _enCulture);
                    createdPosition.AddFunctionalAreaLocationInfo(new Coordinates(areaXOffset, areaYOffset), areaWidth, areaHeight, FunctionalAreaShape.Rectangle);
                }

                Allocation allocationToCreate = null;
                // One allocation is built per position from the plate type; Diameter, Length and
                // HeightTopEdge are set after this switch on whichever allocation was made.
                switch (plateType)
                {
                    case "TipPlate":
                        // The Allocation node must hold a Tip child with volume and displayName
                        // attributes.
                        allocationToCreate = new Tip();
                        ((Tip)allocationToCreate).Volume = int.Parse(allocationNode["Tip"].Attributes["volume"].Value);
                        ((Tip)allocationToCreate).DisplayName = allocationNode["Tip"].Attributes["displayName"].Value;
                        // Without visibleVolume, the human-readable volume equals the parsed
                        // volume.
                        if (allocationNode["Tip"].Attributes["visibleVolume"] != null)
                        {
                            ((Tip)allocationToCreate).HumanReadableVolume = int.Parse(allocationNode["Tip"].Attributes["visibleVolume"].Value);
                        }
                        else
                        {
                            ((Tip)allocationToCreate).HumanReadableVolume = ((Tip)allocationToCreate).Volume;
                        }
                        if (allocationNode["Tip"].Attributes["headDepth"] != null && allocationNode["Tip"].Attributes["headDepth"].Value != null)
                        {
                            // The exact text "12200" is stored as 10000; any other value is
                            // converted as is (for example "9000" gives 9000), and a missing
                            // headDepth gives 0.
                            if (allocationNode["Tip"].Attributes["headDepth"].Value.Equals("12200"))
                            {
                                ((Tip)allocationToCreate).HeadDepth = 10000;
                            }
                            else
                            {
                                ((Tip)allocationToCreate).HeadDepth = Convert.ToInt32(allocationNode["Tip"].Attributes["headDepth"].Value);
                            }
                        }
                        else
                        {
                            ((Tip)allocationToCreate).HeadDepth = 0;
                        }
                        if (allocationNode["Tip"].Attributes["additionalHeadDepth"] != null && allocationNode["Tip"].Attributes["additionalHeadDepth"].Value != null)
                        {
                            ((Tip)allocationToCreate).AdditionalHeadDepthForFetchingTip = Convert.ToInt32(allocationNode["Tip"].Attributes["additionalHeadDepth"].Value);
                        }
                        // Without tipId the manufacturer is set to 1 and the Id is chosen from
                        // HumanReadableVolume. For example volume 200000 with no visibleVolume
                        // gives HumanReadableVolume 200000 and Id 6; a volume outside the four
                        // listed leaves Id unchanged.
                        if (allocationNode["Tip"].Attributes["tipId"] == null)
                        {
                            ((Tip)allocationToCreate).ManufacturerId = 1;
                            switch (((Tip)allocationToCreate).HumanReadableVolume)
                            {
                                case 20000:
                                    ((Tip)allocationToCreate).Id = 2;
                                    break;
                                case 50000:
                                    ((Tip)allocationToCreate).Id = 4;
                                    break;
                                case 200000:
                                    ((Tip)allocationToCreate).Id = 6;
                                    break;
                                case 1000000:
                                    ((Tip)allocationToCreate).Id = 8;
                                    break;
                            }
                        }
                        else
                        {
                            ((Tip)allocationToCreate).ManufacturerId = byte.Parse(allocationNode["Tip"].Attributes["manufacturerId"].Value);
                            ((Tip)allocationToCreate).Id = byte.Parse(allocationNode["Tip"].Attributes["tipId"].Value);
                        }
                        // minimumPumpVolume is optional and is left unset when absent.
                        if (allocationNode["Tip"].Attributes["minimumPumpVolume"] != null)
                        {
                            ((Tip)allocationToCreate).MinimumPumpVolume = int.Parse(allocationNode["Tip"].Attributes["minimumPumpVolume"].Value);
                        }
                        break;
                    case "FluidPlate":
                        // The Allocation node must hold a Well child with totalCapacity; the other
                        // well attributes are optional.
                        allocationToCreate = new Well();
                        ((Well)allocationToCreate).TotalCapacity = int.Parse(allocationNode["Well"].Attributes["totalCapacity"].Value);
                        if (allocationNode["Well"].Attributes["shouldDoLevelsensing"] != null)
                        {
                            ((Well)allocationToCreate).ShouldDoLevelsensing = bool.Parse(allocationNode["Well"].Attributes["shouldDoLevelsensing"].Value);
                        }
                        if (allocationNode["Well"].Attributes["deadVolume"] != null)
                        {
                            ((Well)allocationToCreate).DeadVolume = int.Parse(allocationNode["Well"].Attributes["deadVolume"].Value);
                        }
                        // The optional characteristic is read last, after the well's own settings
                        // are in place.
                        ProcessCharacteristicNode((XmlElement)allocationNode["Well"], (Well)allocationToCreate);
                        break;
                    case "WastePlate":
                        // The diameter goes into the WasteBox constructor here and is assigned
                        // again after the switch.
                        allocationToCreate = new WasteBox(diameter);
                        // The current position was already added at CreatePosition, so Positions
                        // is never empty here and Positions[0] is the first position read. It gets
                        // fixed coordinates and a rectangular area only when the XML gave it no
                        // area. Once that area exists, later positions leave it unchanged, so this
                        // applies at most once.
                        if (!(plateToCreate as WastePlate).IsWasteHolePlate && plateToCreate.Positions != null && plateToCreate.Positions.Count > 0)
                        {
                            Position pos = plateToCreate.Positions[0];
                            if (pos.FunctionalAreaLocationInfo == null)
                            {
                                pos.Coordinates = new Coordinates(16500, -1000);
                                pos.AddFunctionalAreaLocationInfo(new Coordinates(-14000, -35000), 28000, 72000, FunctionalAreaShape.Rectangle);
                            }
                        }
                        // WasteBox/DropTipArea is optional; when present it needs x, y, width and
                        // height.
                        if (allocationNode != null && allocationNode["WasteBox"] != null)
                        {
                            XmlElement wasteBoxNode = (XmlElement)allocationNode["WasteBox"];
                            if (wasteBoxNode != null && wasteBoxNode["DropTipArea"] != null)
                            {
                                XmlElement rectangleNode = (XmlElement)wasteBoxNode["DropTipArea"];
                                if (rectangleNode != null)
                                {
                                    int rectangleX = int.Parse(rectangleNode.Attributes["x"].Value);
                                    int rectangleY = int.Parse(rectangleNode.Attributes["y"].Value);
                                    int width = int.Parse(rectangleNode.Attributes["width"].Value);
                                    int height = int.Parse(rectangleNode.Attributes["height"].Value);
                                    ((WasteBox)allocationToCreate).CreateWasteBoxDropTipRect(rectangleX, rectangleY, width, height);
                                }
                            }
                        }
                        break;
                    case "WasteHole":
                        // A WasteHole plate gets a plain WasteBox with no drop-tip area.
                        allocationToCreate = new WasteBox(diameter);
                        break;
                }
                allocationToCreate.Diameter = diameter;
                allocationToCreate.Length = length;
                allocationToCreate.HeightTopEdge = heightTopEdge;
                createdPosition.Allocation = allocationToCreate;
                // The position's ObjectId is set to Guid.Empty rather than to any value from the
                // XML.
                createdPosition.ObjectId = Guid.Empty;
            }
            // Regularity is assigned only after all positions exist.
            plateToCreate.Regularity = regularity;
            // Segments are built last because they refer to positions by internalId, which must
            // already be set.
            CreateSegmentsFromPlateDefinitionPlateNode(plateNode, plateToCreate);
            return plateToCreate;
        }

        private static void CreateSegmentsFromPlateDefinitionPlateNode(XmlNode plateNode, Plate plate)
        {
            // Only fluid plates get segments; a Segments element on any other plate type is
            // ignored.
            if (plate is FluidPlate)
            {
                if (plateNode["Segments"] != null)
                {
                    XmlNode segmentsNode = plateNode["Segments"];
                    if (segmentsNode != null)
                    {
                        if (segmentsNode.HasChildNodes)
                        {
                            foreach (XmlNode node in segmentsNode.ChildNodes)
                            {
                                // A fresh list per child keeps each segment limited to its own
                                // positions.
                                List<Position> positions = new List<Position>();
                                // Children not named Segment are skipped, and a Segment with no
                                // children creates no segment at all.
                                if (node.Name == "Segment")
                                {
                                    if (node.HasChildNodes)
                                    {
                                        // internalNumber defaults to 0 and replaces the number
                                        // CreateSegment gave only when it is greater than 0.
                                        int internalNumber = (node.Attributes["internalNumber"] != null)
                                                                 ? int.Parse(node.Attributes["internalNumber"].Value)
                                                                 : 0;
                                        foreach (XmlNode selectedPositionNode in node.ChildNodes)
                                        {
                                            // Children without internalId are skipped; the
                                            // position found for each id is added as returned.
                                            if (selectedPositionNode.Attributes["internalId"] != null)
                                            {
                                                int internalId =
                                                    int.Parse(selectedPositionNode.Attributes["internalId"].Value);
                                                Position position = plate.GetPositionForInternalId(internalId);
                                                positions.Add(position);
                                            }
                                        }
                                        Segment segment =
                                            (plate as FluidPlate).CreateSegment(positions);
                                        if (internalNumber > 0)
                                        {
                                            segment.InternalNumber = internalNumber;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the characteristic points from a project xml characteristic point
        /// </summary>
        /// <param name="allocationNode">the allocationNode that holds the characteristic</param>
        /// <param name="well">the well to add the characteristic to</param>
        private void ProcessCharacteristicNode(XmlElement allocationNode, Well well)
        {
            // SelectSingleNode takes the first child named Characteristic; without one the well
            // gets no characteristic points.
            XmlNode characteristicNode = allocationNode.SelectSingleNode("Characteristic");
            if (characteristicNode == null)
            {
                return;
            }
            XmlNodeList characteristicPointsNode = characteristicNode.SelectNodes("CharacteristicPoint");
            foreach (XmlNode xmlNode in characteristicPointsNode)
            {
                // immersionDepth is preferred and fluidLevel is the fallback, so one of them must
                // exist. For example volume="500" fluidLevel="1200" creates the point with depth
                // 1200 and volume 500, with depth passed first.
                int volume = int.Parse(xmlNode.Attributes["volume"].Value);
                int immersionDepth = 0;
                if (xmlNode.Attributes["immersionDepth"] != null)
                {
                    immersionDepth = int.Parse(xmlNode.Attributes["immersionDepth"].Value);
                }
                else
                {
                    immersionDepth = int.Parse(xmlNode.Attributes["fluidLevel"].Value);                    
                }
                
                well.Characteristic.CreateCharacteristicPoint(immersionDepth, volume);
            }
        }

        private List<Plate> CreatePlatesFromProjectXml(XmlNode projectNode)
        {
            List<Plate> plates = new List<Plate>();
            // Two passes are needed: the first creates every plate and fills the mapping, so in
            // the second a feasible tip may refer to a tip plate defined later in the same
            // document.
            XmlNodeList plateNodes = projectNode.SelectNodes("PlateDefinitions/PlateDefinition");
            foreach (XmlNode node in plateNodes)
            {
                Plate plateToAdd = CreatePlateFromXml(node);
                plates.Add(plateToAdd);
            }
            foreach (XmlNode node in plateNodes)
            {
                Guid currentGuid = new Guid(node.Attributes["plateGuid"].Value);
                // The block runs when the guid is not mapped, the mapped object is not a
                // FluidPlate, or the FluidPlate has no feasible tips yet; a reused FluidPlate that
                // already has tips keeps them unchanged.
                if (!_guidToModelBaseObjectMapping.ContainsKey(currentGuid) || !(_guidToModelBaseObjectMapping[currentGuid] is FluidPlate) ||
                    (_guidToModelBaseObjectMapping[currentGuid] as FluidPlate).FeasibleTips.Count <= 0)
                {
                    FluidPlate feasiblePlate =_guidToModelBaseObjectMapping[currentGuid] as FluidPlate;
                    // The XML uses the spelling FeasableTips and FeasableTip, and names are
                    // matched exactly, so that spelling must be kept.
                    XmlNode feasibleTipsNode = node.SelectSingleNode("FeasableTips");
                    if (feasibleTipsNode != null)
                    {
                        foreach (XmlNode feasibleTipNode in feasibleTipsNode.ChildNodes)
                        {
                            if (feasibleTipNode.Name == "FeasableTip")
                            {
                                string manufacturerId = feasibleTipNode.Attributes["manufacturerId"].Value;
                                string tipId = feasibleTipNode.Attributes["tipId"].Value;
                                // Both ids must parse as byte; a pair with no matching tip returns
                                // null and is skipped.
                                Tip tip = GetTipForIds(byte.Parse(manufacturerId), byte.Parse(tipId));
                                if (tip != null)
                                {
                                    // A new Tip is built from the found tip's volume, readable
                                    // volume and ids, so the plate does not share the tip instance
                                    // of the rack position.
                                    feasiblePlate.AddFeasibleTip(new Tip(tip.Volume, tip.HumanReadableVolume, tip.ManufacturerId, tip.Id));
                                }
                            }
                        }
                    }
                }
            }
            return plates;
        }

        /// <summary>
        /// Reads the PlateDefinitions/PlateDefinition nodes below the given node into plates, as a
        /// project load does. The plate repository reads its files through this.
        /// </summary>
        internal List<Plate> ReadPlateDefinitions(XmlNode node)
        {
            // Each call starts with an empty mapping, so guids from an earlier read cannot collide
            // with this one.
            _guidToModelBaseObjectMapping = new Dictionary<Guid, ModelBase>();
            try
            {
                return CreatePlatesFromProjectXml(node);
            }
            finally
            {
                // The finally block clears the mapping even when reading throws; the field keeps
                // an empty dictionary, not null.
                _guidToModelBaseObjectMapping.Clear();
            }
        }

        /// <summary>
        /// Returns a tip for the given manufacturerId and tipId.
        /// If the manufacturerId and tipId is not found null will be returned.
        /// </summary>
        /// <param name="manufacturerId">the manufacturerId to search for</param>
        /// <param name="tipId">the tipId to search for for</param>
        /// <returns>the found tip or null if the tip could not be found</returns>
        private Tip GetTipForIds(byte manufacturerId, byte tipId)
        {            
            //at this initial stage we only have access to the plates that have been already defined and loaded.
            ReadOnlyCollection<Plate> tipPlates = _plateRepository.GetPlatesForCategory(PlateCategory.TipRacks);
            // Repository tip racks are searched first; the first tip on a TipPlate whose Id and
            // ManufacturerId both match is returned.
            foreach (Plate plate in tipPlates)
            {
                if (plate is TipPlate)
                {
                    foreach (Position pos in plate.Positions)
                    {
                        Tip t = pos.Allocation as Tip;
                        if (t.Id == tipId && t.ManufacturerId == manufacturerId)
                        {
                            return t;
                        }
                    }
                }
            }

            //if not found we need to search the mapping for tip positions as well!
            foreach (ModelBase plateModelBase in _guidToModelBaseObjectMapping.Values)
            {
                // Plates read in this same pass are searched next, so tips on racks not yet in the
                // repository can still be found.
                if (plateModelBase is TipPlate)
                {
                    TipPlate tipPlate = plateModelBase as TipPlate;
                    foreach (Position pos in tipPlate.Positions)
                    {
                        Tip t = pos.Allocation as Tip;
                        if (t.Id == tipId && t.ManufacturerId == manufacturerId)
                        {
                            return t;
                        }
                    }    
                }
            }
            return null;
        }

        private List<Coordinates> ReadBoundariesFromXml(XmlElement xmlElement)
        {
            List<Coordinates> list = new List<Coordinates>();
            // Each child needs x and y attributes; document order is kept as the boundary order.
            foreach (XmlNode node in xmlElement.ChildNodes)
            {
                int x = int.Parse(node.Attributes["x"].Value);
                int y = int.Parse(node.Attributes["y"].Value);
                Coordinates coordinates = new Coordinates(x, y);
                list.Add(coordinates);
            }
            return list;
        }

        private List<PlateElevation> ReadPlateElevationsFromXml(XmlElement xmlElement)
        {
            List<PlateElevation> plateElevations = new List<PlateElevation>();

            // Each child needs type and height; the type is matched case-sensitively against
            // "circle" and "rectangle", and any other type is skipped after its height is parsed.
            foreach (XmlNode node in xmlElement.ChildNodes)
            {
                // Common info
                string type = node.Attributes["type"].Value;
                int height = int.Parse(node.Attributes["height"].Value);

                // Type-specific info
                switch (type)
                {
                    case "circle":
                        int centerX = int.Parse(node.Attributes["centerX"].Value);
                        int centerY = int.Parse(node.Attributes["centerY"].Value);
                        int radius = int.Parse(node.Attributes["radius"].Value);

                        // The circle is built from its center and radius together with the
                        // elevation height.
                        plateElevations.Add(new PlateElevationCircle(new Circle2D(centerX, centerY, radius), height));
                        break;

                    case "rectangle":
                        int corner1X = int.Parse(node.Attributes["corner1X"].Value);
                        int corner1Y = int.Parse(node.Attributes["corner1Y"].Value);
                        int corner2X = int.Parse(node.Attributes["corner2X"].Value);
                        int corner2Y = int.Parse(node.Attributes["corner2Y"].Value);

                        // The rectangle is built from two opposite corners; Rectangle2D here is
                        // the alias for the WW.Math.Geometry type.
                        plateElevations.Add(new PlateElevationRectangle(new Rectangle2D(corner1X, corner1Y, corner2X, corner2Y), height));
                        break;
                }
            }

            return plateElevations;
        }

        private BasePlate GetBasePlateFromProjectXml(XmlNode projectNode, Project project)
        {
            // The base plate boundaries come from Robot/BasePlate/Boundaries below the project
            // node; CreateRobot builds the robot on the given project from them, and the base
            // plate is taken from that robot.
            XmlNode boundariesNode = projectNode.SelectSingleNode("Robot/BasePlate/Boundaries");
            List<Coordinates> baseplateBoundaries = ReadBoundariesFromXml(boundariesNode as XmlElement);
            Robot robot = project.CreateRobot(baseplateBoundaries);

            BasePlate basePlate = robot.BasePlate;
            // The Arrestors node must exist under Robot/BasePlate, since its children are
            // enumerated directly.
            XmlNode arrestorsNode = projectNode.SelectSingleNode("Robot/BasePlate/Arrestors");
            CreateArrestorsOnBasePlateFromProjectXml(arrestorsNode, basePlate);
            return basePlate;
        }

        private void CreateArrestorsOnBasePlateFromProjectXml(XmlNode arrestorsNode, BasePlate basePlate)
        {
            // Each child needs type, x and y; any type other than exactly "ReferencePoint" becomes
            // a SnapPoint, as with plate arrestors.
            foreach (XmlNode node in arrestorsNode.ChildNodes)
            {
                ArrestorType type;
                // Any arrestor type other than exactly "ReferencePoint" becomes a SnapPoint.
                if (node.Attributes["type"].Value.ToString().Equals("ReferencePoint"))
                {
                    type = ArrestorType.ReferencePoint;
                }
                else
                {
                    type = ArrestorType.SnapPoint;
                }
                int x = int.Parse(node.Attributes["x"].Value);
                int y = int.Parse(node.Attributes["y"].Value);
                basePlate.CreateArrestor(x, y, type);
            }
        }
    }
}
