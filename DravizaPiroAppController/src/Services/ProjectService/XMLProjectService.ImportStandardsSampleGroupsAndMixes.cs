/*
 * Fills an already partly built Project from its XML: standard contents, standard definitions and
 * groups, sample groups, and mixes. Each of the three methods reads one section under Functions
 * and returns quietly when that section is absent. Each builds or updates domain objects and
 * registers them by GUID in the shared _guidToModelBaseObjectMapping. That same map is where they
 * find the positions, diluents, samples, wells and transport sources they point to, so those
 * objects must be registered before the method that references them runs. Changes to the standard
 * and mix areas are made between BeginUpdateArea and EndUpdateArea.
 */
using System;
using System.Linq;
using System.Xml;
using System.ComponentModel.Composition;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.AppController.Interfaces;
namespace Draviza.Piro.AppController.Services.ProjectService
{
    public partial class XMLProjectService : IXMLProjectService
    {
        /// <summary>
        /// Standard contents are not created here. Each StandardContents entry names, through
        /// refPosition, a position that is already registered. The StandardContent that already
        /// sits in that position's well is then given the name, GUID, dilution ratio and
        /// concentration from the XML.
        /// </summary>
        void ImportStandardsFromXml(XmlNode projectNode, Project project)
        {
            /* check if standards exist */
            XmlNode standardAreaNode = projectNode.SelectSingleNode("Functions/StandardArea");

            // Returning here also skips StandardDefinitions, so definitions are read only when a
            // StandardArea element is present.
            if (standardAreaNode == null)
            {
                return;
            }

            // An existing area is reused, so importing into a project that already has one adds
            // positions to it instead of making a second area.
            StandardArea standardArea = project.FindFunctionalArea<StandardArea>();
            if(standardArea == null)
            {
                standardArea = project.CreateFunctionalArea<StandardArea>();
            }

            // These defaults are what EndUpdateArea receives if parsing stops before the attribute
            // values replace them.
            AreaOrientation areaOrientation = AreaOrientation.Horizontal;
            HorizontalOrientation horizontalOrientationValue = HorizontalOrientation.Left;
            VerticalOrientation verticalOrientationValue = VerticalOrientation.Bottom;
            // The finally block always closes the update, even after a failed parse. Example:
            // areaOrientation parses, but horizontalDirection holds an unknown name. EndUpdateArea
            // then gets the parsed area orientation together with the default Left and Bottom.
            try
            {
                standardArea.BeginUpdateArea();
                /* create Standard Area and set properties */
                areaOrientation = (AreaOrientation)Enum.Parse((typeof(AreaOrientation)), standardAreaNode.Attributes["areaOrientation"].Value);
                // Enum.Parse matches names case-sensitively and throws on a name the enum does not
                // define. All three orientation attributes are required.
                horizontalOrientationValue = (HorizontalOrientation)Enum.Parse((typeof(HorizontalOrientation)), standardAreaNode.Attributes["horizontalDirection"].Value);
                verticalOrientationValue = (VerticalOrientation)Enum.Parse((typeof(VerticalOrientation)), standardAreaNode.Attributes["verticalDirection"].Value);

                // Iterating the node walks its child nodes, and each child describes one standard
                // content.
                foreach (XmlNode node in projectNode.SelectSingleNode("Functions/StandardArea/StandardContents"))
                {
                    /* extract relevant information*/
                    String name = node.Attributes["name"].Value;
                    // guid, refPosition, dilutionRatio and concentration are required here, while
                    // name is read from the same node.
                    Guid objectId = new Guid(node.Attributes["guid"].Value);
                    Guid refPositionId = new Guid(node.Attributes["refPosition"].Value);
                    // Decimal values are parsed with _enCulture, so the text is read the same way
                    // whatever culture the machine runs under.
                    Double dilutionRatio = Double.Parse(node.Attributes["dilutionRatio"].Value, _enCulture);
                    Double concentration = Double.Parse(node.Attributes["concentration"].Value, _enCulture);

                    // The position must already be in the map. It is put into the area before its
                    // well's content is filled in.
                    Position position = _guidToModelBaseObjectMapping[refPositionId] as Position;
                    standardArea.AddPosition(position);

                    (position.Allocation as Well).MinimumFluidLevel = 500;

                    // The well's existing content is treated as a StandardContent. This method
                    // only sets its properties and does not replace it.
                    StandardContent content = ((Well)position.Allocation).Content as StandardContent;
                    content.DisplayName = name;
                    content.ObjectId = objectId;
                    content.DilutionRatio = dilutionRatio;
                    content.Concentration = concentration;

                    // Registering the content under its own GUID lets later imports in the
                    // document resolve references to it.
                    _guidToModelBaseObjectMapping.Add(objectId, content);
                }
            }
            finally
            {
                // The parsed orientations are applied here, after every position has been added.
                standardArea.EndUpdateArea(areaOrientation, verticalOrientationValue, horizontalOrientationValue);
            }

            /* check if StandardDefinitions exist */
            if (projectNode.SelectSingleNode("Functions/StandardDefinitions") == null)
            {
                return;
            }
            // Children are dispatched by element name: StandardDefinition and StandardGroups are
            // handled, and any other name is skipped.
            foreach (XmlNode node in projectNode.SelectSingleNode("Functions/StandardDefinitions"))
            {
                /* standard definitions */
                if (node.Name.Equals("StandardDefinition"))
                {

                    String name = node.Attributes["name"].Value;
                    Guid objectId = new Guid(node.Attributes["guid"].Value);
                    Diluent diluent = null;
                    // diluentGuid must be present but may be empty. Empty leaves Diluent null; any
                    // other value must name a Diluent that is already registered.
                    if (node.Attributes["diluentGuid"].Value != String.Empty)
                    {
                        Guid diluentId = new Guid(node.Attributes["diluentGuid"].Value);
                        diluent = _guidToModelBaseObjectMapping[diluentId] as Diluent;
                    }
                    // Boolean.Parse accepts True or False in any letter case. Any other text
                    // throws.
                    bool isPreMade = Boolean.Parse(node.Attributes["isPreMade"].Value);
                    int countMixing = Int32.Parse(node.Attributes["countMixing"].Value);
                    bool doChangeTips = Boolean.Parse(node.Attributes["doChangeTips"].Value);
                    int minimumAmountToCreate = Int32.Parse(node.Attributes["minimumAmountToCreate"].Value);

                    /* look for concentrationUnits, if not found, set empty value*/
                    String concentrationUnits = "";
                    // concentrationUnits and standardId are optional, and either one defaults to
                    // an empty string when missing.
                    if (node.Attributes["concentrationUnits"] != null)
                    {
                        concentrationUnits = node.Attributes["concentrationUnits"].Value;
                    }

                    /* look for Id, if not found, set empty value */
                    String id = string.Empty;
                    if (node.Attributes["standardId"] != null)
                    {
                        id = node.Attributes["standardId"].Value;
                    }

                    

                    // Every property is set before the definition joins the area.
                    StandardDefinition definition = new StandardDefinition();
                    definition.ObjectId = objectId;
                    definition.DisplayName = name;
                    definition.IsPremade = isPreMade;
                    definition.CountMixing = countMixing;
                    definition.DoChangeTips = doChangeTips;
                    definition.Diluent = diluent;
                    definition.MinimumAmountToCreate = minimumAmountToCreate;
                    definition.ConcentrationUnits = concentrationUnits;
                    definition.Id = id;
                   
                    /* add definition to StandardArea */
                    standardArea.AddPositionGroup(definition);

                    // The definition is registered right after it is added to the area. Its
                    // positions are attached afterwards.
                    _guidToModelBaseObjectMapping.Add(objectId, definition);

                    /* add positions to definition */
                    if (node.SelectSingleNode("Positions") != null)
                        {
                            // A position listed here joins the standard area too if
                            // StandardContents did not already add it. The Contains checks make
                            // repeats harmless: a refPosition listed twice is added to the area
                            // and the definition only once.
                            foreach (XmlNode positionNode in node.SelectSingleNode("Positions"))
                            {
                                Guid refPositionId = new Guid(positionNode.Attributes["refPosition"].Value);
                                Position position = _guidToModelBaseObjectMapping[refPositionId] as Position;

                                if (!standardArea.Positions.Contains(position))
                                {
                                    standardArea.AddPosition(position);
                                }

                                if (!definition.Positions.Contains(position))
                                {
                                    // The -1 is handed to AddPosition unchanged, just as for
                                    // standard groups and sample groups.
                                    definition.AddPosition(position, -1);
                                }

                            }
                        }
                }
                /* StandardGroups */
                else if (node.Name.Equals("StandardGroups"))
                {
                    // Each child is one StandardGroup, and only its name and guid attributes are
                    // read.
                    foreach (XmlNode subNode in node.ChildNodes)
                    {
                        String subName = subNode.Attributes["name"].Value;
                        Guid subObjectId = new Guid(subNode.Attributes["guid"].Value);

                        /* no import of shouldShowAlsoNotExecutedRelatives!!! */
                        StandardGroup group = new StandardGroup();
                        group.ObjectId = subObjectId;
                        group.DisplayName = subName;

                        /* add StandardGroup to StandardArea */

                        standardArea.AddPositionGroup(group);

                        _guidToModelBaseObjectMapping.Add(subObjectId, group);

                        /* add positions to StandardGroup */
                        if (subNode.SelectSingleNode("Positions") != null)
                        {
                            foreach (XmlNode positionNode in subNode.SelectSingleNode("Positions"))
                            {
                                Guid refPositionId = new Guid(positionNode.Attributes["refPosition"].Value);
                                Position position = _guidToModelBaseObjectMapping[refPositionId] as Position;
                                // Unlike definitions, a group adds its positions only to itself,
                                // not to the standard area.
                                if (!group.Positions.Contains(position))
                                {
                                    group.AddPosition(position, -1);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one SampleGroup per child of Functions/SampleGroups, adds it to the project's
        /// existing SampleArea and registers it. It links each referenced Sample's well position,
        /// then imports that group's normalization definitions.
        /// </summary>
        void ImportSampleGroupsFromXml(XmlNode projectNode, Project project)
        {
            /* check if sampleGroups exist */
            XmlNode sampleGroupsAreaNode = projectNode.SelectSingleNode("Functions/SampleGroups");
            if (sampleGroupsAreaNode == null)
            {
                return;
            }

            SampleArea sampleArea = project.FindFunctionalArea<SampleArea>();
            // The SampleArea is never created here. A missing area is an error only when there is
            // at least one group to add: an empty SampleGroups element with no area just loops
            // zero times.
            if (sampleArea == null && sampleGroupsAreaNode.ChildNodes.Count != 0)
            {
                throw new FunctionalAreaNotFoundException("SampleArea not found.");
            }
            foreach (XmlNode sampleGroupNode in sampleGroupsAreaNode)
            {
                // This optional attribute is read first and applied once the group exists. When it
                // is absent the SampleGroup keeps its own default.
                XmlAttribute attributeShouldReturnRemainingSampleQuantity = sampleGroupNode.Attributes["shouldReturnRemainingSampleQuantity"];

                /* extract relevant information*/
                String name = sampleGroupNode.Attributes["name"].Value;
                Guid objectId = new Guid(sampleGroupNode.Attributes["guid"].Value);
                Viscosity viscosity = Viscosity.Normal;
                // A "viscosity" attribute takes priority over the boolean "isViscous".
                if (sampleGroupNode.Attributes["viscosity"] != null)
                {
                    if (sampleGroupNode.Attributes["viscosity"].Value == "Viscous")
                    {
                        viscosity = Viscosity.Viscous;
                    }
                    else
                    {
                        // Trace: viscosity="Viscous" gives Viscous. Another valid Viscosity name
                        // is parsed. With no viscosity attribute, isViscous="true" gives Viscous.
                        // isViscous="false", or neither attribute, leaves Normal.
                        viscosity = (Viscosity)Enum.Parse(typeof(Viscosity), sampleGroupNode.Attributes["viscosity"].Value);
                    }
                }
                else if (sampleGroupNode.Attributes["isViscous"] == null)
                {
                    viscosity = Viscosity.Normal;
                }
                else if (Boolean.Parse(sampleGroupNode.Attributes["isViscous"].Value))
                {
                    viscosity = Viscosity.Viscous;
                }

                // A missing doChangeTipsOnDilutions means tips are changed on dilutions.
                bool doChangeTipsOnDilutions = true;

                if (sampleGroupNode.Attributes["doChangeTipsOnDilutions"] != null)
                {
                    doChangeTipsOnDilutions = Boolean.Parse(sampleGroupNode.Attributes["doChangeTipsOnDilutions"].Value);
                }

               
                


                SampleGroup sampleGroup = new SampleGroup();
                sampleGroup.DisplayName = name;
                sampleGroup.ObjectId = objectId;
                sampleGroup.Viscosity = viscosity;
                sampleGroup.DoChangeTipsOnDilutions = doChangeTipsOnDilutions;

                if (attributeShouldReturnRemainingSampleQuantity != null)
                {
                    sampleGroup.ShouldReturnRemainingSampleQuantity = Boolean.Parse(attributeShouldReturnRemainingSampleQuantity.Value);
                }

                // The group is added to the area and registered before any positions are attached
                // to it.
                sampleArea.AddPositionGroup(sampleGroup);

                _guidToModelBaseObjectMapping.Add(objectId, sampleGroup);

                /* add child elements at end, import attributes first ! */
                if (sampleGroupNode.ChildNodes == null)
                {
                    return;
                }
                foreach (XmlNode subElementNode in sampleGroupNode.ChildNodes)
                {
                    // Only Sample children add positions. refGuid must name a Sample that is
                    // already registered, and the group receives that sample's well position, not
                    // the sample itself.
                    if (subElementNode.Name.Equals("Sample"))
                    {
                        Guid refGuid = new Guid(subElementNode.Attributes["refGuid"].Value);
                        Sample sample = _guidToModelBaseObjectMapping[refGuid] as Sample;

                        sampleGroup.AddPosition(sample.Well.Position, -1);
                    }
                }

                bool shouldShowAlsoNotExecutedRelatives = false;
                // Normalization definitions are read from the same group node once the group and
                // its positions are complete.
                ImportNormalizationDefinitionsFromXml(sampleGroupNode, project, ref shouldShowAlsoNotExecutedRelatives);
            }
        }

        /// <summary>
        /// Imports mixes in two passes over Functions/MixArea/Mixes. The first pass adds each mix
        /// position to the MixArea, fills the Mix already in that position's well with basic
        /// settings and registers it. The second pass sets volumes, detection modes and components,
        /// then alternative wells, and validates each mix. A component that refers to another mix
        /// therefore resolves whatever its place in the list.
        /// </summary>
        void ImportMixesFromXml(XmlNode projectNode, Project project)
        {
            /* check if mix area exists */
            XmlNode mixAreaNode = projectNode.SelectSingleNode("Functions/MixArea");
            if (mixAreaNode == null)
            {
                return;
            }

			// An existing MixArea is reused, and one is created only when the project has none.
			MixArea mixArea = project.FindFunctionalArea<MixArea>();
			if(mixArea == null)
			{
				mixArea = project.CreateFunctionalArea<MixArea>();
			}

            // These defaults reach EndUpdateArea if parsing stops before they are replaced, in the
            // same way as for the standard area.
            AreaOrientation areaOrientation = AreaOrientation.Horizontal;
            HorizontalOrientation horizontalOrientationValue = HorizontalOrientation.Left;
            VerticalOrientation verticalOrientationValue = VerticalOrientation.Bottom;
            try
            {
                mixArea.BeginUpdateArea();
                /* create mix area and set properties */
                areaOrientation = (AreaOrientation)Enum.Parse((typeof(AreaOrientation)), mixAreaNode.Attributes["areaOrientation"].Value);
                horizontalOrientationValue = (HorizontalOrientation)Enum.Parse((typeof(HorizontalOrientation)), mixAreaNode.Attributes["horizontalDirection"].Value);
                verticalOrientationValue = (VerticalOrientation)Enum.Parse((typeof(VerticalOrientation)), mixAreaNode.Attributes["verticalDirection"].Value);

                // First pass: each child of Mixes is one mix.
                foreach (XmlNode node in projectNode.SelectSingleNode("Functions/MixArea/Mixes"))
                {
                    /* extract relevant information*/
                    String id = string.Empty;
                    String name = node.Attributes["name"].Value;
                    Boolean shouldCarryOverFluidIntoAlternativeWells = false;
                    // Defaults used when the optional attributes are missing: no carry-over,
                    // takeover 100, aberration margin 0, do not continue, empty id.
                    int takeoverFluidVolumePercentage = 100;
                    //note 0 instead of 100!!!
                    int aberrationMarginPercentage = 0;

                    bool shouldContinueProjectIfNotEnoughFluid = false;
                    Viscosity viscosity = Viscosity.Normal;
                    // Any value other than "Viscous" must be a Viscosity name, or Enum.Parse
                    // throws. With no attribute the mix stays Normal.
                    if (node.Attributes["viscosity"] != null)
                    {
                        if (node.Attributes["viscosity"].Value == "Viscous")
                        {
                            viscosity = Viscosity.Viscous;
                        }
                        else
                        {
                            viscosity = (Viscosity)Enum.Parse(typeof(Viscosity), node.Attributes["viscosity"].Value);
                        }
                    }
                    if (node.Attributes["id"] != null)
                    {
                        id = node.Attributes["id"].Value;
                    }
                    // refPosition and guid are required. Every other first-pass attribute except
                    // name is optional.
                    Guid refPositionId = new Guid(node.Attributes["refPosition"].Value);
                    Guid objectId = new Guid(node.Attributes["guid"].Value);
                    if (node.Attributes["shouldCarryOverFluidIntoAlternativeWells"] != null)
                    {
                        shouldCarryOverFluidIntoAlternativeWells = Boolean.Parse(node.Attributes["shouldCarryOverFluidIntoAlternativeWells"].Value);
                    }
                    if (node.Attributes["takeoverFluidVolumePercentage"] != null)
                    {
                        takeoverFluidVolumePercentage = Int32.Parse(node.Attributes["takeoverFluidVolumePercentage"].Value);
                    }
                    if (node.Attributes["aberrationMarginPercentage"] != null)
                    {
                        aberrationMarginPercentage = Int32.Parse(node.Attributes["aberrationMarginPercentage"].Value);
                    }
                    if (node.Attributes["shouldContinueProjectIfNotEnoughFluid"] != null)
                    {
                        shouldContinueProjectIfNotEnoughFluid = Boolean.Parse(node.Attributes["shouldContinueProjectIfNotEnoughFluid"].Value);
                    }

                    // The referenced position must already be registered, and its well must
                    // already hold a Mix. That Mix is updated here rather than created.
                    Position position = _guidToModelBaseObjectMapping[refPositionId] as Position;
                    mixArea.AddPosition(position);

                    Mix mix = ((Well)position.Allocation).Content as Mix;

                    mix.DisplayName = name;
                    mix.ObjectId = objectId;
                    mix.Viscosity = viscosity;
                    mix.Id = id;
                    mix.ShouldCarryOverFluidToAlternativeWells = shouldCarryOverFluidIntoAlternativeWells;
                    mix.TakeoverFluidVolumePercentage = takeoverFluidVolumePercentage;
                    mix.AberrationMarginPercentage = aberrationMarginPercentage;
                    mix.ShouldContinueProjectIfEmpty = shouldContinueProjectIfNotEnoughFluid;


                    // Registering each mix in this first pass is what lets second-pass components
                    // name any mix as their source.
                    _guidToModelBaseObjectMapping.Add(objectId, mix);
                }
            }
            finally
            {
                mixArea.EndUpdateArea(areaOrientation, verticalOrientationValue, horizontalOrientationValue);
            }

            /* set mixes related informations at end, because of SourceId */
            foreach (XmlNode node in projectNode.SelectSingleNode("Functions/MixArea/Mixes"))
            {
                /* extract relevant information*/
                String name = node.Attributes["name"].Value;

                // Second pass: these counts, volumes and both detection attributes are required on
                // every mix.
                int volumePerReaction = Int32.Parse(node.Attributes["mixPerReaction"].Value);
                int countMixingAtEnd = Int32.Parse(node.Attributes["mixingAtEnd"].Value);
                int totalVolume = Int32.Parse(node.Attributes["volumeTotal"].Value);

                // Enum.Parse is case-sensitive and throws for names these enums do not define.
                MixVolumeDetection mixVolumeDetection = (MixVolumeDetection)Enum.Parse((typeof(MixVolumeDetection)), node.Attributes["volumeDetection"].Value);
                MixReactionCountDetection mixReactionCountDetection = (MixReactionCountDetection)Enum.Parse((typeof(MixReactionCountDetection)), node.Attributes["reactionCountDetection"].Value);
                int reactionCount = Int32.Parse(node.Attributes["reactionCount"].Value);
                if (reactionCount == 0)
                {
                    //old xml-Files contain "0" for Reactioncount,
                    //do not allow reac count = 0, needs to be changed to reac count = 1 (always > 0)
                    reactionCount = 1;
                }

                // A mix without transportLossCompensation gets 0.
                int transportLossCompensation = 0;
                XmlAttribute attributeTransportLossCompensation = node.Attributes["transportLossCompensation"];
                if (attributeTransportLossCompensation != null)
                {
                    transportLossCompensation = Int32.Parse(node.Attributes["transportLossCompensation"].Value);
                }

                // A mix without isReturnRemainingQuantityEnabled gets true.
                bool isReturnRemainingQuantityEnabled = true;
                if (node.Attributes["isReturnRemainingQuantityEnabled"] != null)
                {
                    isReturnRemainingQuantityEnabled = Boolean.Parse(node.Attributes["isReturnRemainingQuantityEnabled"].Value);
                }

                Guid refPositionId = new Guid(node.Attributes["refPosition"].Value);
                Guid objectId = new Guid(node.Attributes["guid"].Value);

                // The same position lookup reaches the same Mix that the first pass filled.
                Position position = _guidToModelBaseObjectMapping[refPositionId] as Position;
                Mix mix = ((Well)position.Allocation).Content as Mix;

                // These values are the same ones the first pass set from the same attributes.
                mix.DisplayName = name;
                mix.ObjectId = objectId;
                mix.IsReturnRemainingQuantityEnabled = isReturnRemainingQuantityEnabled;
                mix.VolumeDetection = mixVolumeDetection;
                // Each dispensation delta is set only when its attribute is present. Otherwise the
                // mix keeps its current value.
                if (node.Attributes["xDispensationDelta"] != null)
                {
                    mix.XDispensationDelta = Int32.Parse(node.Attributes["xDispensationDelta"].Value);   
                }
                if (node.Attributes["yDispensationDelta"] != null)
                {
                    mix.YDispensationDelta = Int32.Parse(node.Attributes["yDispensationDelta"].Value);
                }
                if (node.Attributes["zDispensationDelta"] != null)
                {
                    mix.ZDispensationDelta = Int32.Parse(node.Attributes["zDispensationDelta"].Value);
                }

                /* add child elements at end, after import attributes !*/
                XmlNode componentsNode = node.SelectSingleNode("MixComponents");
                // A mix without a MixComponents element is skipped here and gets none of its
                // remaining settings, alternative wells or validation. Mixes after it in the list
                // are still imported.
                if (componentsNode == null || componentsNode.ChildNodes == null)
                {
                    continue;
                }
                //has to be set here, otherwise -> exception at "IsMultiDispensationEnabled = all"
                mix.CountMixingAtEnd = countMixingAtEnd;
                // One component is created on the mix for each child of MixComponents.
                // refSourceId, vol, mixingAtAspiration and mixingAtDispension are required.
                foreach (XmlNode subNode in componentsNode.ChildNodes)
                {
                    Guid refSourceId = new Guid(subNode.Attributes["refSourceId"].Value);
                    int volume = Int32.Parse(subNode.Attributes["vol"].Value);
                    int mixCountAtAspiration = Int32.Parse(subNode.Attributes["mixingAtAspiration"].Value);
                    int mixCountAtDispension = Int32.Parse(subNode.Attributes["mixingAtDispension"].Value);

                    // The source may be any registered object, such as a standard content or
                    // another mix, and it is stored as an ITransportSource.
                    ModelBase modelBase = _guidToModelBaseObjectMapping[refSourceId];
                    MixComponent comp = mix.CreateComponent();

                    comp.Source = modelBase as ITransportSource;

                    comp.Volume = volume;
                    comp.CountMixingAtAspiration = mixCountAtAspiration;
                    comp.CountMixingAtDispension = mixCountAtDispension;

                    // When isMultidispensingEnabled is missing, the component keeps the value
                    // CreateComponent gave it.
                    if (subNode.Attributes["isMultidispensingEnabled"] != null)
                    {
                        comp.IsMultidispensingEnabled = Boolean.Parse(subNode.Attributes["isMultidispensingEnabled"].Value);
                    }
                }

                // These totals and counts are set only after every component exists.
                mix.VolumePerReaction = volumePerReaction;
                mix.VolumeTotal = totalVolume;
                mix.ReactionCountDetection = mixReactionCountDetection;
                mix.ReactionCount = reactionCount;
                mix.TransportLossCompensation = transportLossCompensation;

                XmlNode alternativeWellsNode = node.SelectSingleNode("AlternativeWells");
                if (alternativeWellsNode != null)
                {
                    foreach (XmlNode alternativeWellNode in alternativeWellsNode.ChildNodes)
                    {
                        // Only Well children are read. objId must name a Well that is already
                        // registered.
                        if (alternativeWellNode.Name == "Well")
                        {
                            Guid wellId = new Guid(alternativeWellNode.Attributes["objId"].Value);
                            Well well = _guidToModelBaseObjectMapping[wellId] as Well;

                            mix.AddAlternativeWell(well, true);
                        }
                    }
                }

                /* call validator for validation */
                try 
                {
                    // A failure while getting or running the Mix validator is shown in an error
                    // dialog. The loop then goes on with the next mix instead of aborting the
                    // import.
                    IValidator validator = project.GetValidationEngine().GetValidator<Mix>();
                    validator.Validate(mix);
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
            }
        }

    }

}
