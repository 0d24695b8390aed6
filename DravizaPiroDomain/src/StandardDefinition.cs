using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Piro.Domain.Validation;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A standard series: the standards of its positions, where each standard after the first is
    /// made from the previous one and the diluent (unless the series is premade).
    /// </summary>
    [Serializable]
    public class StandardDefinition : PositionGroup, ITransportSource
    {
        private string _id = string.Empty;
        private bool _isPremade;
        private int _countMixing;
        private bool _doChangeTips = true;
        private Diluent _diluent;
        private int _minimumAmountToCreate;
        private string _concentrationUnits = string.Empty;

        /// <summary>
        /// The registered transports that create the series (previous standard -> standard and
        /// diluent -> standard).
        /// </summary>
        private readonly List<FluidTransport> _creationTransports = new List<FluidTransport>();

        public StandardDefinition()
        {
            ObjectId = Guid.NewGuid();
        }

        #region Properties

        public string Id
        {
            get { return _id; }
            set { _id = Validator.RemoveSpecialCharactersFromString(value); }
        }

        /// <summary>
        /// Gets or sets whether the standards are put on the deck ready made, so the robot does not
        /// create them.
        /// </summary>
        public bool IsPremade
        {
            get { return _isPremade; }
            set { _isPremade = value; }
        }

        public int CountMixing
        {
            get { return _countMixing; }
            set { _countMixing = value; }
        }

        public bool DoChangeTips
        {
            get { return _doChangeTips; }
            set { _doChangeTips = value; }
        }

        public Diluent Diluent
        {
            get { return _diluent; }
            set { _diluent = value; }
        }

        /// <summary>
        /// Gets or sets the least volume made of each standard.
        /// </summary>
        public int MinimumAmountToCreate
        {
            get { return _minimumAmountToCreate; }
            set { _minimumAmountToCreate = value; }
        }

        public string ConcentrationUnits
        {
            get { return _concentrationUnits; }
            set { _concentrationUnits = value; }
        }

        /// <summary>
        /// Gets the standard groups (other than this one) that hold a standard of this definition.
        /// </summary>
        public ReadOnlyCollection<StandardGroup> StandardGroups
        {
            get
            {
                return Positions.SelectMany(position => position.PositionGroups.OfType<StandardGroup>())
                    .Where(group => group != this)
                    .Distinct()
                    .ToList()
                    .AsReadOnly();
            }
        }

        #endregion

        #region Standard creation

        /// <summary>
        /// Recalculates the concentrations of the series and, unless it is premade, the transports
        /// that create it.
        /// </summary>
        public virtual void ReacalculateContent()
        {
            var standards = ContentList.OfType<StandardContent>().ToList();
            for (int i = 1; i < standards.Count; i++)
            {
                if (standards[i].DilutionRatio != 0)
                {
                    standards[i].Concentration = standards[i - 1].Concentration / standards[i].DilutionRatio;
                }
            }

            if (IsPremade)
            {
                UnregisterStandardCreationTransports();
            }
            else
            {
                RegisterStandardCreationTransports();
            }
        }

        /// <summary>
        /// The series takes its creation transports along when it leaves its area, and registers
        /// them again when it joins one (undo and redo of its creation).
        /// </summary>
        public override ContentArea ContentArea
        {
            get { return base.ContentArea; }
            set
            {
                if (value == null)
                    UnregisterStandardCreationTransports();
                base.ContentArea = value;
                if (value != null && !IsPremade)
                    RegisterStandardCreationTransports();
            }
        }

        /// <summary>
        /// A standard leaving or rejoining the series (deleted, or put back by undo) changes what
        /// the series is made of, so its transports follow.
        /// </summary>
        public override void AddPosition(Position position, int insertAt = -1)
        {
            base.AddPosition(position, insertAt);
            ReacalculateContent();
        }

        public override void RemovePosition(Position position)
        {
            base.RemovePosition(position);
            ReacalculateContent();
        }

        /// <summary>
        /// Builds and registers the transports that create the series, with their volumes.
        /// </summary>
        public virtual void RegisterStandardCreationTransports()
        {
            if (IsClone || _area == null || _area.Project == null)
                return;

            UnregisterStandardCreationTransports();

            var standards = ContentList.OfType<StandardContent>().ToList();
            var transfers = new FluidTransport[standards.Count];
            var diluents = new FluidTransport[standards.Count];
            for (int i = 1; i < standards.Count; i++)
            {
                transfers[i] = new FluidTransport();
                transfers[i].Source = standards[i - 1];
                transfers[i].Target = standards[i];
                transfers[i].CountMixingAtDispension = CountMixing;
                transfers[i].DisplayName = DisplayName;
                _creationTransports.Add(transfers[i]);

                if (Diluent != null)
                {
                    diluents[i] = new FluidTransport();
                    diluents[i].Source = Diluent;
                    diluents[i].Target = standards[i];
                    diluents[i].DisplayName = DisplayName;
                    _creationTransports.Add(diluents[i]);
                }
            }

            // From the last standard back to the first: each standard is made with what is taken
            // from it plus its dead volume, at least MinimumAmountToCreate; the share of the previous
            // standard is that amount divided by the dilution ratio, the diluent adds the rest.
            int transferToNext = 0;
            for (int i = standards.Count - 1; i >= 1; i--)
            {
                int amount = Math.Max(MinimumAmountToCreate, UsedVolume(standards[i]) + transferToNext + standards[i].Well.DeadVolume);
                double ratio = standards[i].DilutionRatio > 0 ? standards[i].DilutionRatio : 1;
                int fromPrevious = (int)Math.Ceiling(amount / ratio);

                transfers[i].Volume = fromPrevious;
                if (diluents[i] != null)
                {
                    diluents[i].Volume = Math.Max(0, amount - fromPrevious);
                }
                transferToNext = fromPrevious;
            }

            foreach (FluidTransport transport in _creationTransports)
            {
                if (transport.Volume > 0)
                {
                    _area.Project.RegisterFluidTransport(transport);
                }
            }
        }

        /// <summary>
        /// Unregisters the transports that create the series.
        /// </summary>
        public virtual void UnregisterStandardCreationTransports()
        {
            if (_area != null && _area.Project != null)
            {
                foreach (FluidTransport transport in _creationTransports)
                {
                    _area.Project.UnregisterFluidTransport(transport);
                }
            }
            _creationTransports.Clear();
        }

        /// <summary>
        /// Volume taken from the standard by transports other than the creation of the series.
        /// </summary>
        private int UsedVolume(StandardContent standard)
        {
            return standard.FindFluidTransports(FluidTransportDirection.Outgoing)
                .Where(transport => !_creationTransports.Contains(transport))
                .Sum(transport => transport.Volume * transport.CountSingleTransportsForCurrentVolume);
        }

        #endregion

        #region ITransportSource Members

        /// <summary>
        /// The standards of the positions, in the order of the positions.
        /// </summary>
        public virtual ReadOnlyCollection<Content> ContentList
        {
            get
            {
                var result = new List<Content>();
                lock (_positions)
                {
                    foreach (Position position in _positions)
                    {
                        var well = position.Allocation as Well;
                        if (well != null && well.Content is StandardContent)
                        {
                            result.Add(well.Content);
                        }
                    }
                }
                return result.AsReadOnly();
            }
        }

        public string FunctionName
        {
            get { return ContentArea == null ? string.Empty : ContentArea.DisplayName; }
        }


        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            var clone = new StandardDefinition();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }

        public override void CopyTo(PositionGroup target)
        {
            base.CopyTo(target);
            var standard = target as StandardDefinition;
            standard.Id = Id;
            standard.IsPremade = IsPremade;
            standard.CountMixing = CountMixing;
            standard.DoChangeTips = DoChangeTips;
            standard.Diluent = Diluent;
            standard.MinimumAmountToCreate = MinimumAmountToCreate;
            standard.ConcentrationUnits = ConcentrationUnits;
        }

        #endregion
    }
}
