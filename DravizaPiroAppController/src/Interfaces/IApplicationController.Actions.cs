namespace Draviza.Piro.AppController.Interfaces
{
    /// <summary>
    /// Members of the application controller used by the editing (undoable) commands.
    /// </summary>
    public partial interface IApplicationController
    {
        /// <summary>Takes the selected items of type T (or derived from it) out of the selection.</summary>
        void ClearSelectedItems<T>();
    }
}
