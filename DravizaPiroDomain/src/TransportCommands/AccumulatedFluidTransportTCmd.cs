using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.Utils;

namespace Draviza.Piro.Domain.TransportCommands
{
    /// <summary>
    /// Groups the commands of one tip filling: an aspiration from a source well followed by the
    /// dispensions (and mixings) it feeds, as used for multidispensing. The grouped commands get
    /// this command as their parent.
    /// </summary>
    [Serializable]
    public class AccumulatedFluidTransportTCmd : TransportCommandBase
    {
        private readonly List<TransportCommandBase> _transportCommandList = new List<TransportCommandBase>();
        private bool _isMultidispensing;

        public AccumulatedFluidTransportTCmd(FluidTransport fluidTransport)
            : base(fluidTransport)
        {
        }

        #region Gui Property Region

        public override string CommandType
        {
            get { return "Accumulated Transport"; }
        }

        public override string CommandData
        {
            get
            {
                return string.Join("\n", _transportCommandList.Select(cmd => cmd.CommandData).ToArray());
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets whether one aspiration serves several dispensions.
        /// </summary>
        public bool IsMultidispensing
        {
            get { return _isMultidispensing; }
            set { _isMultidispensing = value; }
        }

        /// <summary>
        /// Gets the grouped commands in execution order.
        /// </summary>
        public ReadOnlyCollection<TransportCommandBase> TransportCommandList
        {
            get { return _transportCommandList.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the dispensions into the targets that are still to be done; the return of the rest
        /// into the source (<see cref="DispenseAllFluidTCmd"/>) is not one of them.
        /// </summary>
        public IEnumerable<DispenseFluidTCmd> DispenseFluidCommands
        {
            get { return _transportCommandList.Where(cmd => cmd.GetType() == typeof(DispenseFluidTCmd)).Cast<DispenseFluidTCmd>(); }
        }

        /// <summary>
        /// Gets the target wells that the group still dispenses into.
        /// </summary>
        public IEnumerable<Well> TargetWellsPipettable
        {
            get { return DispenseFluidCommands.Select(cmd => cmd.TargetWell).Distinct().ToList(); }
        }

        /// <summary>
        /// Gets all target wells of the group, including those whose dispension is skipped.
        /// </summary>
        public IEnumerable<Well> TargetWellsOverall
        {
            get
            {
                return _transportCommandList.Select(GetTargetWell).Where(well => well != null).Distinct().ToList();
            }
        }

        /// <summary>
        /// Gets whether the group moves sample into reaction wells.
        /// </summary>
        public bool IsSampleGroupIntoReactionTransport
        {
            get
            {
                AspirateFluidTCmd aspiration = GetAspirationTCmd();
                return aspiration != null && aspiration.SourceContent is Sample && FluidTransport.Target is ReactionDefinition;
            }
        }

        /// <summary>
        /// Gets whether at least one dispension of the group is left to do.
        /// </summary>
        public bool IsAtLeastOneDispensionCmdPossible
        {
            get { return DispenseFluidCommands.Any(); }
        }

        public void AddTransportCommand(TransportCommandBase transportCommand)
        {
            transportCommand.Parent = this;
            _transportCommandList.Add(transportCommand);
        }

        public void AddTransportCommandRange(IEnumerable<TransportCommandBase> transportCommands)
        {
            foreach (TransportCommandBase transportCommand in transportCommands)
            {
                AddTransportCommand(transportCommand);
            }
        }

        public void ClearTransportCommandList()
        {
            _transportCommandList.Clear();
        }

        /// <summary>
        /// Gets the aspiration of the group, or null if it has none.
        /// </summary>
        public AspirateFluidTCmd GetAspirationTCmd()
        {
            return _transportCommandList.OfType<AspirateFluidTCmd>().FirstOrDefault();
        }

        /// <summary>
        /// Gets whether the group aspirates from the given well.
        /// </summary>
        public bool HasSourceWell(Well sourceWell)
        {
            return _transportCommandList.OfType<AspirateFluidTCmd>().Any(cmd => cmd.SourceWell == sourceWell);
        }

        /// <summary>
        /// Gets whether the group still dispenses into the given well.
        /// </summary>
        public bool HasTargetWell(Well targetWell)
        {
            return DispenseFluidCommands.Any(cmd => cmd.TargetWell == targetWell);
        }

        /// <summary>
        /// Replaces the dispensions into the given well by skip commands and takes their volume off
        /// the aspiration, so the tip is filled only for the dispensions that are left.
        /// </summary>
        /// <param name="targetWell">The well that gets no sample.</param>
        /// <param name="pumpResolution">The pump's volume per motor step, in nl.</param>
        public void SkipSampleTransportIntoTargetWell(Well targetWell, int pumpResolution)
        {
            AspirateFluidTCmd aspiration = GetAspirationTCmd();

            for (int i = 0; i < _transportCommandList.Count; i++)
            {
                if (_transportCommandList[i].GetType() != typeof(DispenseFluidTCmd))
                {
                    continue;
                }
                DispenseFluidTCmd dispension = (DispenseFluidTCmd)_transportCommandList[i];
                if (dispension.TargetWell != targetWell)
                {
                    continue;
                }

                if (aspiration != null)
                {
                    aspiration.WorkingVolume -= dispension.GetRealDispenseVolumeBasedOnSteps(pumpResolution);
                    aspiration.HumanPresentedVolume -= dispension.Volume;
                }

                SkipSampleDispensionInReactionWellTCmd skipCommand = new SkipSampleDispensionInReactionWellTCmd(dispension.FluidTransport, dispension);
                skipCommand.Parent = this;
                skipCommand.PreviousTransportCommand = dispension.PreviousTransportCommand;
                skipCommand.NextTransportCommand = dispension.NextTransportCommand;
                _transportCommandList[i] = skipCommand;
            }
        }

        /// <summary>
        /// Lets the commands of the group that use the empty well use the next well instead,
        /// starting at the given command, or at the first one when it is null.
        /// </summary>
        public void SwitchWells(TransportCommandBase startTransport, Well emptyWell, Well nextWell)
        {
            int startIndex = startTransport == null ? 0 : _transportCommandList.IndexOf(startTransport);

            for (int i = startIndex; i < _transportCommandList.Count; i++)
            {
                TransportCommandBase transportCommand = _transportCommandList[i];

                AspirateFluidTCmd aspiration = transportCommand as AspirateFluidTCmd;
                if (aspiration != null && aspiration.SourceWell == emptyWell)
                {
                    aspiration.SourceWell = nextWell;
                }

                DispenseFluidTCmd dispension = transportCommand as DispenseFluidTCmd;
                if (dispension != null && dispension.SourceWell == emptyWell)
                {
                    dispension.SourceWell = nextWell;
                }

                PerformMixingTCmd mixing = transportCommand as PerformMixingTCmd;
                if (mixing != null && mixing.WellToMix == emptyWell)
                {
                    mixing.WellToMix = nextWell;
                }
            }
        }

        /// <summary>
        /// The clone holds the same commands (not copies) and the same flags.
        /// </summary>
        public override TransportCommandBase Clone()
        {
            AccumulatedFluidTransportTCmd clone = new AccumulatedFluidTransportTCmd(FluidTransport);
            clone.IsMultidispensing = IsMultidispensing;
            clone._transportCommandList.AddRange(_transportCommandList);
            return clone;
        }

        /// <summary>
        /// Registers each grouped command as not executed.
        /// </summary>
        public override void RegisterAsNotExecuted(Project currentProject)
        {
            foreach (TransportCommandBase transportCommand in _transportCommandList)
            {
                transportCommand.RegisterAsNotExecuted(currentProject);
            }
        }

        /// <summary>
        /// The sum of the estimates of the grouped commands.
        /// </summary>
        public override int GetExecutionTimeMs(bool isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimeInfo)
        {
            return _transportCommandList.Sum(cmd => cmd.GetExecutionTimeMs(isGlobalLlsEnabled, runTimeInfo));
        }

        private static Well GetTargetWell(TransportCommandBase transportCommand)
        {
            if (transportCommand.GetType() == typeof(DispenseFluidTCmd))
            {
                return ((DispenseFluidTCmd)transportCommand).TargetWell;
            }
            SkipSampleDispensionInReactionWellTCmd skipCommand = transportCommand as SkipSampleDispensionInReactionWellTCmd;
            if (skipCommand != null && skipCommand.DispenseTCmd != null)
            {
                return skipCommand.DispenseTCmd.TargetWell;
            }
            return null;
        }
    }
}
