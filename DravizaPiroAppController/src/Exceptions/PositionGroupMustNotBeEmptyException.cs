using System;

namespace Draviza.Piro.AppController.Exceptions
{
    /// <summary>
    /// Thrown when a change would leave a position group without positions.
    /// </summary>
    public class PositionGroupMustNotBeEmptyException : Exception
    {
        public PositionGroupMustNotBeEmptyException()
        {
        }
    }
}
