namespace Draviza.Piro.AppController.ExportFilters
{
    /// <summary>
    /// What a cycler export writes as the target name of a reaction.
    /// </summary>
    public enum ReactionExportTargetName
    {
        /// <summary>No target name: the column stays empty and the plate order is kept.</summary>
        None,

        /// <summary>The name of the reaction definition (master mix).</summary>
        MasterMix,

        /// <summary>The name of the mix of the reaction definition.</summary>
        Mix
    }
}
