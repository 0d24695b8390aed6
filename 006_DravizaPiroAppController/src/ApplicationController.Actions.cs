namespace Draviza.Piro.AppController
{
    /// <summary>
    /// Members of the application controller used by the editing (undoable) commands.
    /// </summary>
    public partial class ApplicationController
    {
        public void ClearSelectedItems<T>()
        {
            _selectedItems.RemoveAll(item => item is T);
        }
    }
}
