/*
 * Checks a Mix, either as a whole through Validate or one property at a time through
 * ValidateProperty. Both entry points first store the mix in _mix, because the private helpers
 * read it from there instead of taking it as a parameter. Validate runs the checks in a fixed
 * order, keeps each message that is not null and validates every component with its own
 * MixComponentValidator. It then registers the list on the project if asked to and returns it, or
 * null when nothing failed. ValidateProperty maps a property name to one helper and passes the
 * result to RegisterMessage. Project must be set first, since most checks read limits and other
 * mixes from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draviza.Piro.Domain.Validation
{
    public class MixValidator : ObjectValidatorBase
    {
        private Mix _mix;

        #region IValidator implementation
        public override List<ValidationMessage> Validate(ModelBase objectToValidate)
        {
            // If the object is not a Mix, the cast yields null and the DisplayName read below
            // throws.
            _mix = objectToValidate as Mix;
            DomainObject = _mix;

            // Earlier messages for this mix are removed before checking again, so messages from an
            // older run do not stay behind.
            if (ShouldUnregisterMessages == true)
                Project.UnregisterModelFromValidationMessages(_mix, false);

            List<ValidationMessage> messages = new List<ValidationMessage>();
            ValidationMessage vm = null;

            #region Name
            vm = ValidateName(_mix.DisplayName, objectToValidate);
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Diluent available
            // A mix with no components gets no diluent warning.
            if (_mix.Components.Count > 0)
            {
                vm = ValidateDiluentAvailable();
                if (vm != null)
                    messages.Add(vm);
            }
            #endregion

            #region Reagent only once
            vm = ValidateReagentsOnlyOnce();
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Reaction count
            vm = ValidateReactionCount(_mix.ReactionCount);
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Mixing at end
            vm = ValidateMixingAtEnd(_mix.CountMixingAtEnd);
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Volume per reaction
            vm = ValidateVolumePerReaction(_mix.VolumePerReaction);
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Total volume 
            vm = ValidateVolumeTotal(_mix.VolumeTotal);
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Predefined volume 
            // The base check compares the well's capacity with the content's volumes; a mix
            // without a well passes.
            vm = ValidateVolumeOfWellAndCreatedVolume(_mix.Well);
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Id
            vm = ValidateId(_mix.Id);
            if (vm != null)
                messages.Add(vm);
            #endregion

            #region Mix components
            foreach (MixComponent component in _mix.Components)
            {
                // Each component validator uses this validator's project and register setting. Its
                // returned messages are not added to the list, so they reach the project only
                // through its own registration.
                var mcv = new MixComponentValidator();
                mcv.ShouldRegisterMessages = this.ShouldRegisterMessages;
                mcv.Project = this.Project;
                mcv.Validate(component);
            }
            #endregion

            // Callers get null rather than an empty list when every check passes.
            if (messages.Count > 0)
            {
                if (ShouldRegisterMessages == true)
                    Project.RegisterValidationMessages(messages, _mix);

                return messages;
            }

            return null;
        }

        public override ValidationMessage ValidateProperty(string propertyName, object value, ModelBase modelObject)
        {
            _mix = modelObject as Mix;
            // Matching ignores case and surrounding spaces, e.g. " VolumeTotal " becomes
            // "volumetotal". A name that is not listed throws ArgumentException.
            propertyName = propertyName.Trim().ToLower();
            ValidationMessage vm = null;
            string field = "";

            switch (propertyName)
            {
                case "displayname":
                    vm = ValidateName((string)value, modelObject);
                    field = "DisplayName";
                    // The name must first be unique among mixes; only then is it checked against
                    // the other object types.
                    if (vm == null)
                    {
                        vm = ValidateDisplayNameBase(value, modelObject);
                    }
                    break;
                
                case "volumeperreaction":
                    vm = ValidateVolumePerReaction(value);
                    field = "VolumePerReaction";
                    break;
                case "volumetotal":
                    vm = ValidateVolumeTotal(value);
                    field = "VolumeTotal";
                    break;
                case "reactioncount":
                    vm = ValidateReactionCount(value);
                    field = "ReactionCount";
                    break;
                case "transportlosscompensation":
                    vm = ValidateTransportLossCompensation(value);
                    field = "ValidateTransportLossCompensation";
                    break;
                case "countmixingatend":
                    vm = ValidateMixingAtEnd(value);
                    field = "CountMixingAtEnd";
                    break;
                case "id":
                    vm = ValidateId(value);
                    field = "Id";
                    break;

                default:
                    throw new ArgumentException("The handed over propertyName does not exist: " + propertyName);
            }

            // This runs even when vm is null: with unregistering on, a null result clears old
            // messages for the field.
            RegisterMessage(vm, field, _mix);
            return vm;
        }

        public override ValidationMessage ValidateName(string name, ModelBase modelToValidate)
        {
            // A null, empty or whitespace-only name is an error.
            if (name == null || name.Trim() == "")
            {
                return new ValidationMessage(Notification.Mix_InvalidName, NotificationType.Error, modelToValidate, "DisplayName");
            }
            else
            {
                // The name is compared with every mix in the mix area except the one whose
                // ObjectId matches the model, ignoring case, so "Mix A" clashes with "mix a". With
                // a null model every mix is compared; with no mix area the name passes.
                MixArea mixArea = Project.FindFunctionalArea<MixArea>();

                if (mixArea != null)
                {
                    foreach (var mix in mixArea.ContentList)
                    {
                        if (modelToValidate == null || mix.ObjectId != modelToValidate.ObjectId)
                        {
                            if (mix.DisplayName.ToLower() == name.ToLower())
                            {
                                return new ValidationMessage(Notification.NameNotUnique, NotificationType.Error, modelToValidate, "DisplayName");
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion

        #region private methods
        private ValidationMessage ValidateDiluentAvailable()
        {
            // A mix with predefined volume detection needs no diluent.
            if (_mix.VolumeDetection == MixVolumeDetection.Predefined)
                return null;

            // Counts components whose source is a Diluent; none gives a warning, not an error.
            var diluentCount = (from c in _mix.Components
                                where c.Source as Diluent != null
                                select c).Count();

            if (diluentCount == 0)
                return new ValidationMessage(Notification.Mix_NoDiluent, NotificationType.Warning, _mix);

            return null;
        }

        private ValidationMessage ValidateReagentsOnlyOnce()
        {
            List<Reagent> reagentsFound = new List<Reagent>();
            // Only reagent sources are tracked, and List.Contains (the Equals of Reagent) decides
            // what counts as a repeat. The first repeat returns an error at once.
            foreach (MixComponent component in _mix.Components)
            {
                if (component.Source as Reagent != null)
                {
                    if (reagentsFound.Contains(component.Source as Reagent))
                        return new ValidationMessage(Notification.Mix_ReagentMoreThanOnce, NotificationType.Error, _mix);

                    reagentsFound.Add(component.Source as Reagent);
                }
            }

            return null;
        }

        private ValidationMessage ValidateMixingAtEnd(object countMixAtEndObj)
        {
            if (countMixAtEndObj == null)
                return new ValidationMessage(Notification.Mix_InvalidMixAtEnd, NotificationType.Error, _mix, "CountMixAtEnd");

            int countMixAtEnd = 0;
            string countMixAtEndString = countMixAtEndObj.ToString();
            // Input is parsed from its ToString, so an int or a numeric string works, while "2.5"
            // or "abc" fails.
            bool isCountMixAtEndCorrect = int.TryParse(countMixAtEndString, out countMixAtEnd);

            if (!isCountMixAtEndCorrect || countMixAtEnd < 0)
                return new ValidationMessage(Notification.Mix_InvalidMixAtEnd, NotificationType.Error, _mix, "CountMixAtEnd");

            // Zero is allowed; the upper limit comes from the project, e.g. with MaxMixCount 10 a
            // value of 11 fails.
            if (countMixAtEnd > Project.MaxMixCount)
                return new ValidationMessage(Notification.MaxMixCountExceeded, NotificationType.Error, _mix, "CountMixAtEnd");
            return null;
        }

        private ValidationMessage ValidateReactionCount(object reactionCountObj)
        {
            if (reactionCountObj == null)
                return new ValidationMessage(Notification.Mix_InvalidReactionCount, NotificationType.Error, _mix, "ReactionCount");

            int reactionCount = 0;
            string reactionCountString = reactionCountObj.ToString();
            bool isReactionCountCorrect = int.TryParse(reactionCountString, out reactionCount);

            // At least one reaction is needed, so 0 fails.
            if (!isReactionCountCorrect || reactionCount <= 0)
                return new ValidationMessage(Notification.Mix_InvalidReactionCount, NotificationType.Error, _mix, "ReactionCount");

            return null;
        }

        private ValidationMessage ValidateTransportLossCompensation(object transportLossCompensationObj)
        {
            if (transportLossCompensationObj == null)
                return new ValidationMessage(Notification.Mix_InvalidTransportLossCompensation, NotificationType.Error, _mix, "TransportLossCompensation");

            int transportLossCompensation = 0;
            string transportLossCompensationString = transportLossCompensationObj.ToString();
            bool isTransportLossCompensationCorrect = int.TryParse(transportLossCompensationString, out transportLossCompensation);

            // Any whole number from 0 up passes; there is no upper limit.
            if (!isTransportLossCompensationCorrect|| transportLossCompensation < 0)
                return new ValidationMessage(Notification.Mix_InvalidTransportLossCompensation, NotificationType.Error, _mix, "TransportLossCompensation");


            return null;
        }

        private ValidationMessage ValidateVolumePerReaction(object volumeObj)
        {
            if (volumeObj == null)
                return new ValidationMessage(Notification.Mix_InvalidVolumePerReaction, NotificationType.Error, _mix, "VolumePerReaction");

            int volume = 0;
            // As in the count validators, a null volume yields a validation message.
            string volumeString = volumeObj.ToString();
            bool isVolumeCorrect = int.TryParse(volumeString, out volume);

            if (!isVolumeCorrect || volume <= 0)
                return new ValidationMessage(Notification.Mix_InvalidVolumePerReaction, NotificationType.Error, _mix, "VolumePerReaction");

            // Beyond the positive check, the volume is capped by the project's MaxVolumeInput.
            if (volume > Project.MaxVolumeInput)
                return new ValidationMessage(Notification.MaxInputVolumeExceeded, NotificationType.Error, _mix, "VolumePerReaction");

            // With several components, no diluent and no predefined volume, the volume must equal
            // the sum of component volumes exactly: components of 5 and 5 need 10, and 12 gives an
            // error.
            if ((_mix.Components.Count > 1) && (!_mix.HasDiluent()) &&
                    (_mix.VolumeDetection != MixVolumeDetection.Predefined) &&
                    (_mix.TotalComponentVolumeWithoutDiluent != volume))
            {
                return new ValidationMessage(Notification.Mix_VolumePerReactionNotEqualComponentVolumes, NotificationType.Error, _mix, "VolumePerReaction");
            }
            else if (_mix.Components.Count == 1 &&
                    (!_mix.HasDiluent()) &&
                    (_mix.VolumeDetection != MixVolumeDetection.Predefined))
            {
                // Special case: singular component gets rounded and TesteridVolume != objectVolume
                return null;
            }

            // Starts as true, so a predefined mix or one with no components passes this last
            // check.
            bool isVolumePerReactionGood = true;
            if ((_mix.VolumeDetection != MixVolumeDetection.Predefined) && (_mix.Components.Count > 0))
            {
                // TotalComponentVolume is read after the candidate is written into the mix. The
                // stored value is restored right after, so validating does not change the mix.
                int savedVolumePerReaction = _mix.VolumePerReaction;
                _mix.VolumePerReaction = volume;

                // Passes only when the volume equals the full component total and is at least the
                // total without diluent, e.g. 20 with a total of 20 and 15 without diluent passes.
                isVolumePerReactionGood = ((volume == _mix.TotalComponentVolume) &&
                                            (volume >= _mix.TotalComponentVolumeWithoutDiluent));

                _mix.VolumePerReaction = savedVolumePerReaction;
            }

            if (!isVolumePerReactionGood)
            {
                return new ValidationMessage(Notification.Mix_VolumePerReactionLowerThanComponentVolumes, NotificationType.Error, _mix, "VolumePerReaction");
            }
            
            return null;
        }

        private ValidationMessage ValidateVolumeTotal(object volumeObj)
        {
            int volume = 0;
            string volumeString = volumeObj.ToString();
            // Same parsing as the other checks; only a positive whole number passes, and there is
            // no upper limit.
            bool isVolumeCorrect = int.TryParse(volumeString, out volume);

            if (!isVolumeCorrect || volume <= 0)
                return new ValidationMessage(Notification.Mix_InvalidVolumeTotal, NotificationType.Error, _mix, "VolumeTotal");

            return null;
        }

        private ValidationMessage ValidateId(Object id)
        {
            // A null or blank Id is accepted, so the Id is optional.
            if (id == null || (id as String).Trim() == "")
                return null;

            String idString = Convert.ToString(id);

            // Ids longer than 255 characters are rejected, e.g. one of 256.
            if (idString.Length > 255)
              return new ValidationMessage(Notification.StringTooLong, NotificationType.Error, _mix, "Id");

            // Whether the Id is already taken is decided by the project's IsUniqueId.
            if (Project.IsUniqueId(_mix, idString))
                return null;

            return new ValidationMessage(Notification.IdNotUnique, NotificationType.Error, _mix, "Id");
        }

        #endregion
    }
}
