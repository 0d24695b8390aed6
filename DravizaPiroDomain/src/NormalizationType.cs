namespace Draviza.Piro.Domain
{
    /// <summary>
    /// How the target concentration of a <see cref="NormalizationDefinition"/> is found.
    /// </summary>
    public enum NormalizationType
    {
        /// <summary>
        /// The target is the lowest concentration among the group's samples.
        /// </summary>
        LowestDefinedSampleConcentration,

        /// <summary>
        /// The target is the concentration the user entered.
        /// </summary>
        TargetConcentration
    }
}
