using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.AppController.Services
{
    /// <summary>
    /// Turns an ordered list of fluid transports into the robot commands that carry them out:
    /// fetch tip, accumulated transports (aspiration, dispensions and the return of the rest),
    /// transports of unknown volume (a storage's samples), mixing, dispose tip, the special wait
    /// and reset commands, and a final park.
    /// <para>
    /// Tips: a tip is fetched before the first aspiration and after every dispose. The loaded tip
    /// is used again for the next aspiration only while it is the tip size needed, it has touched
    /// nothing but the content it aspirates next, tip changes are not forced by the project, and
    /// the remainder of that content is returned to its well (as the execution handler does when
    /// it splits a transport). A dispension with mixing dips the tip into the target, so the tip
    /// is changed after it. Standards with DoChangeTips and sample groups with
    /// DoChangeTipsOnDilutions get a new tip for every dispension into their wells. Special
    /// commands and the end of the run dispose the loaded tip.
    /// </para>
    /// <para>
    /// Mixing: the transport's CountMixingAtAspiration goes to each aspiration and its
    /// CountMixingAtDispension to each dispension (a dilution's or standard's CountMixing when the
    /// transport has none). A mix with CountMixingAtEnd is mixed once after its last incoming
    /// transport.
    /// </para>
    /// </summary>
    public class TransportCommandGenerator
    {
        private Project _project;
        private RobotParam _robotParam;
        private List<Tip> _tipTypes = new List<Tip>();

        private readonly List<TransportCommandBase> _transportList = new List<TransportCommandBase>();
        private TransportCommandQueue _robotTransportQueue = new TransportCommandQueue();

        // The state of the pump head while the commands are generated.
        private bool _isTipLoaded;
        private Tip _loadedTip;
        private Content _tipContent;
        private bool _isTipContaminated;

        /// <summary>
        /// All generated commands in execution order, with the commands of each accumulated
        /// transport in its place; for lists and reports.
        /// </summary>
        public ReadOnlyCollection<TransportCommandBase> TransportList
        {
            get { return _transportList.AsReadOnly(); }
        }

        /// <summary>
        /// The top-level commands the robot executes, linked to their previous and next command.
        /// </summary>
        public TransportCommandQueue RobotTransportQueue
        {
            get { return _robotTransportQueue; }
        }

        /// <summary>
        /// Generates the commands for the transports in the given order; earlier results are
        /// replaced.
        /// </summary>
        public void Init(Project project, RobotParam robotParam, IEnumerable<FluidTransport> fluidTransports)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            _project = project;
            _robotParam = robotParam ?? new RobotParam();
            _tipTypes = FindTipTypes(project);
            _isTipLoaded = false;
            _loadedTip = null;
            _tipContent = null;
            _isTipContaminated = false;

            var queue = new TransportCommandQueue();
            List<FluidTransport> transports = fluidTransports == null ? new List<FluidTransport>() : fluidTransports.Where(t => t != null).ToList();

            for (int index = 0; index < transports.Count; index++)
            {
                FluidTransport transport = transports[index];
                int transportNumber = index + 1;

                if (transport is FluidTransportCommandBase)
                {
                    AddSpecialCommand(queue, transport as FluidTransportCommandBase, transportNumber);
                    continue;
                }

                AddFluidTransport(queue, transport, transportNumber);
                AddMixingAtEnd(queue, transport, transports.Skip(index + 1), transportNumber);
            }

            if (queue.Count > 0)
            {
                var endTransport = new FluidTransport();
                DisposeLoadedTip(queue, endTransport, transports.Count);
                queue.Enqueue(new ParkTCmd(endTransport) { TransportNumber = transports.Count });
            }

            LinkCommands(queue);
            _robotTransportQueue = queue;

            _transportList.Clear();
            foreach (TransportCommandBase command in queue)
            {
                var accumulated = command as AccumulatedFluidTransportTCmd;
                if (accumulated != null)
                {
                    _transportList.AddRange(accumulated.TransportCommandList);
                }
                else
                {
                    _transportList.Add(command);
                }
            }
        }

        #region Special commands

        private void AddSpecialCommand(TransportCommandQueue queue, FluidTransportCommandBase specialTransport, int transportNumber)
        {
            TransportCommandBase command = null;
            if (specialTransport is SpecialFluidTransportWaitCommand)
            {
                command = new SpecialCommandWaitTCmd(specialTransport);
            }
            else if (specialTransport is SpecialFluidTransportResetReactionContentCommand)
            {
                command = new SpecialCommandResetReactionContentTCmd(specialTransport);
            }
            if (command == null)
            {
                return;
            }

            // A special command ends a connected run of pipetting commands: the tip is disposed
            // before it and a new one fetched for the next aspiration.
            DisposeLoadedTip(queue, specialTransport, transportNumber);
            command.TransportNumber = transportNumber;
            queue.Enqueue(command);
        }

        #endregion

        #region Fluid transports

        private void AddFluidTransport(TransportCommandQueue queue, FluidTransport transport, int transportNumber)
        {
            // A storage component's volume is not set (0, its sample source's default volume; a
            // reaction component needs one): the storage takes what is left of each sample, found
            // by level sensing during the run.
            bool isVolumeUnknown = transport.GetType() == typeof(StorageComponent) && transport.Volume == 0;
            List<FluidTransportElement> elements = transport.GetTransportElements()
                .Where(e => (e.Volume > 0 || isVolumeUnknown) && e.SourceContent != null && e.TargetContent != null
                            && e.SourceContent.Well != null && e.TargetContent.Well != null)
                .ToList();
            if (isVolumeUnknown)
            {
                AddUnknownVolumeTransports(queue, transport, elements, transportNumber);
                return;
            }

            bool isTipChangedForEachDispension = IsTipChangedForEachDispension(transport);

            // Elements from one source content are handled together, in the order the sources
            // first appear.
            foreach (IGrouping<Content, FluidTransportElement> sourceGroup in elements.GroupBy(e => e.SourceContent))
            {
                Content source = sourceGroup.Key;
                List<DispenseFluidTCmd> dispensions = sourceGroup.Select(e => CreateDispension(transport, e, transportNumber)).ToList();

                bool hasDispensionMixing = dispensions.Any(d => d.CountMixingAtDispension > 0);
                bool isMultidispensing = !hasDispensionMixing && !isTipChangedForEachDispension &&
                                         IsMultidispensingAllowed(transport, source);

                // The tip is chosen for what one aspiration takes: all dispensions of the source
                // when multidispensing, otherwise the largest single dispension.
                int volumePerAspiration = isMultidispensing
                    ? dispensions.Sum(d => GetWorkingVolume(d))
                    : dispensions.Max(d => GetWorkingVolume(d));
                Tip tip = FindFeasibleTip(volumePerAspiration);
                int capacity = GetUsableVolume(tip);

                List<List<DispenseFluidTCmd>> parts = isMultidispensing
                    ? SplitIntoParts(dispensions, capacity)
                    : SplitIntoSingleDispensions(dispensions, capacity);

                foreach (List<DispenseFluidTCmd> part in parts)
                {
                    PrepareTip(queue, transport, source, tip, transportNumber);

                    AccumulatedFluidTransportTCmd accumulated = CreateAccumulatedTransport(transport, source, tip, part,
                        isMultidispensing, transportNumber);
                    queue.Enqueue(accumulated);

                    _tipContent = source;
                    if (part.Any(d => d.CountMixingAtDispension > 0) || isTipChangedForEachDispension)
                    {
                        _isTipContaminated = true;
                    }
                }
            }
        }

        /// <summary>
        /// One level-sensing transport per source content, with a tip that takes what the target
        /// well holds.
        /// </summary>
        private void AddUnknownVolumeTransports(TransportCommandQueue queue, FluidTransport transport, List<FluidTransportElement> elements,
            int transportNumber)
        {
            foreach (FluidTransportElement element in elements)
            {
                Tip tip = FindFeasibleTip(element.TargetContent.Well.TotalCapacity);
                PrepareTip(queue, transport, element.SourceContent, tip, transportNumber);
                queue.Enqueue(new PerformUnknownVolumeFluidTransportTCmd(transport)
                {
                    SourceContent = element.SourceContent,
                    TargetContent = element.TargetContent,
                    Viscosity = element.SourceContent.Viscosity,
                    FeasibleTip = tip,
                    TransportNumber = transportNumber
                });
                _tipContent = element.SourceContent;
            }
        }

        private DispenseFluidTCmd CreateDispension(FluidTransport transport, FluidTransportElement element, int transportNumber)
        {
            int countMixing = transport.CountMixingAtDispension;
            if (countMixing == 0)
            {
                countMixing = GetDefinitionCountMixing(transport.Target);
            }

            return new DispenseFluidTCmd(transport)
            {
                SourceContent = element.SourceContent,
                TargetContent = element.TargetContent,
                Volume = element.Volume,
                Viscosity = element.SourceContent.Viscosity,
                CountMixingAtDispension = countMixing,
                TransportNumber = transportNumber
            };
        }

        private AccumulatedFluidTransportTCmd CreateAccumulatedTransport(FluidTransport transport, Content source, Tip tip,
            List<DispenseFluidTCmd> dispensions, bool isMultidispensing, int transportNumber)
        {
            var accumulated = new AccumulatedFluidTransportTCmd(transport)
            {
                IsMultidispensing = isMultidispensing,
                TransportNumber = transportNumber
            };

            var aspiration = new AspirateFluidTCmd(transport)
            {
                SourceContent = source,
                Viscosity = source.Viscosity,
                WorkingVolume = dispensions.Sum(d => GetWorkingVolume(d)),
                HumanPresentedVolume = dispensions.Sum(d => d.Volume),
                CountMixingAtAspiration = transport.CountMixingAtAspiration,
                IsMultidispensing = isMultidispensing,
                FeasableTip = tip,
                IsAberrationMarginActive = source.AberrationMarginPercentage > 0,
                TransportNumber = transportNumber
            };

            var commands = new List<TransportCommandBase> { aspiration };
            commands.AddRange(dispensions);

            // What a multidispensing aspiration has left in the tip goes back to the source, when
            // the source takes it back.
            if (isMultidispensing && source.IsReturnRemainingQuantityEnabled)
            {
                var rest = new DispenseAllFluidTCmd(transport);
                rest.LoadedContent = source;
                rest.SourceContent = source;
                rest.SourceWell = source.Well;
                rest.TargetContent = source;
                rest.TargetWell = source.Well;
                rest.Viscosity = source.Viscosity;
                rest.TransportNumber = transportNumber;
                commands.Add(rest);
            }

            LinkCommands(commands);
            accumulated.AddTransportCommandRange(commands);
            return accumulated;
        }

        /// <summary>
        /// Multidispensing: consecutive dispensions share one aspiration while their volumes fit
        /// into the tip. A dispension larger than the tip is split into tip-sized dispensions.
        /// </summary>
        private List<List<DispenseFluidTCmd>> SplitIntoParts(List<DispenseFluidTCmd> dispensions, int capacity)
        {
            var parts = new List<List<DispenseFluidTCmd>>();
            var current = new List<DispenseFluidTCmd>();
            int currentVolume = 0;

            foreach (DispenseFluidTCmd dispension in SplitOversizedDispensions(dispensions, capacity))
            {
                int volume = GetWorkingVolume(dispension);
                if (current.Count > 0 && currentVolume + volume > capacity)
                {
                    parts.Add(current);
                    current = new List<DispenseFluidTCmd>();
                    currentVolume = 0;
                }
                current.Add(dispension);
                currentVolume += volume;
            }
            if (current.Count > 0)
            {
                parts.Add(current);
            }
            return parts;
        }

        /// <summary>
        /// One aspiration per dispension; a dispension larger than the tip is done in tip-sized
        /// portions.
        /// </summary>
        private List<List<DispenseFluidTCmd>> SplitIntoSingleDispensions(List<DispenseFluidTCmd> dispensions, int capacity)
        {
            return SplitOversizedDispensions(dispensions, capacity)
                .Select(d => new List<DispenseFluidTCmd> { d })
                .ToList();
        }

        private IEnumerable<DispenseFluidTCmd> SplitOversizedDispensions(List<DispenseFluidTCmd> dispensions, int capacity)
        {
            foreach (DispenseFluidTCmd dispension in dispensions)
            {
                if (capacity <= 0 || dispension.Volume <= capacity)
                {
                    yield return dispension;
                    continue;
                }

                int remaining = dispension.Volume;
                while (remaining > 0)
                {
                    var portion = (DispenseFluidTCmd)dispension.Clone();
                    portion.TransportNumber = dispension.TransportNumber;
                    portion.Volume = Math.Min(remaining, capacity);
                    remaining -= portion.Volume;
                    // The dispension's mixing is done once, after its last portion.
                    if (remaining > 0)
                    {
                        portion.CountMixingAtDispension = 0;
                    }
                    yield return portion;
                }
            }
        }

        private int GetWorkingVolume(DispenseFluidTCmd dispension)
        {
            if (_robotParam.PumpResolution > 0)
            {
                return dispension.GetRealDispenseVolumeBasedOnSteps(_robotParam.PumpResolution);
            }
            return dispension.Volume;
        }

        #endregion

        #region Mixing

        /// <summary>
        /// A mix is mixed with its CountMixingAtEnd once its last incoming transport is done.
        /// </summary>
        private void AddMixingAtEnd(TransportCommandQueue queue, FluidTransport transport, IEnumerable<FluidTransport> laterTransports,
            int transportNumber)
        {
            List<Mix> mixes = transport.GetTransportElements()
                .Select(e => e.TargetContent)
                .OfType<Mix>()
                .Where(m => m.CountMixingAtEnd > 0 && m.Well != null)
                .Distinct()
                .ToList();
            if (mixes.Count == 0)
            {
                return;
            }

            List<FluidTransport> later = laterTransports.Where(t => !(t is FluidTransportCommandBase)).ToList();
            foreach (Mix mix in mixes)
            {
                bool isFilledLater = later.Any(t => t.GetTransportElements().Any(e => e.TargetContent == mix));
                if (isFilledLater)
                {
                    continue;
                }

                // The tip that has just dispensed into the mix may mix it, as all it held went
                // into the mix; otherwise (or when tip changes are forced) a new tip is fetched.
                Tip tip = _loadedTip;
                if (!_isTipLoaded || _project.ShouldForceTipChange || !HasJustDispensedInto(queue, mix))
                {
                    tip = FindFeasibleTip(mix.TotalIncomingVolume);
                    _isTipContaminated = true;
                    PrepareTip(queue, transport, mix, tip, transportNumber);
                }

                var mixing = new PerformMixingTCmd(transport)
                {
                    ContentToMix = mix,
                    CountMixing = mix.CountMixingAtEnd,
                    MixingVolume = GetMixingVolume(mix.TotalIncomingVolume, tip),
                    Viscosity = mix.Viscosity,
                    TransportNumber = transportNumber
                };
                queue.Enqueue(mixing);

                // After mixing the tip holds the mix: it may aspirate the mix next.
                _tipContent = mix;
                _isTipContaminated = false;
            }
        }

        private static bool HasJustDispensedInto(TransportCommandQueue queue, Content content)
        {
            var accumulated = queue.LastOrDefault() as AccumulatedFluidTransportTCmd;
            return accumulated != null && accumulated.DispenseFluidCommands.Any(d => d.TargetContent == content);
        }

        /// <summary>
        /// 70% of the fluid in the well, at most 90% of the tip, as the mixing workflow does.
        /// </summary>
        private static int GetMixingVolume(int volumeInWell, Tip tip)
        {
            int volume = volumeInWell * 70 / 100;
            if (tip != null && volume > tip.Volume * 90 / 100)
            {
                volume = tip.Volume * 90 / 100;
            }
            return volume;
        }

        private static int GetDefinitionCountMixing(ITransportTarget target)
        {
            if (target is DilutionBase)
            {
                return ((DilutionBase)target).CountMixing;
            }
            if (target is StandardDefinition)
            {
                return ((StandardDefinition)target).CountMixing;
            }
            return 0;
        }

        #endregion

        #region Tips

        /// <summary>
        /// Makes sure the right tip is loaded for aspirating the given content: the loaded tip is
        /// kept when it may be used again, otherwise it is disposed and a new one fetched.
        /// </summary>
        private void PrepareTip(TransportCommandQueue queue, FluidTransport transport, Content content, Tip tip, int transportNumber)
        {
            if (_isTipLoaded && CanKeepTip(content, tip))
            {
                return;
            }

            DisposeLoadedTip(queue, transport, transportNumber);

            var fetchTip = new FetchTipTCmd(transport) { TransportNumber = transportNumber };
            if (tip != null)
            {
                fetchTip.Volume = tip.Volume;
                fetchTip.HumanReadableVolume = tip.HumanReadableVolume;
            }
            queue.Enqueue(fetchTip);
            _isTipLoaded = true;
            _loadedTip = tip;
            _tipContent = null;
            _isTipContaminated = false;
        }

        private bool CanKeepTip(Content content, Tip tip)
        {
            if (_project.ShouldForceTipChange || _isTipContaminated)
            {
                return false;
            }
            if (!IsSameTipType(_loadedTip, tip))
            {
                return false;
            }
            // A fresh tip (nothing aspirated yet) can take any content.
            if (_tipContent == null)
            {
                return true;
            }
            return _tipContent == content && content.IsReturnRemainingQuantityEnabled;
        }

        private void DisposeLoadedTip(TransportCommandQueue queue, FluidTransport transport, int transportNumber)
        {
            if (!_isTipLoaded)
            {
                return;
            }
            queue.Enqueue(new DisposeTipTCmd(transport) { TransportNumber = transportNumber });
            _isTipLoaded = false;
            _loadedTip = null;
            _tipContent = null;
            _isTipContaminated = false;
        }

        private static bool IsSameTipType(Tip loaded, Tip needed)
        {
            if (loaded == null || needed == null)
            {
                return loaded == needed;
            }
            return loaded.Volume == needed.Volume && loaded.HumanReadableVolume == needed.HumanReadableVolume;
        }

        /// <summary>
        /// One tip of each size found in the project's tip racks, smallest first.
        /// </summary>
        private static List<Tip> FindTipTypes(Project project)
        {
            var tips = new List<Tip>();
            TipArea tipArea = project.FindFunctionalArea<TipArea>();
            if (tipArea != null)
            {
                tips.AddRange(tipArea.Positions.Select(p => p.Allocation).OfType<Tip>());
            }
            if (tips.Count == 0 && project.Robot != null && project.Robot.BasePlate != null)
            {
                tips.AddRange(project.Robot.BasePlate.Plates.OfType<TipPlate>()
                    .SelectMany(plate => plate.Positions)
                    .Select(p => p.Allocation)
                    .OfType<Tip>());
            }

            return tips.GroupBy(t => new { t.Volume, t.HumanReadableVolume })
                .Select(g => g.First())
                .OrderBy(t => t.Volume)
                .ToList();
        }

        /// <summary>
        /// The smallest tip that takes the volume in one aspiration, or the largest tip when none
        /// does; null when the project has no tips.
        /// </summary>
        private Tip FindFeasibleTip(int volume)
        {
            Tip feasible = _tipTypes.FirstOrDefault(t => GetUsableVolume(t) >= volume);
            return feasible ?? _tipTypes.LastOrDefault();
        }

        /// <summary>
        /// The volume one aspiration can take with the tip: the tip volume less its reserves,
        /// limited by the pump volume when that is known.
        /// </summary>
        private int GetUsableVolume(Tip tip)
        {
            int usable = tip == null ? 0 : tip.Volume - tip.AdditionalVolumeReserve - tip.AdditionalVolumeInstantDispension;
            if (_robotParam.PumpVolume > 0 && (usable <= 0 || usable > _robotParam.PumpVolume))
            {
                usable = _robotParam.PumpVolume;
            }
            return usable;
        }

        #endregion

        #region Settings

        /// <summary>
        /// Standards with DoChangeTips and dilutions of sample groups with DoChangeTipsOnDilutions
        /// get a new tip for each dispension into their wells.
        /// </summary>
        private static bool IsTipChangedForEachDispension(FluidTransport transport)
        {
            var standard = transport.Target as StandardDefinition;
            if (standard != null && standard.DoChangeTips)
            {
                return true;
            }
            var dilution = transport.Target as DilutionBase;
            if (dilution != null && dilution.SampleGroup != null && dilution.SampleGroup.DoChangeTipsOnDilutions)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// One aspiration may serve several dispensions when the project and the source well allow
        /// multidispensing and the transport asks for it: a mix component with multidispensing, a
        /// sample into a multidispensing reaction, or a content type registered for it.
        /// </summary>
        private bool IsMultidispensingAllowed(FluidTransport transport, Content source)
        {
            if (!_project.IsMultidispensing || !source.Well.ShouldDoMultidispensing)
            {
                return false;
            }
            var mixComponent = transport as MixComponent;
            if (mixComponent != null)
            {
                return mixComponent.IsMultidispensingEnabled;
            }
            var reaction = transport.Target as ReactionDefinition;
            if (source is Sample && reaction != null)
            {
                return reaction.IsMultidispensingReaction;
            }
            return _project.IsContentRegisteredForMultidispensing(source);
        }

        #endregion

        private static void LinkCommands(IList<TransportCommandBase> commands)
        {
            for (int i = 0; i < commands.Count; i++)
            {
                commands[i].PreviousTransportCommand = i > 0 ? commands[i - 1] : null;
                commands[i].NextTransportCommand = i < commands.Count - 1 ? commands[i + 1] : null;
            }
        }
    }
}
