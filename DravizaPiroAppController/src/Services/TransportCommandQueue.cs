using System;
using System.Collections.Generic;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services
{
    /// <summary>
    /// The robot commands of a run in execution order. It is a list, so the execution handler can
    /// insert, replace and remove commands while the run goes on, and it is taken from the front
    /// like a queue.
    /// </summary>
    public class TransportCommandQueue : List<TransportCommandBase>
    {
        public TransportCommandQueue()
        {
        }

        public TransportCommandQueue(IEnumerable<TransportCommandBase> transportCommands)
            : base(transportCommands)
        {
        }

        /// <summary>
        /// Appends a command at the end.
        /// </summary>
        public void Enqueue(TransportCommandBase transportCommand)
        {
            Add(transportCommand);
        }

        /// <summary>
        /// Removes and returns the first command; an empty queue throws, as a Queue does.
        /// </summary>
        public TransportCommandBase Dequeue()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("The transport command queue is empty.");
            }
            TransportCommandBase first = this[0];
            RemoveAt(0);
            return first;
        }
    }
}
