/*
 * Two transport commands for mixing. PerformMixingTCmd holds the volume, the repeat count, the
 * content, the well and the viscosity of one mixing step, and formats them for display.
 * MixingRunTimeInformationTCmd has no state and only supplies its own type and run-time key. The
 * mixing command's time estimate reads averages from the nested runTimeInfo dictionary: a base
 * time under its own key, plus a per-mix time under a fixed key. Clone builds a new command for
 * the same FluidTransport with every setting copied.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel.Composition;
using Draviza.Common.Texts;
using Draviza.Common.Utils;


namespace Draviza.Piro.Domain
{
    public class PerformMixingTCmd : TransportCommandBase
    {
        /// <summary>
        /// Supplies localized text for the viscosity in CommandData, passing the viscosity name as
        /// both the key and the second argument.
        /// </summary>
        ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "TransportCommand");

        private int _mixingVolume = 0;
        private int _countMixing = 0;
        private Content _contentToMix;
        private Viscosity _viscosity;
        private Well _wellToMix;
        /// <summary>
        /// Defaults to true; Clone carries it over.
        /// </summary>
        private bool _shouldMixIfVolumeIsUnknown = true;

        public PerformMixingTCmd(FluidTransport fluidTransport)
            : base(fluidTransport)
        {
        }

        public bool ShouldMixIfVolumeIsUnknown
        {
            get { return _shouldMixIfVolumeIsUnknown; }
            set { _shouldMixIfVolumeIsUnknown = value; }
        }

        public override string CommandType
        {
            get { return "Mixing"; }
        }

        public override string CommandData
        {
            get
            {
                // With a count of 3 this yields "Name: Coord - Vμl - 3 / Text"; with a count of 0
                // the volume and count part is dropped, giving "Name: Coord -  / Text".
                // ContentToMix, WellToMix and its Position must be non-null.
                return ContentToMix.DisplayName + ": " + WellToMix.Position.FullDisplayCoordinate + " - " +
                    ((CountMixing != 0) ?
                    Project.ProjectVolumeToMicroLiters(MixingVolume) + "μl - " + CountMixing :
                    "") +
                    " / " + _moduleTexts.GetText(Viscosity.ToString(), Viscosity.ToString());
            }
        }

        public int MixingVolume
        {
            get { return _mixingVolume; }
            set { _mixingVolume = value; }
        }

        public int CountMixing
        {
            get { return _countMixing; }
            set { _countMixing = value; }
        }

        /// <summary>
        /// Gets or sets the content to mix.
        /// </summary>
        public Content ContentToMix
        {
            get
            {
                return _contentToMix;
            }
            set
            {
                _contentToMix = value;
                // Assigning a content also replaces WellToMix with that content's well,
                // overwriting any well set earlier. The value must not be null.
                _wellToMix = _contentToMix.Well;
            }
        }

        /// <summary>
        /// Gets or sets the well to mix.
        /// </summary>
        public Well WellToMix
        {
            get
            {
                return _wellToMix;
            }
            set
            {
                _wellToMix = value;
            }
        }

        public Viscosity Viscosity
        {
            get { return _viscosity; }
            set { _viscosity = value; }
        }

        /// <summary>
        /// Clones a transport command.
        /// </summary>
        /// <returns></returns>
        public override TransportCommandBase Clone()
        {
            // ShouldMixIfVolumeIsUnknown is copied along with the other settings.
            // ContentToMix is set before WellToMix, so the explicit well wins.
            return new PerformMixingTCmd(FluidTransport)
            {
                MixingVolume = this.MixingVolume,
                CountMixing = this.CountMixing,
                ContentToMix = this.ContentToMix,
                WellToMix = this.WellToMix,
                Viscosity = this.Viscosity,
                ShouldMixIfVolumeIsUnknown = this.ShouldMixIfVolumeIsUnknown
            };
        }
        /// <summary>
        /// Returns the estimated execution time.
        /// </summary>
        /// <param name="isGlobalLlsEnabled"></param>
        /// <param name="runTimeInfo"></param>
        /// <returns></returns>
        public override Int32 GetExecutionTimeMs(Boolean isGlobalLlsEnabled, SerializableDictionary<string, SerializableDictionary<string, List<Int32>>> runTimeInfo)
        {
            //Init with default execution time
            string listKey = GetRunTimeEstimationKey(isGlobalLlsEnabled);
            // The base time is the first "avg" entry under this command's key, or 8400 ms when
            // that entry is absent.
            var executionTimeMs = runTimeInfo.ContainsKey(listKey) == true && runTimeInfo[listKey].ContainsKey("avg") 
                                ? runTimeInfo[listKey]["avg"][0] 
                                : 8400;

            // When per-mix averages exist, the result is CountMixing times the first average plus
            // the base time, e.g. 3 × 2000 + 8400 = 14400 ms.
            if (runTimeInfo.ContainsKey("MixingRunTimeInformationTCmd_NoLLS_NoMultidispensing"))
            {
                return CountMixing * runTimeInfo["MixingRunTimeInformationTCmd_NoLLS_NoMultidispensing"]["avg"][0] + executionTimeMs;
            }
            else
            {
                // Without per-mix averages the base time is not added: 3 mixes give 7500 ms and 0
                // mixes give 0.
                return CountMixing * 2500;
            }
        }

        public override string GetRunTimeEstimationKey(Boolean isGlobalLlsEnabled)
        {
            // Appends an LLS suffix, unlike the NoLLS suffix used by the run-time information
            // command.
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_LLS_NoMultidispensing";
        }
    }

    /// <summary>
    /// Implements the MixingRunTimeInformation transport command.
    /// </summary>
    public class MixingRunTimeInformationTCmd : TransportCommandBase
    {
        /// <summary>
        /// Instantiates a new <see cref="MixingRunTimeInformationTCmd"/> object which gives information for execution times used 
        /// for command type "Mixing".
        /// </summary>
        /// <param name="fluidTransport">The <see cref="FluidTransport"/> containing this command object.</param>
        public MixingRunTimeInformationTCmd(FluidTransport fluidTransport)
            : base(fluidTransport)
        {
        }

        /// <summary>
        /// Gets the transport command type identifier.
        /// </summary>
        public override string CommandType
        {
            get { return "MixingRunTimeInformationTCmd"; }
        }

        public override string CommandData
        {
            get
            {
                // The command carries no data to show, so its data text is empty.
                return string.Empty;
            }
        }

        /// <summary>
        /// Clones a transport command.
        /// </summary>
        /// <returns></returns>
        public override TransportCommandBase Clone()
        {
            // Only the owning FluidTransport is needed, since this command has no other state.
            return new MixingRunTimeInformationTCmd(FluidTransport);
        }
        public override string GetRunTimeEstimationKey(Boolean isGlobalLlsEnabled)
        {
            return base.GetRunTimeEstimationKey(isGlobalLlsEnabled) + "_NoLLS_NoMultidispensing";
        }
    }

}
