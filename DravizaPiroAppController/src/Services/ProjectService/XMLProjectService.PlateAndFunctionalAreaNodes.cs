/*
 * Turns a project's plates and functional areas into XML elements of an XmlDocument, as one part
 * of XMLProjectService. The plate method writes a Plate element that carries identity, placement
 * and offset attributes. When the plate is exactly a FluidPlate it also writes fluid settings and
 * a Segments list, and it always writes a Positions list whose entries record a tip state or an
 * occupying well. The functional-area method picks one branch by the area's run-time type and
 * writes a container element with orientation attributes, plus a list of content elements that
 * each point back to a plate position through refPosition. Mix, reagent and diluent contents also
 * get an AlternativeWells child from the shared helper, and every node is built with GetXmlNode
 * and GetXmlAttribute against the passed document.
 */
#region

using System;
using System.Linq;
using System.Xml;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Services;
using System.ComponentModel.Composition;
using Draviza.Common;
using System.Xml.Linq;
using System.Xml.XPath;

#endregion

namespace Draviza.Piro.AppController.Services.ProjectService {
    public partial class XMLProjectService : IXMLProjectService {

        /// <summary>
        /// method to create the plateOnBasePlateNode with all its subnodes for the xml
        /// </summary>
        /// <param name="doc">apstract object for the xml</param>
        /// <param name="plate">the plate to create the xmlNode for</param>
        /// <returns>the xmlNode for the plate</returns>
        private XmlNode CreatePlateOnBasePlateXMLNode(XmlDocument doc, Plate plate)
        {   //PlateOnBasePlate
            // create the xmlNode
            XmlNode plateOnBasePlateNode = GetXmlNode(doc, "Plate");
            // set the values for the xml
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "refGuid", plate.Guid.ToString()));
            // refGuid comes from plate.Guid and refObjectId from plate.ObjectId; both are written
            // in their ToString form, so a reader has to parse them back from text.
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "refObjectId", plate.ObjectId.ToString()));
            // ParentArrestor must be set: its DisplayCoordinate is read without a null check, so a
            // plate without a parent arrestor throws here before any later attribute is written.
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "parentArrestor", plate.ParentArrestor.DisplayCoordinate));
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "plateOrientation", plate.PlateOrientation));
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", plate.VerticalDirection));
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", plate.HorizontalDirection));
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "displayName", plate.DisplayName));
            // The three offset components go into separate xOffset, yOffset and zOffset attributes
            // rather than one combined value, so a reader rebuilds PositionOffset from all three.
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "xOffset", plate.PositionOffset.X));
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "yOffset", plate.PositionOffset.Y));
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "zOffset", plate.PositionOffset.Z));

            // plateId starts empty and is replaced by plate.PlateId only for projects that are not
            // templates; the plateId attribute itself is written in both cases.
            var plateId = string.Empty;
            // The chain from plate through BasePlate, Robot and Project to ProjectLocation must be
            // fully populated or this line throws. The location is lowercased before the suffix
            // test: a location ending in the template file type gives plateId="", and any other
            // location writes the plate's own id.
            if (!plate.BasePlate.Robot.Project.ProjectLocation.ToLower().EndsWith(Branding.TemplateFileType))
                plateId = plate.PlateId;
            
            plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "plateId", plateId));

            // The test compares exact run-time types, so only an instance whose type is FluidPlate
            // itself takes this branch; a class derived from FluidPlate gets neither the three
            // fluid attributes nor a Segments list.
            if (typeof(FluidPlate) == plate.GetType())
            {
                // The plate is cast to FluidPlate once per attribute; the cast cannot fail here
                // because the exact type was checked just above.
                plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "shouldDoLevelsensing", ((FluidPlate)plate).ShouldDoLevelsensing));
                plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "shouldDoMultidispensing", ((FluidPlate)plate).ShouldDoMultidispensing));
                plateOnBasePlateNode.Attributes.Append(GetXmlAttribute(doc, "aspirationDeltaAfterLLS", ((FluidPlate)plate).AspirationDeltaAfterLLS));

                // The Segments element is attached to the plate before any Segment child exists,
                // and the children added afterwards still end up inside it. It sits ahead of
                // Positions because Positions is appended only at the end, and a plate with no
                // segments keeps an empty Segments element.
                XmlNode segmentsListNode = GetXmlNode(doc, "Segments");
                plateOnBasePlateNode.AppendChild(segmentsListNode);
                foreach (Segment segment in (plate as FluidPlate).Segments) 
                {
                    XmlNode segmentNode = GetXmlNode(doc, "Segment");
                    segmentsListNode.AppendChild(segmentNode);
                    // Each segment is written as internalNumber, id and isFixed, in the order of
                    // the Segments collection.
                    segmentNode.Attributes.Append(GetXmlAttribute(doc, "internalNumber", segment.InternalNumber));
                    segmentNode.Attributes.Append(GetXmlAttribute(doc, "id", segment.Id));
                    segmentNode.Attributes.Append(GetXmlAttribute(doc, "isFixed", segment.IsFixed));
                }
            }

            // create the xmlNode for the positions
            XmlNode positionsNode = GetXmlNode(doc, "Positions");
            //append the positions to the xml
            foreach (Position position in plate.Positions) 
            {
                // create the xmlNode for a single position
                XmlNode positionNode = GetXmlNode(doc, "Position");
                // set the values for the xml
                positionNode.Attributes.Append(GetXmlAttribute(doc, "posId", position.ObjectId));
                // posId holds the position's ObjectId, the same value that the content elements
                // below write as refPosition, so it is the key linking plates to functional areas;
                // internalId is stored alongside it.
                positionNode.Attributes.Append(GetXmlAttribute(doc, "internalId", position.InternalId));
                // check the allocation content type and add the node for the filled tips
                if (position.Allocation is Tip) 
                {
                    // The Tip and Well checks are two independent ifs, not else-if. An allocation
                    // that is neither, or a null allocation (for which `is` is false), leaves the
                    // position with only posId and internalId.
                    positionNode.Attributes.Append(GetXmlAttribute(doc, "tipState", ((Tip)position.Allocation).TipState));
                }
                // check the allocation content type and add the node for the filled wells
                if (position.Allocation is Well) 
                {
                    // create the xmlNode for a well
                    XmlNode wellNode = GetXmlNode(doc, "Well");
                    // The Well child stores the allocation's ObjectId as objId and its
                    // MinimumFluidLevel under the different XML name minimumLevel.
                    wellNode.Attributes.Append(GetXmlAttribute(doc, "objId", position.Allocation.ObjectId));
                    wellNode.Attributes.Append(GetXmlAttribute(doc, "minimumLevel", (position.Allocation as Well).MinimumFluidLevel));
                    positionNode.AppendChild(wellNode);
                }
                // Every position is written whether or not it holds anything, so the number of
                // Position elements equals the number of entries in plate.Positions.
                positionsNode.AppendChild(positionNode);
            }
            // Positions is appended last, after the optional Segments element, and is present even
            // when the plate has no positions.
            plateOnBasePlateNode.AppendChild(positionsNode);
            return plateOnBasePlateNode;
        }

        /// <summary>
        /// method to create the functionalAreaNode with all its subnodes for the xml
        /// </summary>
        /// <param name="doc">abstract object for the xml</param>
        /// <param name="functionalArea">the functionalArea to create the xmlNode for</param>
        /// <returns>the xmlNode for the functionalArea</returns>
        private XmlNode CreateFunctionalAreaNode(XmlDocument doc, FunctionalArea functionalArea)
        {   //Normalization area
            // Both locals stay null unless one of the type branches below matches; each branch
            // assigns both of them.
            XmlNode contentListNode = null;
            XmlNode functionalAreaNode = null;
            // Because `is` also accepts derived types and the first matching branch wins, an area
            // whose type derives from a type tested earlier is written by that earlier branch.
            if (functionalArea is NormalizationArea) 
            {
                //######### Normalization
                NormalizationArea normalizationArea = functionalArea as NormalizationArea;
                // create the xmlNode for the normalization content list
                contentListNode = GetXmlNode(doc, "Normalizations");
                // Every branch builds the same shape: an area element with its content list as
                // first child, then the areaOrientation, verticalDirection and horizontalDirection
                // attributes. Only ReactionArea adds one more area attribute.
                functionalAreaNode = GetXmlNode(doc, "NormalizationArea");
                functionalAreaNode.AppendChild(contentListNode);
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                foreach (Content content in normalizationArea.ContentList) 
                {
                    // create the xmlNode for a single normalization
                    NormalizationContent normalizationContent = content as NormalizationContent;
                    // Each item is cast with `as`, so an item of another type becomes null and the
                    // first property read on it throws a NullReferenceException. Every entry in
                    // ContentList must therefore be of the branch's content type, and this holds
                    // for every loop below.
                    XmlNode normalizationNode = GetXmlNode(doc, "Normalization");
                    contentListNode.AppendChild(normalizationNode);
                    // set the values for the xml
                    normalizationNode.Attributes.Append(GetXmlAttribute(doc, "name", normalizationContent.DisplayName));
                    normalizationNode.Attributes.Append(GetXmlAttribute(doc, "guid", normalizationContent.ObjectId));
                    // refPosition walks content.Well.Position, so each content needs a well that
                    // sits in a position; the value matches a posId written in the plate elements.
                    normalizationNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", normalizationContent.Well.Position.ObjectId));
                }
            }
            //standard area
            else if (functionalArea is StandardArea) 
            {
                //######### Standard
                StandardArea standardArea = functionalArea as StandardArea;
                // create the xmlNode for the standard content list
                contentListNode = GetXmlNode(doc, "StandardContents");
                functionalAreaNode = GetXmlNode(doc, "StandardArea");
                functionalAreaNode.AppendChild(contentListNode);
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                foreach (var content in standardArea.ContentList) 
                {
                    // create the xmlNode for a single standard
                    StandardContent standardContent = content as StandardContent;
                    XmlNode standardNode = GetXmlNode(doc, "StandardContent");
                    contentListNode.AppendChild(standardNode);
                    // set the values for the xml
                    standardNode.Attributes.Append(GetXmlAttribute(doc, "name", standardContent.DisplayName));
                    standardNode.Attributes.Append(GetXmlAttribute(doc, "guid", standardContent.ObjectId));
                    standardNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", standardContent.Well.Position.ObjectId));
                    // DilutionRatio and Concentration are formatted with the provider in
                    // _enCulture instead of the current culture, so the number text does not
                    // change with the machine's regional settings.
                    standardNode.Attributes.Append(GetXmlAttribute(doc, "dilutionRatio", standardContent.DilutionRatio.ToString(_enCulture)));                    
                    standardNode.Attributes.Append(GetXmlAttribute(doc, "concentration", standardContent.Concentration.ToString(_enCulture)));
                }
            }
            //dilution area
            else if (functionalArea is DilutionArea) 
            {
                //######### Dilution
                DilutionArea dilutionArea = functionalArea as DilutionArea;
                // create the xmlNode for the dilution content list
                contentListNode = GetXmlNode(doc, "Dilutions");
                functionalAreaNode = GetXmlNode(doc, "DilutionArea");
                functionalAreaNode.AppendChild(contentListNode);
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                foreach (Content content in dilutionArea.ContentList) 
                {
                    // create the xmlNode for a single dilution
                    DilutionContent dilutionContent = content as DilutionContent;
                    XmlNode dilutionNode = GetXmlNode(doc, "Dilution");
                    contentListNode.AppendChild(dilutionNode);
                    // set the values for the xml
                    dilutionNode.Attributes.Append(GetXmlAttribute(doc, "name", dilutionContent.DisplayName));
                    dilutionNode.Attributes.Append(GetXmlAttribute(doc, "guid", dilutionContent.ObjectId));
                    // Dilution entries carry only name, guid and refPosition; no numeric values
                    // are written for them.
                    dilutionNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", dilutionContent.Well.Position.ObjectId));
                }
            }
            //sample area
            else if (functionalArea is SampleArea) 
            {
                //######### Sample
                // create the xmlNode for the sample content list
                contentListNode = GetXmlNode(doc, "Samples");
                functionalAreaNode = GetXmlNode(doc, "SampleArea");
                functionalAreaNode.AppendChild(contentListNode);
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                SampleArea sampleArea = functionalArea as SampleArea;
                foreach (var content in sampleArea.ContentList) 
                {
                    // create the xmlNode for a single sample
                    Sample sampleContent = content as Sample;
                    // Unlike most branches, the Sample node gets its attributes before it is
                    // appended to the list. The resulting XML is the same, because attribute order
                    // comes from the Append calls and not from when the node is attached.
                    XmlNode sampleNode = GetXmlNode(doc, "Sample");
                    sampleNode.Attributes.Append(GetXmlAttribute(doc, "name", sampleContent.DisplayName));
                    sampleNode.Attributes.Append(GetXmlAttribute(doc, "id", sampleContent.Id));
                    // concentration is formatted with _enCulture, like the standard contents,
                    // while id is passed to GetXmlAttribute as it is.
                    sampleNode.Attributes.Append(GetXmlAttribute(doc, "concentration", sampleContent.Concentration.ToString(_enCulture)));
                    sampleNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", sampleContent.Well.Position.ObjectId));
                    sampleNode.Attributes.Append(GetXmlAttribute(doc, "guid", sampleContent.ObjectId));
                    contentListNode.AppendChild(sampleNode);
                }
            }
            //mix area
            else if (functionalArea is MixArea) 
            {
                //######### Mix
                // create the xmlNode for the mix content list
                contentListNode = GetXmlNode(doc, "Mixes");
                functionalAreaNode = GetXmlNode(doc, "MixArea");
                functionalAreaNode.AppendChild(contentListNode);
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                MixArea mixArea = functionalArea as MixArea;
                foreach (var content in mixArea.ContentList) 
                {
                    // create the xmlNode for a single mix
                    Mix mixContent = content as Mix;
                    // Several XML names differ from the Mix property names: mixPerReaction holds
                    // VolumePerReaction and mixingAtEnd holds CountMixingAtEnd.
                    // shouldCarryOverFluidIntoAlternativeWells holds
                    // ShouldCarryOverFluidToAlternativeWells, and
                    // shouldContinueProjectIfNotEnoughFluid holds ShouldContinueProjectIfEmpty. A
                    // reader must use the XML names, and these numbers are passed without
                    // _enCulture.
                    XmlNode mixNode = GetXmlNode(doc, "Mix");
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "name", mixContent.DisplayName));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "viscosity", mixContent.Viscosity));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "mixPerReaction", mixContent.VolumePerReaction));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "mixingAtEnd", mixContent.CountMixingAtEnd));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "volumeTotal", mixContent.VolumeTotal));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "volumeDetection", mixContent.VolumeDetection));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "reactionCountDetection", mixContent.ReactionCountDetection));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "reactionCount", mixContent.ReactionCount));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "transportLossCompensation", mixContent.TransportLossCompensation));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", mixContent.Well.Position.ObjectId));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "guid", mixContent.ObjectId));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "id", mixContent.Id));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "shouldCarryOverFluidIntoAlternativeWells", mixContent.ShouldCarryOverFluidToAlternativeWells));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "isReturnRemainingQuantityEnabled", mixContent.IsReturnRemainingQuantityEnabled));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "xDispensationDelta", mixContent.XDispensationDelta));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "yDispensationDelta", mixContent.YDispensationDelta));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "zDispensationDelta", mixContent.ZDispensationDelta));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "takeoverFluidVolumePercentage", mixContent.TakeoverFluidVolumePercentage));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "aberrationMarginPercentage", mixContent.AberrationMarginPercentage));
                    mixNode.Attributes.Append(GetXmlAttribute(doc, "shouldContinueProjectIfNotEnoughFluid", mixContent.ShouldContinueProjectIfEmpty));
                        
                    // The children under each Mix come in the order of the AppendChild calls:
                    // MixComponents first, then AlternativeWells.
                    contentListNode.AppendChild(mixNode);

                    // MixComponents is written even when the mix has no components, which leaves
                    // an empty element.
                    XmlNode mixComponentsNode = GetXmlNode(doc, "MixComponents");
                    mixNode.AppendChild(mixComponentsNode);
                    
                    foreach ( var component in mixContent.Components )
                    {
                         XmlNode componentNode = GetXmlNode(doc, "Component");
                         // The source is cast to ModelBase to reach its ObjectId,
                         // so each component source must derive from ModelBase at run time or the
                         // cast throws.
                         componentNode.Attributes.Append(GetXmlAttribute(doc, "refSourceId", ((ModelBase)component.Source).ObjectId));
                         // content and functionalArea are the fixed strings "Mix" and "MixArea"
                         // for every component, whatever the run-time type of its source; only
                         // refSourceId identifies the actual source.
                         componentNode.Attributes.Append(GetXmlAttribute(doc, "content", "Mix"));
                         componentNode.Attributes.Append(GetXmlAttribute(doc, "functionalArea", "MixArea"));
                         // Each component records its volume, the mixing counts for aspiration and
                         // dispension, and whether multidispensing is enabled.
                         componentNode.Attributes.Append(GetXmlAttribute(doc, "vol", component.Volume));
                         componentNode.Attributes.Append(GetXmlAttribute(doc, "mixingAtAspiration", component.CountMixingAtAspiration));
                         componentNode.Attributes.Append(GetXmlAttribute(doc, "mixingAtDispension", component.CountMixingAtDispension));
                         componentNode.Attributes.Append(GetXmlAttribute(doc, "isMultidispensingEnabled", component.IsMultidispensingEnabled));
                         mixComponentsNode.AppendChild(componentNode);

                    }

                    // The helper returns an AlternativeWells element even when the mix has no
                    // alternative wells, so each Mix carries one, possibly empty.
                    XmlNode switchWellsNode = CreateAlternativeWellsNode(mixContent, doc);
                    mixNode.AppendChild(switchWellsNode);
                }
            }
            //reagents area
            else if (functionalArea is ReagentsArea) 
            {
                //######### Reagents
                // create the xmlNode for the reagents content list
                contentListNode = GetXmlNode(doc, "Reagents");
                functionalAreaNode = GetXmlNode(doc, "ReagentsArea");
                functionalAreaNode.AppendChild(contentListNode);
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                ReagentsArea reagentsArea = functionalArea as ReagentsArea;
                foreach (var content in reagentsArea.ContentList) 
                {
                    // create the xmlNode for a single reagents
                    Reagent reagentContent = content as Reagent;
                    XmlNode reagentNode = GetXmlNode(doc, "Reagent");
                    contentListNode.AppendChild(reagentNode);
                    // set the values for the xml
                    reagentNode.Attributes.Append(GetXmlAttribute(doc, "name", reagentContent.DisplayName));
                    reagentNode.Attributes.Append(GetXmlAttribute(doc, "guid", reagentContent.ObjectId));
                    reagentNode.Attributes.Append(GetXmlAttribute(doc, "viscosity", reagentContent.Viscosity));
                    reagentNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", reagentContent.Well.Position.ObjectId));
                    reagentNode.Attributes.Append(GetXmlAttribute(doc, "id", reagentContent.Id));
                    reagentNode.Attributes.Append(GetXmlAttribute(doc, "shouldCarryOverFluidIntoAlternativeWells", reagentContent.ShouldCarryOverFluidToAlternativeWells));
                    reagentNode.Attributes.Append(GetXmlAttribute(doc, "isReturnRemainingQuantityEnabled", reagentContent.IsReturnRemainingQuantityEnabled));
                    reagentNode.Attributes.Append(GetXmlAttribute(doc, "takeoverFluidVolumePercentage", reagentContent.TakeoverFluidVolumePercentage));
                    reagentNode.Attributes.Append(GetXmlAttribute(doc, "aberrationMarginPercentage", reagentContent.AberrationMarginPercentage));

                    // As with mixes, each reagent ends with an AlternativeWells child from the
                    // shared helper.
                    XmlNode switchWellsNode = CreateAlternativeWellsNode(reagentContent, doc);
                    reagentNode.AppendChild(switchWellsNode);
                }
            }
            //Diluent area
            else if (functionalArea is DiluentArea) 
            {
                //######### Diluent
                // create the xmlNode for the Diluent content list
                contentListNode = GetXmlNode(doc, "Diluents");
                functionalAreaNode = GetXmlNode(doc, "DiluentArea");
                functionalAreaNode.AppendChild(contentListNode);
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                DiluentArea DiluentArea = functionalArea as DiluentArea;
                foreach (var content in DiluentArea.ContentList) 
                {
                    // create the xmlNode for a single diluent
                    Diluent DiluentContent = content as Diluent;
                    XmlNode DiluentNode = GetXmlNode(doc, "Diluent");
                    contentListNode.AppendChild(DiluentNode);
                    // set the values for the xml
                    DiluentNode.Attributes.Append(GetXmlAttribute(doc, "name", DiluentContent.DisplayName));
                    DiluentNode.Attributes.Append(GetXmlAttribute(doc, "guid", DiluentContent.ObjectId));
                    DiluentNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", DiluentContent.Well.Position.ObjectId));
                    DiluentNode.Attributes.Append(GetXmlAttribute(doc, "id", DiluentContent.Id));
                    DiluentNode.Attributes.Append(GetXmlAttribute(doc, "shouldCarryOverFluidIntoAlternativeWells", DiluentContent.ShouldCarryOverFluidToAlternativeWells));
                    DiluentNode.Attributes.Append(GetXmlAttribute(doc, "isReturnRemainingQuantityEnabled", DiluentContent.IsReturnRemainingQuantityEnabled));
                    DiluentNode.Attributes.Append(GetXmlAttribute(doc, "takeoverFluidVolumePercentage", DiluentContent.TakeoverFluidVolumePercentage));

                    // AlternativeWells again closes the entry, built the same way as for mixes and
                    // reagents.
                    XmlNode switchWellsNode = CreateAlternativeWellsNode(DiluentContent, doc);
                    DiluentNode.AppendChild(switchWellsNode);
                }
            }
            //reaction area
            else if (functionalArea is ReactionArea) 
            {
                //######### Reactions
                ReactionArea reactionArea = functionalArea as ReactionArea;
                // create the xmlNode for the reaction content list
                contentListNode = GetXmlNode(doc, "ReactionContents");
                functionalAreaNode = GetXmlNode(doc, "ReactionArea");
                functionalAreaNode.AppendChild(contentListNode);
                // isAutoArrange is read through the ReactionArea cast and is the only area
                // attribute not shared by all branches; it comes before the three orientation
                // attributes.
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "isAutoArrange", reactionArea.IsAutoArrange));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                ReactionArea reactionAreaCasted = functionalArea as ReactionArea;
                // reactionAreaCasted repeats the cast already held in reactionArea, so both refer
                // to the same object.
                foreach (Content content in reactionAreaCasted.ContentList) 
                {
                    // create the xmlNode for a single reaction
                    ReactionContent reactionContent = content as ReactionContent;
                    XmlNode reactionContentNode = GetXmlNode(doc, "ReactionContent");
                    contentListNode.AppendChild(reactionContentNode);
                    // set the values for the xml
                    reactionContentNode.Attributes.Append(GetXmlAttribute(doc, "name", reactionContent.DisplayName));
                    reactionContentNode.Attributes.Append(GetXmlAttribute(doc, "guid", reactionContent.ObjectId));
                    // refSample is the linked sample's ObjectId as text, or an empty string when
                    // no sample is linked; a reaction whose SampleContent is null is written with
                    // refSample="".
                    reactionContentNode.Attributes.Append(GetXmlAttribute(doc, "refSample", reactionContent.SampleContent != null ? reactionContent.SampleContent.ObjectId.ToString() : ""));
                    reactionContentNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", reactionContent.Well.Position.ObjectId));
                }
            }
            //reserved area
            else if (functionalArea is ReservedArea) 
            {
                // ##### Reserved
                ReservedArea reservedAreaCasted = functionalArea as ReservedArea;
                // create the xmlNode for the reserved content list
                contentListNode = GetXmlNode(doc, "Reserved");
                // The content list and each entry are both named Reserved, so entries appear as
                // Reserved elements nested in a Reserved element and a reader must tell them apart
                // by depth.
                functionalAreaNode = GetXmlNode(doc, "ReservedArea");
                functionalAreaNode.AppendChild(contentListNode);
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                foreach (Content content in reservedAreaCasted.ContentList) 
                {
                    // create the xmlNode for a single Reserved
                    Reserved reservedContent = content as Reserved;
                    XmlNode reservedContentNode = GetXmlNode(doc, "Reserved");
                    contentListNode.AppendChild(reservedContentNode);
                    // set the values for the xml
                    reservedContentNode.Attributes.Append(GetXmlAttribute(doc, "name", reservedContent.DisplayName));
                    reservedContentNode.Attributes.Append(GetXmlAttribute(doc, "guid", reservedContent.ObjectId));
                    reservedContentNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", reservedContent.Well.Position.ObjectId));
                }
            }
            //storage area
            else if (functionalArea is StorageArea) 
            {
                //######### Storage
                StorageArea storageArea = functionalArea as StorageArea;
                // create the xmlNode for the storage content list
                contentListNode = GetXmlNode(doc, "StorageContents");
                functionalAreaNode = GetXmlNode(doc, "StorageArea");
                functionalAreaNode.AppendChild(contentListNode);
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "areaOrientation", functionalArea.Orientation));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "verticalDirection", functionalArea.VerticalDirection));
                functionalAreaNode.Attributes.Append(GetXmlAttribute(doc, "horizontalDirection", functionalArea.HorizontalDirection));
                // append the single content to the list
                foreach (Content content in storageArea.ContentList) 
                {
                    // create the xmlNode for a single storage content
                    StorageContent storageContent = content as StorageContent;
                    XmlNode storageNode = GetXmlNode(doc, "StorageContent");
                    contentListNode.AppendChild(storageNode);
                    // set the values for the xml
                    storageNode.Attributes.Append(GetXmlAttribute(doc, "name", storageContent.DisplayName));
                    storageNode.Attributes.Append(GetXmlAttribute(doc, "guid", storageContent.ObjectId));
                    // Storage entries use the same refSample rule as reactions: the sample's
                    // ObjectId as text, or an empty string when none is set.
                    storageNode.Attributes.Append(GetXmlAttribute(doc, "refSample", storageContent.SampleContent != null ? storageContent.SampleContent.ObjectId.ToString() : ""));
                    storageNode.Attributes.Append(GetXmlAttribute(doc, "refPosition", storageContent.Well.Position.ObjectId));
                }
            }

            // If no type branch matched, functionalAreaNode is still null and null is returned, so
            // callers must check the result before appending it.
            return functionalAreaNode;
        }


        /// <summary>
        /// Creates the alternative wells node.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="xDoc">The xml doc.</param>
        private XmlNode CreateAlternativeWellsNode(Content content, XmlDocument xDoc)
        {
            // Builds an AlternativeWells element for any content; content.AlternativeWells is
            // enumerated directly and so must not be null.
            XmlNode alternativeWellsNode = GetXmlNode(xDoc, "AlternativeWells");

            foreach ( var well in content.AlternativeWells )
            {
                XmlNode wellNode = GetXmlNode(xDoc, "Well");
                // Each alternative well is reduced to its ObjectId under objId, the same attribute
                // name the plate's Well elements use, with no position or level data.
                wellNode.Attributes.Append(GetXmlAttribute(xDoc, "objId", well.ObjectId));
                alternativeWellsNode.AppendChild(wellNode);  
            }

            // This method attaches the element to no parent; its callers append it to the content
            // node.
            return alternativeWellsNode;
        }

    }
}
