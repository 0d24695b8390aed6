using System.Collections.Generic;
using Draviza.Piro.Domain;

namespace Draviza.Piro.RobotService.PathFinder
{
    /// <summary>
    /// What a robot run carries from one step to the next: the loaded tip, virtual mode, the wells
    /// whose level was sensed and the wells left incompletely pipetted. One instance per program.
    /// </summary>
    public class ExecutionParamHolder
    {
        private static readonly ExecutionParamHolder _instance = new ExecutionParamHolder();
        private readonly List<Well> _levelsensedWells = new List<Well>();
        private readonly List<Well> _incompletePipettedWells = new List<Well>();

        private ExecutionParamHolder()
        {
        }

        public static ExecutionParamHolder GetInstance()
        {
            return _instance;
        }

        public bool IsVirtualMode { get; set; }

        public Tip LoadedTip { get; set; }

        public Tip LastFetchedTip { get; set; }

        public bool IsAirAspirated { get; set; }

        public void AddIncompletePipettedWell(Well well)
        {
            if (!_incompletePipettedWells.Contains(well))
            {
                _incompletePipettedWells.Add(well);
            }
        }

        public void ClearLevelsensingHolder()
        {
            _levelsensedWells.Clear();
        }

        public void Reset()
        {
            IsVirtualMode = false;
            LoadedTip = null;
            LastFetchedTip = null;
            IsAirAspirated = false;
            _levelsensedWells.Clear();
            _incompletePipettedWells.Clear();
        }
    }
}
