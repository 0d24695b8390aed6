/*
 * Keeps an identifier and a list of PumpCapacityFormula objects that holds no duplicates. Callers
 * change the list only through the add and remove methods, and read it through a read-only wrapper
 * over the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draviza.Piro.AppController.Services.PlateRepository.VolumeCorrection
{
    public class FormulaGroup
    {

        string _identifier;
        List<PumpCapacityFormula> _pumpCapacityFormulas = new List<PumpCapacityFormula>();

        public FormulaGroup()
        {
        }

        public FormulaGroup(string identifier)
        {
            _identifier = identifier;
        }

        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        public void AddPumpCapacityFormula(PumpCapacityFormula formula)
        {
            // Contains compares with the formula's Equals, so adding a formula that is already
            // present leaves the list unchanged.
            if (!_pumpCapacityFormulas.Contains(formula))
                _pumpCapacityFormulas.Add(formula);
        }

        public void RemovePumpCapacityFormula(PumpCapacityFormula formula)
        {
            if (_pumpCapacityFormulas.Contains(formula))
                _pumpCapacityFormulas.Remove(formula);
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<PumpCapacityFormula> PumpCapacityFormulas
        {
            // AsReadOnly wraps the live list instead of copying it, so a collection obtained
            // earlier shows later adds and removes.
            get { return _pumpCapacityFormulas.AsReadOnly(); }
        }

    }
}
