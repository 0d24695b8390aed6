using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.AppController.Services.TransportServices;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.Domain.TransportCommands;
using Xunit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// The transport services as the program composes them (MEF over the controller's assembly),
    /// on the controller's current project: a reaction in B1..B2 fed from a sample group (A1..A2)
    /// and from a mix (A5) made of a reagent (A4), with a rack of 200 µl tips.
    /// </summary>
    public class TransportServiceTests : IDisposable
    {
        private readonly CompositionContainer _container;
        private readonly IApplicationController _controller;
        private readonly Project _project;
        private readonly FluidPlate _plate;
        private readonly SampleGroup _samples;
        private readonly Reagent _reagent;
        private readonly Mix _mix;
        private readonly ReactionDefinition _reaction;

        public TransportServiceTests()
        {
            _container = TestEnvironment.Compose();
            _controller = _container.GetExportedValue<IApplicationController>();
            _project = _controller.GetCurrentProject();

            _reaction = TestDeck.CreateSampleAndMixReaction(_project, out _plate, out _samples, out _reagent, out _mix);
        }

        public void Dispose()
        {
            // As at the program's exit: the creation worker leaves its loop.
            _controller.NotifyStatus(StatusNotification.ShuttingDown);
            _container.Dispose();
        }

        [Fact]
        public void CreationServiceBuildsTheRobotCommands_AndRebuildsThemWhenTheProjectChangesOrIsReplaced()
        {
            // Composed, the service starts its worker, which builds at once.
            var service = _container.GetExportedValue<TransportCreationService>();
            TransportCommandQueue queue = WaitForBuild(service, null);

            // The samples go in with a new tip each; the tip that made the mix mixes it and,
            // holding only the mix, carries it into both reaction wells.
            Assert.Equal(new[]
            {
                "Fetch", "Aspirate Sample 1 5000", "Dispense Reaction 1 - Sample 1 5000", "Dispose",
                "Fetch", "Aspirate Sample 2 5000", "Dispense Reaction 1 - Sample 2 5000", "Dispose",
                "Fetch", "Aspirate Reagent 1 15000", "Dispense Mix 1 15000", "Mix Mix 1 x3",
                "Aspirate Mix 1 15000", "Dispense Reaction 1 - Sample 1 15000",
                "Aspirate Mix 1 15000", "Dispense Reaction 1 - Sample 2 15000", "Dispose", "Park"
            }, service.TransportCommands.Select(Describe));
            List<string> work = service.TransportCommands.Select(Describe).Where(c => c != "Fetch" && c != "Dispose").ToList();

            // The setting forces a tip change: the same work, each aspiration and the mixing with a
            // fresh tip, the used one disposed first.
            _project.ShouldForceTipChange = true;
            _controller.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ProjectSettingsUpdated,
                                          new object[] { _project }, null, this);
            queue = WaitForBuild(service, queue);
            List<string> forced = service.TransportCommands.Select(Describe).ToList();
            Assert.Equal(work, forced.Where(c => c != "Fetch" && c != "Dispose"));
            for (int i = 0; i < forced.Count; i++)
            {
                if (forced[i].StartsWith("Aspirate") || forced[i].StartsWith("Mix "))
                {
                    Assert.Equal("Fetch", forced[i - 1]);
                    Assert.True(i == 1 || forced[i - 2] == "Dispose", "No dispose before the fetch at " + i);
                }
            }

            // A manually sorted list: only the user's transports, in the user's order, with a
            // transport removed from the project since left out.
            FluidTransport sampleIntoReaction = _project.FindFluidTransportsForSource(_samples).Single();
            FluidTransport reagentIntoMix = _mix.Components.Single();
            _mix.RemoveComponent((MixComponent)reagentIntoMix);
            _project.IsTransportListManuallySorted = true;
            _project.ManualFluidTransportRepository.Init(new[] { new SpecialFluidTransportWaitCommand(), reagentIntoMix, sampleIntoReaction });
            _controller.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ProjectSettingsUpdated,
                                          new object[] { _project }, null, this);
            queue = WaitForBuild(service, queue);
            Assert.Equal(new[]
            {
                "SpecialCommandWaitTCmd",
                "Fetch", "Aspirate Sample 1 5000", "Dispense Reaction 1 - Sample 1 5000", "Dispose",
                "Fetch", "Aspirate Sample 2 5000", "Dispense Reaction 1 - Sample 2 5000", "Dispose", "Park"
            }, service.TransportCommands.Select(Describe));

            // A new project: the commands are built for it, before any edit.
            _controller.NewProject();
            WaitForBuild(service, queue);
            Assert.Empty(service.TransportCommands);
        }

        [Fact]
        public void ValidationServiceGivesTheSourcesATargetTakes()
        {
            var service = _container.GetExportedValue<ITransportValidationService>();
            // A second mix drawing from the first (A6).
            _mix.FunctionalArea.AddPosition(_plate.Positions[5]);
            var otherMix = (Mix)((ContentArea)_mix.FunctionalArea).ContentList[1];
            MixComponent mixIntoOtherMix = otherMix.CreateComponent();
            mixIntoOtherMix.Source = _mix;
            mixIntoOtherMix.Volume = 5000;
            var firstSample = (Sample)_samples.ContentList[0];

            // The mix takes the reagent; not a sample, nor a mix that would feed it back.
            Assert.Equal(new ModelBase[] { _reagent },
                service.GetValidSourcesForTarget(_mix.Well.Position, new ModelBase[] { firstSample, _reagent, _samples, otherMix }));
            // The reaction takes its sample group and the mixes.
            Assert.Equal(new ModelBase[] { _samples, _mix, otherMix },
                service.GetValidSourcesForTarget(_reaction, new ModelBase[] { _samples, _mix, otherMix }));

            // Made a template and given a password (as the define-password dialog does), the
            // project is locked: no target takes a source.
            _project.ProjectLocation = "Protected.pirot";
            _project.TemplatePassword = "locked";
            Assert.Empty(service.GetValidSourcesForTarget(_reaction, new ModelBase[] { _samples, _mix, otherMix }));
        }

        private static string Describe(TransportCommandBase command)
        {
            var aspiration = command as AspirateFluidTCmd;
            if (aspiration != null)
            {
                return "Aspirate " + aspiration.SourceContent.DisplayName + " " + aspiration.WorkingVolume;
            }
            var dispension = command as DispenseFluidTCmd;
            if (dispension != null)
            {
                return "Dispense " + dispension.TargetContent.DisplayName + " " + dispension.Volume;
            }
            var mixing = command as PerformMixingTCmd;
            if (mixing != null)
            {
                return "Mix " + mixing.ContentToMix.DisplayName + " x" + mixing.CountMixing;
            }
            return command is FetchTipTCmd ? "Fetch"
                : command is DisposeTipTCmd ? "Dispose"
                : command is ParkTCmd ? "Park"
                : command.GetType().Name;
        }

        /// <summary>
        /// Waits as the program's listeners do: runs this thread's dispatcher until the creation
        /// worker, having stored a new command queue, posts TransportCreationFinished (10 s at most).
        /// </summary>
        private TransportCommandQueue WaitForBuild(TransportCreationService service, TransportCommandQueue previous)
        {
            var frame = new DispatcherFrame();
            EventHandler<NotifyStatusEventArgs> finished = (sender, e) =>
            {
                if (e.StatusNotification == StatusNotification.TransportCreationFinished && service.RobotTransportCommandQueue != previous)
                {
                    frame.Continue = false;
                }
            };
            _controller.NotifyStatusEvent += finished;
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            bool timedOut = false;
            using (new Timer(_ => dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => { timedOut = true; frame.Continue = false; })), null, 10000, Timeout.Infinite))
            {
                Dispatcher.PushFrame(frame);
            }
            _controller.NotifyStatusEvent -= finished;
            Assert.False(timedOut, "No TransportCreationFinished for a new build");
            return service.RobotTransportCommandQueue;
        }
    }
}
