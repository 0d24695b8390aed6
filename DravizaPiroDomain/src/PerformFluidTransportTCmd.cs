#region Using Directives
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Draviza.Common.Texts;
#endregion

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A Transport command that performs a fluid transport.
    /// </summary>
    public class PerformFluidTransportTCmd : TransportCommandBase
    {
        #region Fields

        private Content _sourceContent;
        private Content _targetContent;
        private int _transportVolume;
        private int _countMixingAtAspiration;
        private int _countMixingAtDispension;
        private int _mixingVolume;
        private Tip _feasibleTip;
        private readonly List<Tip> _excludedTips = new List<Tip>();
        private Viscosity _viscosity;
        private Well _sourceWell;
        private Well _targetWell;
        private bool _shouldskipLevelsensing;
        #endregion

        #region Constructor

        public PerformFluidTransportTCmd(FluidTransport fluidTransport)
            : base(fluidTransport)
        {
            ShouldSuppressNotEnouthFluidMessage = false;
        }

        #endregion

        #region Properties

        protected ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "TransportCommand");

        /// <summary>
        /// This flag is true if it should supress the not enough fluid message, otherwise false.
        /// </summary>
        public bool ShouldSuppressNotEnouthFluidMessage { get; set; }

        /// <summary>Gets or sets the source content</summary>
        public virtual Content SourceContent
        {
            get
            {
                return _sourceContent;
            }
            set
            {
                _sourceContent = value;
                // Setting content also updates the cached source well, but setting null keeps the
                // previous well.
                if (_sourceContent != null)
                {
                    _sourceWell = _sourceContent.Well;
                }
            }
        }

        /// <summary>Gets or sets the target content</summary>
        public virtual Content TargetContent
        {
            get
            {
                return _targetContent;
            }
            set
            {
                _targetContent = value;
                if (_targetContent != null)
                {
                    _targetWell = _targetContent.Well;
                }
            }
        }

        /// <summary>Gets or sets the source well</summary>
        public Well SourceWell
        {
            get
            {
                return _sourceWell;
            }
            set
            {
                _sourceWell = value;
            }
        }

        /// <summary>
        /// Gets or sets the target well.
        /// </summary>
        /// <value>
        /// The target well.
        /// </value>
        public Well TargetWell
        {
            get
            {
                return _targetWell;
            }
            set
            {
                _targetWell = value;
            }
        }

        /// <summary>
        /// Holds the feasible tip that can do the transport and doesn't exceed the tip volume limits.
        /// Can be used for draft reporting.
        /// </summary>
        public virtual Tip FeasibleTip
        {
            get
            {
                return _feasibleTip;
            }
            set
            {
                _feasibleTip = value;
            }
        }

        /// <summary>
        /// Adds a tip to the list of tips that will be excluded from the 
        /// next tip volume range calculation.
        /// </summary>
        /// <param name="excludedTip">The tip that will be excluded from the 
        /// next tip volume range calculation.</param>
        public virtual void AddExcludedTip(Tip excludedTip)
        {
            if (excludedTip == null)
            {
                return;
            }

            // Tips are considered duplicate when they share HumanReadableVolume, so only one tip
            // per volume is kept.
            bool alreadyContained = _excludedTips.Where(
                t => t.HumanReadableVolume == excludedTip.HumanReadableVolume).Any();

            if (alreadyContained)
            {
                return;
            }
            _excludedTips.Add(excludedTip);
        }

        /// <summary>
        /// Adds a list of tips to the list of tips that will be excluded from the 
        /// next tip volume range calculation.
        /// </summary>
        /// <param name="excludedTips">The tips that will be excluded from the 
        /// next tip volume range calculation.</param>
        public virtual void AddExcludedTipRange(IEnumerable<Tip> excludedTips)
        {
            if (excludedTips == null)
            {
                return;
            }

            foreach (Tip tip in excludedTips)
            {
                AddExcludedTip(tip);
            }
        }

        /// <summary>
        /// Clears all tips from the excluded tips list.
        /// </summary>
        public virtual void ClearExcludedTips()
        {
            _excludedTips.Clear();
        }

        /// <summary>
        /// Gets the list of excluded tips.
        /// </summary>
        public virtual ReadOnlyCollection<Tip> ExcludeTipList
        {
            get
            {
                return _excludedTips.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets or sets the transport volume of the fluid transport.
        /// </summary>
        public virtual int TransportVolume
        {
            get
            {
                return _transportVolume;
            }
            set
            {
                _transportVolume = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of mixing operations to be done before the aspiration.
        /// </summary>
        public virtual int CountMixingAtAspiration
        {
            get
            {
                return _countMixingAtAspiration;
            }
            set
            {
                _countMixingAtAspiration = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of mixing operations to be done before the 
        /// dispension procedure but after the aspiration procedure.
        /// </summary>
        public virtual int CountMixingAtDispension
        {
            get
            {
                return _countMixingAtDispension;
            }
            set
            {
                _countMixingAtDispension = value;
            }
        }

        /// <summary>Gets or sets the viscosity</summary>
        public virtual Viscosity Viscosity
        {
            get
            {
                return _viscosity;
            }
            set
            {
                _viscosity = value;
            }
        }

        public override string CommandType
        {
            get
            {
                return "Transport";
            }
        }

        public override string CommandData
        {
            get
            {
                string result = string.Empty;

                CultureInfo culture = CultureInfo.CurrentCulture;
                // Test mode formats the volume with en-US so the output does not depend on the
                // machine culture.
                if (ApplicationContext.Context().ItestMode)
                {
                    culture = CultureInfo.GetCultureInfo("en-US");
                }

                // Volume is shown with at most two decimals, e.g. 12.5 stays "12.5μl"; the mixing
                // part appears only when either mixing count is non-zero.
                result += FluidTransport.Source.SourceName + ": " +
                    SourceWell.Position.FullDisplayCoordinate + " -> " +
                    FluidTransport.Target.TargetName + ": " +
                    TargetWell.Position.FullDisplayCoordinate + " " +
                    string.Format(culture, "{0:0.##}", Project.ProjectVolumeToMicroLiters(TransportVolume)) + "μl" +
                    (_countMixingAtAspiration != 0 || CountMixingAtDispension != 0 ? "/ " + _moduleTexts.GetText("Mixing", "Mixing") + ": " +
                    CountMixingAtAspiration + " - " + CountMixingAtDispension : "") +
                    " / " + _moduleTexts.GetText(Viscosity.ToString(), Viscosity.ToString());
                return result;
            }
        }

            #endregion

        #region Methods

        /// <summary>
        /// References are shared, not deep-copied; the excluded tips list is not copied, so a clone
        /// starts with none.
        /// </summary>
        public void CopyTo(PerformFluidTransportTCmd cmd)
        {
            cmd._sourceContent = _sourceContent;
            cmd._targetContent = _targetContent;
            cmd._sourceWell = _sourceWell;
            cmd.TargetWell = _targetWell;
            cmd._transportVolume = _transportVolume;
            cmd._countMixingAtAspiration = _countMixingAtAspiration;
            cmd._countMixingAtDispension = _countMixingAtDispension;
            cmd._mixingVolume = _mixingVolume;
            cmd._viscosity = _viscosity;
            cmd._feasibleTip = _feasibleTip;
            cmd.ShouldSuppressNotEnouthFluidMessage = ShouldSuppressNotEnouthFluidMessage;
            cmd.ShouldSkipLevelsensing = ShouldSkipLevelsensing;
        }

        public override TransportCommandBase Clone()
        {
            PerformFluidTransportTCmd cmd = new PerformFluidTransportTCmd(FluidTransport);
            CopyTo(cmd);
            return cmd;
        }
        #endregion

        public bool ShouldSkipLevelsensing
        {
            get
            {
                return _shouldskipLevelsensing;
            }
            set
            {
                _shouldskipLevelsensing = value;
            }
        }
    }
}
