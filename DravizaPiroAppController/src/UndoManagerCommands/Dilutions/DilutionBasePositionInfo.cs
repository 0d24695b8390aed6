using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Dilutions
{
    /// <summary>
    /// Contains the information about a dilution base position...
    /// </summary>
    class DilutionBasePositionInfo
    {
        /// <summary>
        /// The position that belongs to the dilution base.
        /// </summary>
        public Position Position { get; set; }

        /// <summary>
        /// The content held in the well at that position when the info was taken.
        /// </summary>
        public Content Content { get; set; }
    }
}
