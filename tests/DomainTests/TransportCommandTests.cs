/*
 * Checks the text, type label and estimated execution time of each transport command built from
 * one fluid transport on a small test deck. The constructor builds the deck, reagent, reaction,
 * tip rack and transport anew for each test, and the helpers create commands the way the workflow
 * and execution handler do. Execution times come from GetExecutionTimeMs, which takes the global
 * level sensing flag and a table of recorded run times: an empty table gives each command's
 * default, and recorded averages replace defaults where the command's key is present. The culture
 * test changes thread-wide settings and restores them afterwards.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Draviza.Common.Utils;
using Draviza.Piro.Domain.TransportCommands;
using Xunit;

namespace Draviza.Piro.Domain.Tests
{
    public class TransportCommandTests
    {
        private const string MixKey = "MixingRunTimeInformationTCmd_NoLLS_NoMultidispensing";

        private readonly FluidPlate _plate;
        private readonly PCRSetup _project;
        private readonly Reagent _reagent;
        private readonly ReactionDefinition _reaction;
        private readonly FluidTransport _transport;

        /// <summary>
        /// A deck with a reagent in well 1.1, a reaction "Reaction A" on well 1.2 and a rack of
        /// 200 µl tips; the transport moves 12.5 µl of the reagent into the reaction.
        /// </summary>
        public TransportCommandTests()
        {
            // Positions 0 and 1 of this plate are the wells shown as 1.1 and 1.2 in the command
            // data below.
            _project = TestDeck.CreateProjectWithPlate(out _plate, 2, 3);
            var reagents = _project.CreateFunctionalArea<ReagentsArea>();
            reagents.AddPosition(_plate.Positions[0], _project.AddFunctionalAreaRules);
            _reagent = (Reagent)reagents.ContentList[0];

            var reactions = _project.CreateFunctionalArea<ReactionArea>();
            _reaction = new ReactionDefinition { DisplayName = "Reaction A" };
            reactions.AddPositionGroup(_reaction);
            reactions.AddPosition(_plate.Positions[1], _project.AddFunctionalAreaRules);
            _reaction.AddPosition(_plate.Positions[1]);

            var tipRack = new TipPlate(_plate.Boundaries);
            tipRack.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            // Tip volumes are in the same unit as transport volumes: 200000 is shown as "200μl",
            // and 12500 as "12.5μl".
            tipRack.CreatePosition(14000, 11000, new Tip(180000, 200000, 1, 1));
            _project.Robot.BasePlate.AddPlate(tipRack, _project.Robot.BasePlate.Arrestors[2]);

            // The transport must be registered with the project before commands are built from it;
            // the commands take it in their constructors.
            _transport = new FluidTransport { Source = _reagent, Target = _reaction, Volume = 12500 };
            _project.RegisterFluidTransport(_transport);
        }

        /// <summary>
        /// Casts the allocation, so this throws InvalidCastException if the position holds no well.
        /// </summary>
        private Well Well(int index)
        {
            return (Well)_plate.Positions[index].Allocation;
        }

        /// <summary>
        /// An empty table makes every command fall back on its built-in default time.
        /// </summary>
        private static SerializableDictionary<string, SerializableDictionary<string, List<int>>> NoRunTimes()
        {
            return new SerializableDictionary<string, SerializableDictionary<string, List<int>>>();
        }

        /// <summary>
        /// Records a measured average the way the execution handler does: under the command's
        /// run-time key for the level sensing setting, as the "avg" entry.
        /// </summary>
        private static void Record(SerializableDictionary<string, SerializableDictionary<string, List<int>>> runTimes,
            TransportCommandBase cmd, bool isGlobalLlsEnabled, int averageMs)
        {
            // Assigning by key overwrites any earlier entry for the same key, and the list holds
            // only the one average.
            runTimes[cmd.GetRunTimeEstimationKey(isGlobalLlsEnabled)] =
                new SerializableDictionary<string, List<int>> { { "avg", new List<int> { averageMs } } };
        }

        private AspirateFluidTCmd CreateAspiration(int volume)
        {
            // As the unknown-volume workflow builds it.
            return new AspirateFluidTCmd(_transport)
            {
                SourceContent = _reagent,
                SourceWell = _reagent.Well,
                Viscosity = _reagent.Viscosity,
                WorkingVolume = volume,
                HumanPresentedVolume = volume
            };
        }

        /// <summary>
        /// Source and target are both the aspiration's source well, which is why the data reads
        /// "into Reagent 1 position: 1.1".
        /// </summary>
        private DispenseAllFluidTCmd CreateReturnOfRest(AspirateFluidTCmd aspiration)
        {
            // As the execution handler returns what is left in the tip to the source well.
            return new DispenseAllFluidTCmd(aspiration.FluidTransport)
            {
                LoadedContent = aspiration.SourceContent,
                SourceContent = aspiration.SourceContent,
                SourceWell = aspiration.SourceWell,
                TargetContent = aspiration.SourceContent,
                TargetWell = aspiration.SourceWell,
                Viscosity = aspiration.Viscosity
            };
        }

        private PerformMixingTCmd CreateMixing(int countMixing)
        {
            // A mixing volume of 10000 is shown as "10μl".
            return new PerformMixingTCmd(_transport)
            {
                ContentToMix = _reagent,
                MixingVolume = 10000,
                CountMixing = countMixing,
                Viscosity = Viscosity.Viscous
            };
        }

        [Fact]
        public void CommandsOfOneTransport_GiveTypeDataAndDefaultTime()
        {
            var none = NoRunTimes();

            Tip tip = _project.FindFunctionalArea<TipArea>().GetNextAvailableTip();
            var fetchTip = new FetchTipTCmd(_transport) { Volume = tip.Volume, HumanReadableVolume = tip.HumanReadableVolume };
            Assert.Equal("Fetch Tip", fetchTip.CommandType);
            Assert.Equal("200μl", fetchTip.CommandData);
            // The fetch has a fixed default of 4000 ms when no average is recorded.
            Assert.Equal(4000, fetchTip.GetExecutionTimeMs(false, none));

            var transportCmd = new PerformFluidTransportTCmd(_transport)
            {
                SourceContent = _reagent,
                TargetContent = Well(1).Content,
                TransportVolume = _transport.Volume,
                CountMixingAtAspiration = 2,
                CountMixingAtDispension = 3
            };
            Assert.Equal("Transport", transportCmd.CommandType);
            // The data is composed as source name and coordinate, arrow, target name and
            // coordinate, volume, the aspiration and dispense mixing counts, then the viscosity.
            Assert.Equal("Reagent 1: 1.1 -> Reaction A: 1.2 12.5μl/ Mixing: 2 - 3 / Normal", transportCmd.CommandData);
            // The transport command itself adds no time; its steps are timed as separate commands.
            Assert.Equal(0, transportCmd.GetExecutionTimeMs(false, none));

            AspirateFluidTCmd aspiration = CreateAspiration(50000);
            aspiration.CountMixingAtAspiration = 2;
            Assert.Equal("Aspirate Fluid", aspiration.CommandType);
            Assert.Equal("Aspirate 50ul of Reagent 1 at position 1.1", aspiration.CommandData);
            // The default is 2900 for a non-multidispensing aspiration without level sensing, plus
            // 1500 per mixing cycle: 2900 + 2 × 1500 = 5900 ms.
            Assert.Equal(2900 + 2 * 1500, aspiration.GetExecutionTimeMs(false, none));
            // Once the tip is emptied the first volume is shown, and an active margin is noted.
            aspiration.HumanPresentedVolume = 0;
            aspiration.WorkingVolume = 0;
            aspiration.IsAberrationMarginActive = true;
            Assert.Equal("Aspirate 50ul of Reagent 1 at position 1.1\nAberration margin is active.", aspiration.CommandData);

            DispenseAllFluidTCmd rest = CreateReturnOfRest(aspiration);
            Assert.Equal("Dispense All Fluid Left", rest.CommandType);
            Assert.Equal("Dispense all fluid into Reagent 1 position: 1.1", rest.CommandData);
            Assert.Equal(4000, rest.GetExecutionTimeMs(false, none));

            PerformMixingTCmd mixing = CreateMixing(3);
            Assert.Equal("Mixing", mixing.CommandType);
            Assert.Equal("Reagent 1: 1.1 - 10μl - 3 / Viscous", mixing.CommandData);
            // The default is 2500 per mixing cycle: 3 × 2500 = 7500 ms.
            Assert.Equal(3 * 2500, mixing.GetExecutionTimeMs(false, none));
            mixing.CountMixing = 0;
            // With a count of zero, both the volume and the count are left out of the data.
            Assert.Equal("Reagent 1: 1.1 -  / Viscous", mixing.CommandData);

            var switching = new PerformWellSwitchingTCmd(_transport) { WellToSwitchFrom = Well(0), WellToSwitchTo = Well(3) };
            Assert.Equal("Switch well", switching.CommandType);
            // Well(3) lies 9000 further along Y than Well(0) at the same X.
            Assert.Equal("from X: 28000, Y: 64000 to X: 28000, Y: 73000", switching.CommandData);
            Assert.Equal(8, switching.GetExecutionTimeMs(false, none));

            var park = new ParkTCmd(_transport);
            Assert.Equal("Park", park.CommandType);
            Assert.Equal("", park.CommandData);
            Assert.Equal(2200, park.GetExecutionTimeMs(false, none));

            // The reset command wraps a special transport whose DisplayName joins a fixed prefix
            // and the reaction name with '|'.
            var reset = new SpecialCommandResetReactionContentTCmd(new SpecialFluidTransportResetReactionContentCommand(_reaction));
            Assert.Equal("ResetReactionContentLbl", reset.CommandType);
            Assert.Equal("Reaction A", reset.CommandData);
            Assert.Equal("ResetReactionContents|Reaction A", reset.FluidTransport.DisplayName);
            Assert.Equal(0, reset.GetExecutionTimeMs(false, none));
        }

        [Fact]
        public void ExecutionTimes_FollowLevelSensingAndRecordedRunTimes()
        {
            AspirateFluidTCmd aspiration = CreateAspiration(50000);
            aspiration.IsMultidispensing = true;
            aspiration.CountMixingAtAspiration = 2;
            DispenseAllFluidTCmd rest = CreateReturnOfRest(aspiration);
            PerformMixingTCmd mixing = CreateMixing(3);
            var fetchTip = new FetchTipTCmd(_transport) { Volume = 180000, HumanReadableVolume = 200000 };
            var park = new ParkTCmd(_transport);
            var switching = new PerformWellSwitchingTCmd(_transport) { WellToSwitchFrom = Well(0), WellToSwitchTo = Well(3) };

            // Level sensing counts only when it is on globally and for the source well.
            var none = NoRunTimes();
            // Well(0) is the reagent's source well, so this flag decides whether level sensing
            // counts for the aspiration and the return of rest.
            Well(0).ShouldDoLevelsensing = true;
            // With level sensing on both globally and for the well, a multidispensing aspiration
            // takes 7000 + 2 × 1500 = 10000 ms.
            Assert.Equal(7000 + 2 * 1500, aspiration.GetExecutionTimeMs(true, none));
            Assert.Equal(4300, rest.GetExecutionTimeMs(true, none));
            // With the global flag off, the well flag alone does not count, so the multidispensing
            // default of 4600 applies.
            Assert.Equal(4600 + 2 * 1500, aspiration.GetExecutionTimeMs(false, none));
            Well(0).ShouldDoLevelsensing = false;
            Assert.Equal(4600 + 2 * 1500, aspiration.GetExecutionTimeMs(true, none));
            Assert.Equal(4000, rest.GetExecutionTimeMs(true, none));
            aspiration.IsMultidispensing = false;
            Assert.Equal(2900 + 2 * 1500, aspiration.GetExecutionTimeMs(true, none));

            // Averages recorded as the execution handler does (mixing under the key of the mix
            // workflow's run-time command) replace the defaults; mixing counts once per mix.
            Well(0).ShouldDoLevelsensing = true;
            aspiration.IsMultidispensing = true;
            var runTimes = NoRunTimes();
            Record(runTimes, aspiration, true, 6100);
            Record(runTimes, rest, true, 3100);
            Record(runTimes, mixing, true, 900);
            Record(runTimes, new MixingRunTimeInformationTCmd(_transport), true, 1000);
            Record(runTimes, fetchTip, true, 3500);
            Record(runTimes, park, true, 1900);
            Record(runTimes, switching, true, 500);
            Assert.Contains("AspirateFluidTCmd_LLS_Multidispensing", runTimes.Keys);
            Assert.Contains(MixKey, runTimes.Keys);

            // The recorded aspiration average replaces the 7000 default, and each mixing cycle now
            // costs the 1000 recorded under MixKey instead of 1500: 6100 + 2 × 1000 = 8100.
            Assert.Equal(6100 + 2 * 1000, aspiration.GetExecutionTimeMs(true, runTimes));
            Assert.Equal(3100, rest.GetExecutionTimeMs(true, runTimes));
            Assert.Equal(900 + 3 * 1000, mixing.GetExecutionTimeMs(true, runTimes));
            Assert.Equal(3500, fetchTip.GetExecutionTimeMs(true, runTimes));
            // Park was recorded with level sensing on and is read with it off, yet the average
            // still applies, so its key does not depend on the flag.
            Assert.Equal(1900, park.GetExecutionTimeMs(false, runTimes));
            // The recorded 500 is not used: switching stays at 8 ms.
            Assert.Equal(8, switching.GetExecutionTimeMs(true, runTimes));
            // Without level sensing the aspiration has its own key, so the default applies.
            Assert.Equal(4600 + 2 * 1000, aspiration.GetExecutionTimeMs(false, runTimes));
            // With only the mixing average known, mixing adds it to its own default.
            runTimes.Remove(mixing.GetRunTimeEstimationKey(true));
            // Mixing's own default here is 8400, plus 3 × 1000 from MixKey, giving 11400.
            Assert.Equal(8400 + 3 * 1000, mixing.GetExecutionTimeMs(true, runTimes));
        }

        [Fact]
        public void TransportData_InTestMode_IsIndependentOfTheCulture()
        {
            var transportCmd = new PerformFluidTransportTCmd(_transport)
            {
                SourceContent = _reagent,
                TargetContent = Well(1).Content,
                TransportVolume = _transport.Volume
            };
            // The thread culture and the ItestMode flag are shared state; both are saved here and
            // restored in finally so that later tests do not run under German formatting or a
            // changed mode.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            bool itestMode = ApplicationContext.Context().ItestMode;
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
                ApplicationContext.Context().ItestMode = false;
                Assert.Equal("Reagent 1: 1.1 -> Reaction A: 1.2 12,5μl / Normal", transportCmd.CommandData);
                ApplicationContext.Context().ItestMode = true;
                // In test mode the decimal point is used whatever the culture.
                Assert.Equal("Reagent 1: 1.1 -> Reaction A: 1.2 12.5μl / Normal", transportCmd.CommandData);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                ApplicationContext.Context().ItestMode = itestMode;
            }
        }
    }
}
