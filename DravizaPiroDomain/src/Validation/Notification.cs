/*
 * Names the tokens that validators put into a ValidationMessage together with a severity, the
 * model and a property name. Comments group them into general, sample, standard, mix, mix
 * component, reaction component, dilution and normalization, and robot start checks. Members take
 * implicit values counting up from 0, so inserting one shifts the numbers of every member after
 * it.
 */
namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// Token of a <see cref="ValidationMessage"/>. The name of a member is the key of its text.
    /// </summary>
    public enum Notification
    {
        /// <summary>
        /// Undefined is 0, the value any Notification field holds before it is set.
        /// </summary>
        Undefined,

        // general
        NameNotUnique,
        NameAndIdMustNotBeEmpty,
        PropertyCannotBeEmpty,
        NoId,
        IdNotUnique,
        DuplicateId,
        DefinitionHasNoId,
        RunDefinitionHasNoId,
        StringTooLong,
        Int32ValueTooBig,
        /// <summary>
        /// MixComponentValidator gives this when a volume is above Project.MaxVolumeInput.
        /// </summary>
        MaxInputVolumeExceeded,
        /// <summary>
        /// DilutionBaseValidator gives InvalidCountMixing for a count that is not a non-negative
        /// integer, and MaxMixCountExceeded for a count above Project.MaxMixCount.
        /// </summary>
        MaxMixCountExceeded,
        InvalidCountMixing,
        TotalNecessaryContentGreaterThanWell,
        UsedVolumeGreaterThanExistingVolume,
        NotEnoughPositionsFree,

        // samples
        Sample_EmptyName,
        Sample_NoId,
        Sample_IdNotUnique,
        Sample_InvalidConcentration,

        // standards
        Standard_NoName,
        Standard_InvalidMinimumAmountToCreate,
        Standard_InvalidCountMixing,

        // mixes
        Mix_InvalidName,
        Mix_NoDiluent,
        Mix_ReagentMoreThanOnce,
        Mix_InvalidMixAtEnd,
        Mix_InvalidReactionCount,
        Mix_InvalidTransportLossCompensation,
        Mix_InvalidVolumePerReaction,
        Mix_VolumePerReactionNotEqualComponentVolumes,
        Mix_VolumePerReactionLowerThanComponentVolumes,
        Mix_InvalidVolumeTotal,

        // mix components
        MixComponent_InvalidVolume,

        // reaction components
        ReactionComponent_InvalidVolume,
        ReactionComponent_NoVolume,
        ReactionComponent_InvalidMixingAtAspiration,
        ReactionComponent_InvalidMixingAtDispension,
        ReactionComponent_MixVolumeDefaultMismatch,
        ReactionComponent_SampleGroupReactionPositionMismatch,

        // dilutions and normalizations
        DilutionDefinitionNotEnoughPositionsFree,
        NormalizationDefinitionNotEnoughPositionsFree,
        /// <summary>
        /// DilutionBaseValidator raises this one as a warning, not as an error.
        /// </summary>
        SamplesFilteredOutDueToInvalidConcentration,
        /// <summary>
        /// Shared by the minimum and maximum sample concentration checks; the property name in the
        /// message tells them apart.
        /// </summary>
        InvalidConcentration_NonNegative,
        InvalidHumanReadableDilutionRatio,
        InvalidHumanReadableDilutionRatio_NoZeroAllowed,
        InvalidHumanReadableDilutionRatio_SampleVolumeWillBeTooLow,
        InvalidHumanReadableDilutionRatio_DiluentVolumeWillBeTooLow,
        InvalidVolumeEntered_SampleVolumeWillBeTooLow,
        InvalidVolumeEntered_DiluentVolumeWillBeTooLow,
        InvalidVolumeWithDefinedMinimum,

        // robot start
        CannotStartEmptyTransportList,
        RobotLidIsNotClosed,
        AdviceRobotLidIsOpen,
        RobotLevelSensingIsNotActiveWarning,
        DefaultTipMoveSizeBeyondTipRange,
        DefaultTipMoveSpeedBeyondTipRange,
        DefaultTipAspirateSpeedBeyondTipRange,
        DefaultTipDispenseSpeedBeyondTipRange,
        DefaultTipInsideWashCyclesBeyondTipRange
    }
}
