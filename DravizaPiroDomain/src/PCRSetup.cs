/*
 * Configures a PCR project. The constructor names the content types that may be multidispensed,
 * the rule properties supply PCR-specific rule objects for adding and removing plates and
 * functional areas, and AllExistingFunctionalAreas lists every area type this setup offers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Represents a PCR setup, which is equal to the configuration of all working units of the Robot.
    /// Also knows of the existing plates.
    /// Is serializable, so a current setup can be saved and reloaded afterwards.
    /// </summary>
    [Serializable]
    public class PCRSetup : Project
    {
        public PCRSetup()
        {
            // Seven content types are registered in the project's multidispensing list here.
            this._multidispensingContentTypeList.Add(typeof(Mix));
            this._multidispensingContentTypeList.Add(typeof(Diluent));
            this._multidispensingContentTypeList.Add(typeof(Sample));
            this._multidispensingContentTypeList.Add(typeof(Reagent));
            this._multidispensingContentTypeList.Add(typeof(DilutionContent));
            this._multidispensingContentTypeList.Add(typeof(NormalizationContent));
            this._multidispensingContentTypeList.Add(typeof(StandardContent));
        }

        public override IAddPlateRules AddPlateRules
        {
            // Each access builds a new rules object, so no rule state carries over between calls;
            // the other three rule properties behave the same way.
            get { return new PCRAddPlateRules(); }
        }

        public override IRemovePlateRules RemovePlateRules
        {
            get { return new PCRRemovePlateRules(); }
        }

        public override IAddFunctionalAreaRules AddFunctionalAreaRules
        {
            get { return new PCRAddFunctionalAreaRules(); }
        }

        public override IRemoveFunctionalAreaRules RemoveFunctionalAreaRules
        {
            get { return new PCRRemoveFunctionalAreaRules(); }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<FunctionalArea> AllExistingFunctionalAreas
        {
            get
            {
                // Every call returns twelve newly constructed areas, which are new objects
                // distinct from any area already placed in this project; a StorageArea among them,
                // for example, gets a new ObjectId each time.
                List<FunctionalArea> result = new List<FunctionalArea>()
                {
                    new TipArea(),
                    new WasteArea(),
                    new ReagentsArea(),
                    new MixArea(),
                    new DiluentArea(),
                    new SampleArea(),
                    new ReactionArea(),
                    new NormalizationArea(),
                    new DilutionArea(),
                    new StandardArea(),
                    new ReservedArea(),
                    new StorageArea()
                };

                return result.AsReadOnly();
            }
        }

        public override object Clone()
        {
            // The copy starts from a new setup, so its constructor fills the multidispensing list
            // before CopyTo transfers this project's state.
            PCRSetup res = new PCRSetup();
            this.CopyTo(res);
            return res;
        }
    }
}
