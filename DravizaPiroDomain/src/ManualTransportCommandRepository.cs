using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The transport list of a project whose transports are sorted by the user. It holds the
    /// project's transports in the user's order plus special transports (wait, reset reaction
    /// contents) the user inserted.
    /// </summary>
    public class ManualTransportCommandRepository
    {
        private readonly Project _project;
        private readonly List<FluidTransport> _fluidTransports = new List<FluidTransport>();

        public ManualTransportCommandRepository(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            _project = project;
        }

        /// <summary>
        /// Gets all transports in the user's order.
        /// </summary>
        public ReadOnlyCollection<FluidTransport> FluidTransports
        {
            get
            {
                lock (_fluidTransports)
                {
                    return _fluidTransports.ToList().AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Gets the transports in the user's order that can still be executed: special transports
        /// and transports that are still registered with the project. Transports whose source or
        /// target was removed since are left out.
        /// </summary>
        public ReadOnlyCollection<FluidTransport> OnlyValidFluidTransports
        {
            get
            {
                ReadOnlyCollection<FluidTransport> projectTransports = _project.FluidTransports;
                lock (_fluidTransports)
                {
                    return _fluidTransports
                        .Where(transport => transport is FluidTransportCommandBase || projectTransports.Contains(transport))
                        .ToList()
                        .AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Replaces the list by the given transports, keeping their order.
        /// </summary>
        public void Init(IEnumerable<FluidTransport> fluidTransports)
        {
            if (fluidTransports == null)
                throw new ArgumentNullException("fluidTransports");

            lock (_fluidTransports)
            {
                _fluidTransports.Clear();
                _fluidTransports.AddRange(fluidTransports);
            }
        }

        /// <summary>
        /// Appends a transport.
        /// </summary>
        public void Add(FluidTransport fluidTransport)
        {
            if (fluidTransport == null)
                throw new ArgumentNullException("fluidTransport");

            lock (_fluidTransports)
            {
                _fluidTransports.Add(fluidTransport);
            }
        }

        /// <summary>
        /// Removes a transport.
        /// </summary>
        public void Remove(FluidTransport fluidTransport)
        {
            lock (_fluidTransports)
            {
                _fluidTransports.Remove(fluidTransport);
            }
        }

        /// <summary>
        /// Removes all transports.
        /// </summary>
        public void Clear()
        {
            lock (_fluidTransports)
            {
                _fluidTransports.Clear();
            }
        }

        /// <summary>
        /// Determines whether all given transports are in the list and can each be moved up by the
        /// given number of places.
        /// </summary>
        public bool CanMoveUp(IList<FluidTransport> fluidTransports, int steps)
        {
            if (fluidTransports == null || fluidTransports.Count < 1 || steps < 1)
                return false;

            lock (_fluidTransports)
            {
                foreach (FluidTransport fluidTransport in fluidTransports)
                {
                    int index = _fluidTransports.IndexOf(fluidTransport);
                    if (index < steps)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Moves each given transport up by the given number of places. The transports are moved in
        /// the order given, so a selection sorted by list index keeps its inner order.
        /// </summary>
        public void MoveUp(IList<FluidTransport> fluidTransports, int steps)
        {
            if (!CanMoveUp(fluidTransports, steps))
                throw new InvalidOperationException("The transports cannot be moved up.");

            lock (_fluidTransports)
            {
                foreach (FluidTransport fluidTransport in fluidTransports)
                {
                    int index = _fluidTransports.IndexOf(fluidTransport);
                    _fluidTransports.RemoveAt(index);
                    _fluidTransports.Insert(index - steps, fluidTransport);
                }
            }
        }
    }
}
