using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Overview of the tip changes of a project: each executed fetch-tip command counts as one tip
    /// change, grouped by the tip volume shown to the user.
    /// </summary>
    [Serializable]
    public class ProjectTipInfo
    {
        private readonly SortedDictionary<int, int> _tipChangesPerVolume = new SortedDictionary<int, int>();

        /// <summary>
        /// Collects the tip changes from the execution events of the project; earlier results are
        /// discarded.
        /// </summary>
        public void Init(Project project)
        {
            _tipChangesPerVolume.Clear();

            var fetchTipCommands = project.RobotExecutionEvents.ToList()
                .OfType<RobotExecutionEvent>()
                .Select(executionEvent => executionEvent.TransportCommand)
                .OfType<FetchTipTCmd>();

            foreach (FetchTipTCmd fetchTipCommand in fetchTipCommands)
            {
                int count;
                _tipChangesPerVolume.TryGetValue(fetchTipCommand.HumanReadableVolume, out count);
                _tipChangesPerVolume[fetchTipCommand.HumanReadableVolume] = count + 1;
            }
        }
    }
}
