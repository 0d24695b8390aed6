using System;

namespace Draviza.Common.UndoManager
{
    // If this object is thrown during Execute, the Command does not get added to the undo stack
    [Serializable()]
    public class CancelUndoableCommandExecutionException : Exception
    {
    }
}
