/*
 * Serializes the plates of a BasePlate into a PlateDefinitions XML node. GetPlateDefinitionsNode
 * walks basePlate.Plates once and writes each distinct plate Guid as a PlateDefinition element.
 * Its attributes and children depend on the plate's runtime type and labeling strategy. The
 * Segments, Boundaries and well Characteristic subtrees come from the three helper methods, each
 * of which returns a node that the caller appends. Every node and attribute is made through
 * GetXmlNode and GetXmlAttribute with the same XmlDocument passed down, and XmlDocument only lets
 * nodes created for it be inserted into it.
 */
using System;
using System.Web;
using System.Xml;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.Domain.Services;
using WW.Math.Geometry;

namespace Draviza.Piro.AppController.Services.ProjectService {
    public partial class XMLProjectService : IXMLProjectService {
        #region Private plate definitions

        /// <summary>
        /// Fills each new PlateDefinition in a fixed order: common attributes, type-specific
        /// attributes and children, Boundaries, Arrestors, legacy Labels, then Positions.
        /// Attributes come out in append order, so the XML attribute sequence follows this code. A
        /// plate repeated in basePlate.Plates is written once; for plates [A, B, A] the result
        /// holds A then B. An allocation that is not a Tip, Well or WasteBox throws
        /// ArgumentException and ends the whole call.
        /// </summary>
        private XmlNode GetPlateDefinitionsNode(XmlDocument doc, BasePlate basePlate) {
            // Only key presence is consulted; the stored bool is always true.
            Dictionary<Guid, bool> dictionary = new Dictionary<Guid, bool>(); // Used to keep track of which plates are already processed
            // The returned node is built here but never attached to doc in this method, so placing
            // it is left to the caller.
            XmlNode xmlNodePlateDefinitions = GetXmlNode(doc, "PlateDefinitions");

            // Add plates
            foreach (Plate plate in basePlate.Plates) {
                if (!dictionary.ContainsKey(plate.Guid)) { // Do not render duplicates
                    XmlNode xmlNodePlateDefinition = GetXmlNode(doc, "PlateDefinition");
                    xmlNodePlateDefinitions.AppendChild(xmlNodePlateDefinition);
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "plateGuid", plate.Guid));
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "name", plate.DisplayName));
                    // GetType().Name stores the runtime class name, so a subclass is written under
                    // its own name rather than its base type's.
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "type", plate.GetType().Name));
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "isRemovable", plate.IsRemovable));
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "description", plate.Description));
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "regularity", plate.Regularity));
                    // This strategy is always written, and below it decides whether label data
                    // lives on the PlateDefinition and a Labels block or on each Position.
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "plateLabelingStrategy", plate.PlateLabelingStrategy));
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "keepPositionOrdering", plate.KeepPositionOrdering));
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "sortPosition", plate.SortPosition));
                    xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "category", plate.PlateCategory));
                    // The WastePlate, TipPlate and FluidPlate checks are separate ifs, not
                    // else-if, so a plate matching more than one of them gets every matching
                    // section.
                    if (plate is WastePlate) {
                        xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "isWasteholePlate", (plate as WastePlate).IsWasteHolePlate));
                    }
                    if (plate is TipPlate) {
                        // The tip adjustment is written as a child element with x, y and z
                        // attributes, not as attributes of PlateDefinition.
                        XmlNode xmlNodeTipAdjustmentCoordinates = GetXmlNode(doc, "TipAdjustmentCoordinates");
                        xmlNodePlateDefinition.AppendChild(xmlNodeTipAdjustmentCoordinates);
                        xmlNodeTipAdjustmentCoordinates.Attributes.Append(GetXmlAttribute(doc, "x", (plate as TipPlate).TipAdjustmentCoordinates.X));
                        xmlNodeTipAdjustmentCoordinates.Attributes.Append(GetXmlAttribute(doc, "y", (plate as TipPlate).TipAdjustmentCoordinates.Y));
                        xmlNodeTipAdjustmentCoordinates.Attributes.Append(GetXmlAttribute(doc, "z", (plate as TipPlate).TipAdjustmentCoordinates.Z));
                    }
                    // Only plates using the PlateLabeling strategy store a plate-wide label
                    // size here; PositionLabeling plates store label size per position further down
                    // instead.
                    if (plate.PlateLabelingStrategy == PlateLabelingStrategy.PlateLabeling) {
                        xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "labelSize", plate.PlateLabelingInfo.LabelSize));
                    }
                    if (plate is FluidPlate) {
                        //Segments
                        XmlNode xmlNodePlateDefinitionSegments = CreatePlateDefinitionSegmentsNode(doc, plate);
                        xmlNodePlateDefinition.AppendChild(xmlNodePlateDefinitionSegments);
                        // fluidPlate is not declared in this method, so this writes a class
                        // member, and the last FluidPlate processed stays referenced on the
                        // instance after the method returns.
                        fluidPlate = plate as FluidPlate;
                        xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "disableCleanTip", fluidPlate.DisableCleanTip));
                        xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "canAlterMultidispensingOption", fluidPlate.CanAlterMultidispensingOption));
                        xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "multidispensingHeightOffset", fluidPlate.MultidispensingHeightOffset));
                        //FeasableTips
                        if (fluidPlate.FeasibleTips.Count > 0) {
                            XmlNode xmlNodePlateDefinitionFeasableTips = GetXmlNode(doc, "FeasableTips");
                            xmlNodePlateDefinition.AppendChild(xmlNodePlateDefinitionFeasableTips);
                            foreach (Tip tip in fluidPlate.FeasibleTips) {
                                XmlNode xmlNodePlateDefinitionFeasableTip = GetXmlNode(doc, "FeasableTip");
                                xmlNodePlateDefinitionFeasableTips.AppendChild(xmlNodePlateDefinitionFeasableTip);
                                xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "manufacturerId", tip.ManufacturerId));
                                xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "tipId", tip.Id));
                            }
                        }

                        //PlateElevations
                        if (fluidPlate.PlateElevations.Count > 0) {
                            XmlNode xmlNodePlateDefinitionFeasableTips = GetXmlNode(doc, "PlateElevations");
                            xmlNodePlateDefinition.AppendChild(xmlNodePlateDefinitionFeasableTips);
                            foreach (Domain.Elevation.PlateElevation plateElevation in fluidPlate.PlateElevations) {
                                XmlNode xmlNodePlateDefinitionFeasableTip = GetXmlNode(doc, "PlateElevation");
                                xmlNodePlateDefinitionFeasableTips.AppendChild(xmlNodePlateDefinitionFeasableTip);
                                // Every elevation gets height. Only circle and rectangle
                                // elevations add a type attribute and geometry, so any other
                                // elevation subtype is written with height alone.
                                xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "height", plateElevation.AbsoluteHeight));
                                if (plateElevation is Domain.Elevation.PlateElevationCircle) {
                                    Circle2D circle = (plateElevation as Domain.Elevation.PlateElevationCircle).Circle;
                                    xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "type", "circle"));
                                    // A circle is stored by centre and radius; for example, centre
                                    // (10, 20) with radius 4 gives type="circle" centerX=10
                                    // centerY=20 radius=4.
                                    xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "centerX", circle.Center.X));
                                    xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "centerY", circle.Center.Y));
                                    xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "radius", circle.Radius));
                                } else if (plateElevation is Domain.Elevation.PlateElevationRectangle) {
                                    Rectangle2D rectangle = (plateElevation as Domain.Elevation.PlateElevationRectangle).Rectangle;
                                    xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "type", "rectangle"));
                                    // A rectangle is stored by its two corners, Corner1 and
                                    // Corner2, with no separate width or height.
                                    xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "corner1X", rectangle.Corner1.X));
                                    xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "corner1Y", rectangle.Corner1.Y));
                                    xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "corner2X", rectangle.Corner2.X));
                                    xmlNodePlateDefinitionFeasableTip.Attributes.Append(GetXmlAttribute(doc, "corner2Y", rectangle.Corner2.Y));
                                }
                            }
                        }
                        // This attribute is appended after the elevation children are built, but
                        // as an attribute it still sits on the PlateDefinition element, last among
                        // the FluidPlate attributes.
                        xmlNodePlateDefinition.Attributes.Append(GetXmlAttribute(doc, "aspirationDeltaAfterLLS", fluidPlate.AspirationDeltaAfterLLS));
                    }
                    //Boundaries
                    XmlNode xmlNodePlateDefinitionBoundaries = GetBoundariesNode(doc, plate.Boundaries);
                    // Boundaries is appended for every plate type and is empty when the plate has
                    // no boundary points.
                    xmlNodePlateDefinition.AppendChild(xmlNodePlateDefinitionBoundaries);
                    //Arrestors
                    XmlNode xmlNodePlateDefinitionArrestors = GetXmlNode(doc, "Arrestors");
                    // Arrestors is likewise always present, even when the plate has no arrestors.
                    xmlNodePlateDefinition.AppendChild(xmlNodePlateDefinitionArrestors);
                    foreach (Arrestor arrestor in plate.Arrestors) {
                        XmlNode xmlNodePlateDefinitionArrestor = GetXmlNode(doc, "Arrestor");
                        // Arrestor coordinates are converted with ToString using the English
                        // culture, while other numeric values go through the GetXmlAttribute
                        // overloads directly.
                        xmlNodePlateDefinitionArrestor.Attributes.Append(GetXmlAttribute(doc, "type", arrestor.ArrestorType.ToString()));
                        xmlNodePlateDefinitionArrestor.Attributes.Append(GetXmlAttribute(doc, "x", arrestor.Coordinates.X.ToString(_enCulture)));
                        xmlNodePlateDefinitionArrestor.Attributes.Append(GetXmlAttribute(doc, "y", arrestor.Coordinates.Y.ToString(_enCulture)));
                        xmlNodePlateDefinitionArrestors.AppendChild(xmlNodePlateDefinitionArrestor);
                    }

                    //Legacy labels Piro 0.6
                    if (plate.PlateLabelingStrategy == PlateLabelingStrategy.PlateLabeling) {
                        // Written only for PlateLabeling plates. It holds the plate-wide labeling
                        // position and X/Y offsets plus one label per row and per column.
                        XmlNode xmlNodePlateDefinitionLabels = GetXmlNode(doc, "Labels");
                        xmlNodePlateDefinition.AppendChild(xmlNodePlateDefinitionLabels);
                        XmlAttribute xmlAttributeLabelingPosition = GetXmlAttribute(doc, "plateLabelingPosition", plate.PlateLabelingInfo.PlateLabelingPosition);
                        xmlNodePlateDefinitionLabels.Attributes.Append(xmlAttributeLabelingPosition);
                        XmlAttribute xmlAttributeLabelingOffsetX = GetXmlAttribute(doc, "labelingOffsetX", plate.PlateLabelingInfo.LabelPositionOffsetX);
                        xmlNodePlateDefinitionLabels.Attributes.Append(xmlAttributeLabelingOffsetX);
                        XmlAttribute xmlAttributeLabelingOffsetY = GetXmlAttribute(doc, "labelingOffsetY", plate.PlateLabelingInfo.LabelPositionOffsetY);
                        xmlNodePlateDefinitionLabels.Attributes.Append(xmlAttributeLabelingOffsetY);
                        //Rows
                        XmlNode xmlNodeRows = GetXmlNode(doc, "Rows");
                        xmlNodePlateDefinitionLabels.AppendChild(xmlNodeRows);
                        // Labels are looked up by zero-based index. With Rows=8 and Columns=12 the
                        // output holds Row elements indexed 0 to 7 and Column elements indexed 0
                        // to 11. A count of zero leaves an empty Rows or Columns element.
                        int rows = plate.Rows;
                        int columns = plate.Columns;
                        for (int rowIndex = 0; rowIndex < rows; rowIndex++) {
                            XmlNode xmlNodeRow = GetXmlNode(doc, "Row");
                            xmlNodeRows.AppendChild(xmlNodeRow);
                            xmlNodeRow.Attributes.Append(GetXmlAttribute(doc, "index", rowIndex));
                            xmlNodeRow.Attributes.Append(GetXmlAttribute(doc, "label", plate.PlateLabelingInfo.GetLabelForRow(rowIndex)));
                        }
                        //Columns
                        XmlNode xmlNodeColumns = GetXmlNode(doc, "Columns");
                        xmlNodePlateDefinitionLabels.AppendChild(xmlNodeColumns);
                        for (int columnIndex = 0; columnIndex < columns; columnIndex++) {
                            XmlNode xmlNodeColumn = GetXmlNode(doc, "Column");
                            xmlNodeColumns.AppendChild(xmlNodeColumn);
                            xmlNodeColumn.Attributes.Append(GetXmlAttribute(doc, "index", columnIndex));
                            xmlNodeColumn.Attributes.Append(GetXmlAttribute(doc, "label", plate.PlateLabelingInfo.GetLabelForColumn(columnIndex)));
                        }
                    }

                    //Positions
                    XmlNode xmlNodePlateDefinitionPositions = GetXmlNode(doc, "Positions");
                    // Positions is written for every plate, whatever its labeling strategy.
                    xmlNodePlateDefinition.AppendChild(xmlNodePlateDefinitionPositions);
                    foreach (Position position in plate.Positions) {
                        XmlNode xmlNodePlateDefinitionPosition = GetXmlNode(doc, "Position");
                        xmlNodePlateDefinitionPositions.AppendChild(xmlNodePlateDefinitionPosition);
                        xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "internalId", position.InternalId));
                        // displayCoordinate is always stored; under PositionLabeling an
                        // overwriteLabel may also be stored on the same element.
                        xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "displayCoordinate", position.DisplayCoordinate));
                        xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "x", position.Coordinates.X));
                        xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "y", position.Coordinates.Y));
                        // The four area attributes appear only when FunctionalAreaLocationInfo is
                        // set. Like the arrestor coordinates, they are formatted with _enCulture,
                        // while x and y above go through GetXmlAttribute directly.
                        if (position.FunctionalAreaLocationInfo != null) {
                            xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "areaXOffset", position.FunctionalAreaLocationInfo.Offset.X.ToString(_enCulture)));
                            xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "areaYOffset", position.FunctionalAreaLocationInfo.Offset.Y.ToString(_enCulture)));
                            xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "areaWidth", position.FunctionalAreaLocationInfo.Width.ToString(_enCulture)));
                            xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "areaHeight", position.FunctionalAreaLocationInfo.Height.ToString(_enCulture)));
                        }
                        // Per-position labeling data is read only for PositionLabeling plates, so
                        // PositionLabelingInfo is used only under that strategy.
                        if (plate.PlateLabelingStrategy == PlateLabelingStrategy.PositionLabeling) {
                            xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "offsetX", position.PositionLabelingInfo.Offset.X));
                            xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "offsetY", position.PositionLabelingInfo.Offset.Y));
                            xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "labelSize", position.PositionLabelingInfo.LabelSize));
                            xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "showLabel", position.PositionLabelingInfo.ShowLabel));
                            // When OverwriteDisplayCoordinate is null the overwriteLabel attribute
                            // is left out rather than written empty.
                            if (position.PositionLabelingInfo.OverwriteDisplayCoordinate != null) {
                                xmlNodePlateDefinitionPosition.Attributes.Append(GetXmlAttribute(doc, "overwriteLabel", position.PositionLabelingInfo.OverwriteDisplayCoordinate));
                            }
                        }
                        // Every position gets an Allocation with diameter, length and
                        // heightTopEdge, which all allocation kinds share; the kind-specific child
                        // built below is nested inside it.
                        XmlNode xmlNodePlateDefinitionAllocation = GetXmlNode(doc, "Allocation");
                        xmlNodePlateDefinitionPosition.AppendChild(xmlNodePlateDefinitionAllocation);
                        xmlNodePlateDefinitionAllocation.Attributes.Append(GetXmlAttribute(doc, "diameter", position.Allocation.Diameter));
                        xmlNodePlateDefinitionAllocation.Attributes.Append(GetXmlAttribute(doc, "length", position.Allocation.Length));
                        xmlNodePlateDefinitionAllocation.Attributes.Append(GetXmlAttribute(doc, "heightTopEdge", position.Allocation.HeightTopEdge));
                        // Stays null only on the final else path, which throws, so the AppendChild
                        // after the chain always receives a node.
                        XmlNode xmlNodePlateDefinitionAllocationSpecifics = null;
                        // The checks run in the order Tip, Well, WasteBox, and the first match
                        // decides the child element's name and attributes.
                        if (position.Allocation is Tip) {
                            xmlNodePlateDefinitionAllocationSpecifics = GetXmlNode(doc, "Tip");
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "volume", (position.Allocation as Tip).Volume));
                            // volume holds Volume and visibleVolume holds HumanReadableVolume, so
                            // both values are stored side by side.
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "visibleVolume", (position.Allocation as Tip).HumanReadableVolume));
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "displayName", (position.Allocation as Tip).DisplayName));
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "headDepth", (position.Allocation as Tip).HeadDepth));
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "tipId", (position.Allocation as Tip).Id));
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "manufacturerId", (position.Allocation as Tip).ManufacturerId));
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "additionalHeadDepth", (position.Allocation as Tip).AdditionalHeadDepthForFetchingTip));
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "minimumPumpVolume", (position.Allocation as Tip).MinimumPumpVolume));
                        }
                        else if (position.Allocation is Well) {
                            xmlNodePlateDefinitionAllocationSpecifics = GetXmlNode(doc, "Well");
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "totalCapacity", (position.Allocation as Well).TotalCapacity));
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "displayName", (position.Allocation as Well).DisplayName));
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "shouldDoLevelsensing", (position.Allocation as Well).ShouldDoLevelsensing));
                            xmlNodePlateDefinitionAllocationSpecifics.Attributes.Append(GetXmlAttribute(doc, "deadVolume", (position.Allocation as Well).DeadVolume));
                            // The well's volume-to-fluid-level points are nested as a
                            // Characteristic child built by CreateCharacteristicsNode.
                            XmlNode xmlNodeCharacteristic = CreateCharacteristicsNode(doc, position.Allocation as Well);
                            xmlNodePlateDefinitionAllocationSpecifics.AppendChild(xmlNodeCharacteristic);
                        } else if (position.Allocation is WasteBox) {
                            xmlNodePlateDefinitionAllocationSpecifics = GetXmlNode(doc, "WasteBox");
                            WasteBox wasteBox = position.Allocation as WasteBox;
                            // A WasteBox without a drop tip area is written as an empty WasteBox
                            // element.
                            if (wasteBox.HasDropTipArea) {
                                XmlNode xmlNodeDropTipArea = GetXmlNode(doc, "DropTipArea");
                                xmlNodeDropTipArea.Attributes.Append(GetXmlAttribute(doc, "x", wasteBox.DropTipArea.X));
                                xmlNodeDropTipArea.Attributes.Append(GetXmlAttribute(doc, "y", wasteBox.DropTipArea.Y));
                                xmlNodeDropTipArea.Attributes.Append(GetXmlAttribute(doc, "width", wasteBox.DropTipArea.Width));
                                xmlNodeDropTipArea.Attributes.Append(GetXmlAttribute(doc, "height", wasteBox.DropTipArea.Height));
                                xmlNodePlateDefinitionAllocationSpecifics.AppendChild(xmlNodeDropTipArea);
                            }
                        }
                        else {
                            // By this point the Position and Allocation nodes are already
                            // appended, but the exception leaves the method, so the partly built
                            // PlateDefinitions node is never returned.
                            throw new ArgumentException("Invalid Allocation found.");
                        }
                        xmlNodePlateDefinitionAllocation.AppendChild(xmlNodePlateDefinitionAllocationSpecifics);
                    }
                    // The Guid is recorded only after all output for this plate, and this entry is
                    // what makes a later plate with the same Guid skip the block.
                    dictionary.Add(plate.Guid, true);
                }
            }
            return xmlNodePlateDefinitions;
        }

        /// <summary>
        /// Builds one Segment element per segment, each listing its positions by internalId. The
        /// plate must be a FluidPlate: otherwise the as cast yields null and reading Segments
        /// throws NullReferenceException. The caller invokes this only inside its FluidPlate
        /// branch.
        /// </summary>
        private XmlNode CreatePlateDefinitionSegmentsNode(XmlDocument doc, Plate plate) {
            XmlNode xmlNodePlateDefinitionSegments = GetXmlNode(doc, "Segments");
            //Fill Segments
            foreach (Segment segment in (plate as FluidPlate).Segments) {
                XmlNode xmlNodePlateDefinitionSegment = GetXmlNode(doc, "Segment");
                xmlNodePlateDefinitionSegments.AppendChild(xmlNodePlateDefinitionSegment);
                foreach (Position position in segment.Positions) {
                    XmlNode xmlNodePlateDefinitionSegmentPosition = GetXmlNode(doc, "Position");
                    xmlNodePlateDefinitionSegment.AppendChild(xmlNodePlateDefinitionSegmentPosition);
                    // This runs once per position. XmlAttributeCollection.Append replaces an
                    // attribute with the same name, so each Segment ends with a single
                    // internalNumber, and a segment with no positions gets a Segment element
                    // without one.
                    xmlNodePlateDefinitionSegment.Attributes.Append(GetXmlAttribute(doc, "internalNumber", segment.InternalNumber));
                    xmlNodePlateDefinitionSegmentPosition.Attributes.Append(GetXmlAttribute(doc, "internalId", position.InternalId));
                }
            }
            return xmlNodePlateDefinitionSegments;
        }

        /// <summary>
        /// Writes one CharacteristicPoint with volume and fluidLevel for each point, in the order
        /// CharacteristicPoints yields them. A well whose characteristic has no points gives an
        /// empty Characteristic element.
        /// </summary>
        private XmlNode CreateCharacteristicsNode(XmlDocument doc, Well well) {
            XmlNode xmlNodeWellCharacteristic = GetXmlNode(doc, "Characteristic");
            foreach (Common.Utils.Characteristics.CharacteristicPoint characteristicPoint in well.Characteristic.CharacteristicPoints) {
                XmlNode xmlNodeCharacteristicPoint = GetXmlNode(doc, "CharacteristicPoint");
                xmlNodeCharacteristicPoint.Attributes.Append(GetXmlAttribute(doc, "volume", characteristicPoint.Volume));
                xmlNodeCharacteristicPoint.Attributes.Append(GetXmlAttribute(doc, "fluidLevel", characteristicPoint.FluidLevel));
                xmlNodeWellCharacteristic.AppendChild(xmlNodeCharacteristicPoint);
            }
            return xmlNodeWellCharacteristic;
        }

        /// <summary>
        /// Writes one Boundary element with x and y per coordinate, in enumeration order, and is
        /// called once per plate with plate.Boundaries. An empty sequence yields an empty
        /// Boundaries node, which the caller still appends.
        /// </summary>
        private XmlNode GetBoundariesNode(XmlDocument doc, IEnumerable<Coordinates> boundaries) {
            XmlNode xmlNodePlateDefinitionBoundaries = GetXmlNode(doc, "Boundaries");
            foreach (Coordinates boundary in boundaries) {
                XmlNode xmlNodePlateDefinitionBoundary = GetXmlNode(doc, "Boundary");
                xmlNodePlateDefinitionBoundaries.AppendChild(xmlNodePlateDefinitionBoundary);
                xmlNodePlateDefinitionBoundary.Attributes.Append(GetXmlAttribute(doc, "x", boundary.X));
                xmlNodePlateDefinitionBoundary.Attributes.Append(GetXmlAttribute(doc, "y", boundary.Y));
            }
            return xmlNodePlateDefinitionBoundaries;
        }

        #endregion
    }
}
