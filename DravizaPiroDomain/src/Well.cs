using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Draviza.Common.Utils.Characteristics;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Draviza.Common;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.Exceptions;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.RobotControlCommands;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A vessel allocation that tracks capacity, remaining volume, fluid levels and the
    /// characteristic curve linking fluid level to volume. Volumes are in μl.
    /// </summary>
    [Serializable]
    public class Well : Allocation
    {
        #region constants

        /// <summary>
        /// Minimum fluid level used by RobotDeadVolume. Its unit is that of the characteristic's
        /// fluid-level axis.
        /// </summary>
        public const Int32 DefaultMinimumFluidLevel = 500;

        #endregion

        #region private fields

        /// <summary>
        /// The total capacity of the well in μl.
        /// </summary>
        private Int32 _totalCapacity;

        /// <summary>
        /// The remaining volume in μl.
        /// </summary>
        private Int32 _remainingVolume = -1;

        /// <summary>
        /// The fluid level as set in the runstep fluid level.
        /// </summary>
        private Int32 _fluidLevelFromBasePlateRepresentingRealLevel = -1;

        /// <summary>
        /// The levelsensing level regarding the base plate.
        /// </summary>
        private Int32 _levelsensingLevelFromBasePlateForInternalCalculations;
        /// <summary>
        /// The measured fluid level in well from bottom in 1/10 mm.
        /// </summary>
        private Int32 _fluidLevelInWell;

        /// <summary>
        /// The volume that can't be aspirated by the robot or pipette.
        /// </summary>
        private Int32 _deadVolume = 20000;

        /// <summary>
        /// The rule to perform levelsensing for this well.
        /// </summary>
        private Boolean _shouldDoLevelsensing = true;

        /// <summary>
        /// The rule to perform multidispensing for this well.
        /// </summary>
        private Boolean _shouldDoMultidispensing = true;

        /// <summary>
        /// The characteristic of the well.
        /// </summary>
        private Characteristic _characteristic = new Characteristic();

        /// <summary>
        /// The content that is contained in the well.
        /// </summary>
        private Content _content;

        private Int32 _minimumFluidLevel = DefaultMinimumFluidLevel;

        private Boolean _isAlternativeWell;

        private Content _alternativeWellParentContent;

        private Boolean _isLevelDirty = true;

        #endregion

        #region constructors

        /// <summary>
        /// Must be internal since an instance should always be created with a specific diameter.
        /// </summary>
        internal Well()
        {
            // Used only by the parameterless constructor; other callers pass a diameter in μm.
            Diameter = 5000; // Initial value
            ObjectId = Guid.NewGuid();
            IsTriggerLevelReached = false;
        }

        /// <summary>
        /// Creates a new instance of the well with the given diameter.
        /// </summary>
        /// <param name="diameter">The diameter of the well in μm.</param>
        internal Well(Int32 diameter)
        {
            Diameter = diameter;
            ObjectId = Guid.NewGuid();
            IsTriggerLevelReached = false;
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets whether the fluid level of the well is dirty.
        /// </summary>
        public bool IsLevelDirty
        {
            get { return _isLevelDirty; }
            set{
                _isLevelDirty = value;
            }
        }

        /// <summary>
        /// Gets or sets whether triggered levelsensing has reached the trigger volume.
        /// </summary>
        public bool IsTriggerLevelReached
        {
            set;
            get;
        }

        /// <summary>
        /// Gets or sets the total capacity of the well in μl.
        /// The volume must be larger than zero.
        /// </summary>
        public Int32 TotalCapacity
        {
            get
            {
                return _totalCapacity;
            }
            set
            {
                _totalCapacity = value;
            }
        }

        /// <summary>
        /// Gets or sets the content that is contained in the well.
        /// </summary>
        public Content Content
        {
            get { return _content; }
            set
            {
                _content = value;
            }
        }

        /// <summary>
        /// Gets or sets the remaining volume in μl.
        /// </summary>
        public Int32 RemainingVolume
        {
            get
            {
                return _remainingVolume;
            }
            set
            {
                _remainingVolume = value;
                // Negative values are clamped to 0, so ResetFluidLevels stores 0 here, not -1.
                if (_remainingVolume < 0) _remainingVolume = 0;
            }
        }

        /// <summary>
        /// Gets or sets the fluid level regarding the seraing labware base plate as set in the runstep.
        /// </summary>
        public Int32 FluidLevelFromBasePlateRepresentingRealLevel
        {
            get { return _fluidLevelFromBasePlateRepresentingRealLevel; }
            set
            {
                _fluidLevelFromBasePlateRepresentingRealLevel = value;
            }
        }

        /// <summary>
        /// Gets or sets the measured fluid level from the the bottom of the well in 1/10 mm.
        /// </summary>
        public Int32 FluidLevelInWell
        {
            get { return _fluidLevelInWell; }
            set
            {
                _fluidLevelInWell = value;
            }
        }

        /// <summary>
        /// Gets the robot's actual or expected fluid level regarding the loaded basePlate.
        /// </summary>
        public Int32 RobotFluidLevelFromBaseplate
        {
            get
            {
                // Converts the level measured from the well bottom to a height above the base
                // plate: top edge minus well length gives the bottom, then the plate's Z offset is
                // added.
                return HeightTopEdge - Length + FluidLevelInWell + Position.Plate.PositionOffset.Z;
            }
        }

        /// <summary>
        /// Gets or sets the volume that can't be aspirated by the system's syringe.
        /// </summary>
        public Int32 DeadVolume
        {
            get
            {
                return _deadVolume;
            }
            set
            {
                _deadVolume = value;
            }
        }
        /// <summary>
        /// Gets the robot's minimal  volume that can't be aspirated
        /// </summary>
        public Int32 RobotDeadVolume
        {
            get
            {
                // With a characteristic, the dead volume is derived from the default minimum fluid
                // level. Without one, the fixed DeadVolume (20000 by default) is used.
                if (HasCharacteristic)
                    return Characteristic.GetVolumeForFluidLevel(DefaultMinimumFluidLevel);
                return DeadVolume;
            }
        }


        /// <summary>
        /// Gets or sets the name of the well. 
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (base.DisplayName == "") 
                {
                    // Builds a default name from the capacity divided by 1000, e.g. 200000 gives
                    // "Well 200μl". Once generated, the name is stored and kept.
                    base.DisplayName = "Well " + (_totalCapacity / 1000.0) + "μl";             
                }
                return base.DisplayName;
            }
            set
            {
                base.DisplayName = value;
            }
        }

        /// <summary>
        /// Gets or sets whether this well is going to be measured or not.
        /// </summary>
        public Boolean ShouldDoLevelsensing
        {
            get
            {
                return _shouldDoLevelsensing;
            }
            set
            {
                _shouldDoLevelsensing = value;
            }
        }

        /// <summary>
        /// Gets or sets whether multiinjection is used for this well.
        /// </summary>
        public Boolean ShouldDoMultidispensing
        {
            get { return _shouldDoMultidispensing; }
            set
            {
                _shouldDoMultidispensing = value;
            }
        }


        /// <summary>
        /// The well's characteristic regarding the fluid level.
        /// </summary>
        public Characteristic Characteristic
        {
            get
            {
                return _characteristic;
            }
        }

        /// <summary>
        /// Gets whether the well has a characteristic.
        /// </summary>
        public Boolean HasCharacteristic
        {
            get
            {
                if (Characteristic.CharacteristicPoints.Count < 1) return false;
                return true;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Exchanges the well's content with another one. 
        /// The old content is the AllocationArea of the well.
        /// </summary>
        /// <param name="newContent">The reaction content that will replace the old one.</param>
        public void ReplaceContent(Content newContent)
        {
            // The old content must have a ContentArea as its functional area; the new content is
            // added to that same area. Alternative wells are then re-pointed at the new content.
            Content oldContent = Content;

            ContentArea allocationArea = oldContent.FunctionalArea as ContentArea;
            allocationArea.RemoveContent(oldContent);
            oldContent.Well = null;

            Content = newContent;
            newContent.Well = this;
            allocationArea.AddContent(newContent);

            foreach (Well alternativeWell in newContent.AlternativeWells)
            {
                alternativeWell.AlternativeWellParentContent = newContent;
            }
        }


        /// <summary>
        /// Gets or sets the levelsensing level regarding the base plate.
        /// Use the RunStep method GetLevelsensingLevelFromBasePlateForInternalCalculations() to apply multidispensing and multiinjection.
        /// </summary>
        public int LevelsensingLevelFromBasePlateForInternalCalculations
        {
            get
            {
                return _levelsensingLevelFromBasePlateForInternalCalculations;
            }
            set
            {
                _levelsensingLevelFromBasePlateForInternalCalculations = value;
            }
        }

        public Boolean IsAlternativeWell
        {
            get { return _isAlternativeWell; }
            set
            {
                _isAlternativeWell = value;
            }
        }

        public Boolean HasAlternativeWells
        {
            get
            {
                // True both for an alternative well itself and for a well whose content owns
                // alternative wells.
                if (IsAlternativeWell) return true;
                if (Content != null && Content.HasAlternativeWells) return true;

                return false;
            }
        }

        public Content AlternativeWellParentContent
        {
            get { return _alternativeWellParentContent; }
            set
            {
                _alternativeWellParentContent = value;
            }
        }

        public Int32 MinimumFluidLevel
        {
            get { return _minimumFluidLevel; }
            set
            {
                _minimumFluidLevel = value;
            }
        }

        /// <summary>
        /// True when the volume plus any extra aspiration still leaves the dead volume in the well.
        /// </summary>
        public Boolean RobotCanAspirate(Int32 volume, Int32 additionalAspirationVolume, AspirationType aspirationType)
        {
            if (aspirationType == AspirationType.LLS)
            {
                // 4. Normale Wells: sie können herausgesaugt werden bis zur minimalen Fluidlevel (minus dem zu saugen volume) (bis zum deadvolume soll man einfach saugen können ohne LLS, also LLS soll dabei deaktiviert sein)
                int minFluidLevel = 0;
                // An alternative well uses its parent well's minimum fluid level, so
                // AlternativeWellParentContent must be set with a Well. The LLS branch also relies
                // on the characteristic for its dead volume.
                if (IsAlternativeWell)
                    minFluidLevel = AlternativeWellParentContent.Well.MinimumFluidLevel;
                else
                    minFluidLevel = MinimumFluidLevel;

                int deadVolume = Characteristic.GetVolumeForFluidLevel(minFluidLevel);
                // Example: 100000 remaining, 20000 dead and 5000 additional allow a volume of up
                // to 75000.
                if (volume <= (RemainingVolume - deadVolume - additionalAspirationVolume))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Without LLS the check uses RobotDeadVolume, which is based on the default minimum
            // level rather than this well's MinimumFluidLevel.
            if (volume <= (RemainingVolume - RobotDeadVolume - additionalAspirationVolume))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Allocation Members

        /// <summary>
        /// Copies well specific values to the handed over allocation instance.
        /// </summary>
        /// <param name="allocation"></param>
        public override void CopyTo(Allocation allocation)
        {
            base.CopyTo(allocation);

            Well well = allocation as Well;

            well.TotalCapacity = TotalCapacity;
            well.RemainingVolume = RemainingVolume;
            well.FluidLevelFromBasePlateRepresentingRealLevel = FluidLevelFromBasePlateRepresentingRealLevel;
            well.LevelsensingLevelFromBasePlateForInternalCalculations = LevelsensingLevelFromBasePlateForInternalCalculations;
            // Content is shared by reference, not cloned, so the copy and the source point to the
            // same content.
            well.Content = Content;
            well.DeadVolume = DeadVolume;
            well.ShouldDoLevelsensing = ShouldDoLevelsensing;
            well.ShouldDoMultidispensing = ShouldDoMultidispensing;

            // don't copy the characteristic if there are no characteristic points
            if (HasCharacteristic)
            {
                // Points are added to the target's existing characteristic. A target that already
                // has points keeps them as well.
                foreach (CharacteristicPoint clbPoint in Characteristic.CharacteristicPoints)
                {
                    well.Characteristic.AddCharacteristicPoint(clbPoint);
                }
            }

            well.IsAlternativeWell = IsAlternativeWell;
            well.AlternativeWellParentContent = AlternativeWellParentContent;
            well.MinimumFluidLevel = MinimumFluidLevel;
        }

        /// <summary>
        /// Clones a well.
        /// </summary>
        /// <returns>the cloned well</returns>
        public override object Clone()
        {
            Well well = new Well(Diameter);
            well.IsClone = true;
            CopyTo(well);

            return well;
        }

        /// <summary>
        /// Resets all fluid levels of the well to -1.
        /// </summary>
        public void ResetFluidLevels()
        {
            // Because RemainingVolume clamps negatives, only FluidLevelInWell really ends at -1.
            IsTriggerLevelReached = false;
            FluidLevelInWell = -1;
            RemainingVolume = -1;
        }

        /// <summary>
        /// Gets the contents which contribute to this well's content. 
        /// </summary>
        public ReadOnlyCollection<Content> Composition
        {
            get
            {
                // Get dependent transports
                List<Content> results = new List<Content>();
                // Returns an empty list when the well isn't fully attached to a plate, robot and
                // project.
                if (Position == null ||
                    Position.Plate == null ||
                    Position.Plate.BasePlate == null ||
                    Position.Plate.BasePlate.Robot == null ||
                    Position.Plate.BasePlate.Robot.Project == null)
                    return results.AsReadOnly();

                ReadOnlyCollection<FluidTransport> incomingTransports = 
                    Position.Plate.BasePlate.Robot.Project.FindFluidTransportsForPosition(Position, FluidTransportDirection.Incoming);
                // Collects the source content of every incoming transport element whose target is
                // this well's content. A source appears once per matching element.
                results.AddRange(from incomingTransport in incomingTransports
                                 from transportElement in incomingTransport.GetTransportElements()
                                 select new { incomingTransport, transportElement }
                                     into c
                                     where c.transportElement.TargetContent == Content
                                     select c.transportElement.SourceContent);

                return results.AsReadOnly();
            }
        }
        #endregion
    }
}
