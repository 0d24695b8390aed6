using System.Collections.Generic;
using System.Linq;
using Draviza.Common;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.Domain.Validation
{
	/// <summary>
	/// Validator class for reaction components (which is used for the reaction composition).
	/// </summary>
	public class ReactionComponentValidator : ObjectValidatorBase
	{
		public override List<ValidationMessage> Validate(ModelBase objectToValidate)
		{
			// This expects a ReactionComponent. A null cast makes the property reads below throw.
			ReactionComponent preComponent = objectToValidate as ReactionComponent;
			// The component is kept in a field because the helper methods read it instead of
			// taking it as a parameter.
			_component = preComponent;

			if (this.ShouldUnregisterMessages)
			{
				this.Project.UnregisterModelFromValidationMessages(_component, false);
			}

			var newValidationMessages = new List<ValidationMessage>();

			ValidationMessage newMessage = this.ValidateVolume(preComponent.Volume);
			if (newMessage != null)
			{
				newValidationMessages.Add(newMessage);
			}

			newMessage = this.ValidateMixingAtAspiration(preComponent.CountMixingAtAspiration);
			if (newMessage != null)
			{
				newValidationMessages.Add(newMessage);
			}

			newMessage = this.ValidateMixingAtDispension(preComponent.CountMixingAtDispension);
			if (newMessage != null)
			{
				newValidationMessages.Add(newMessage);
			}

			// This check also runs inside ValidateVolume when the volume is valid, so a mix
			// mismatch can be reported twice.
			newMessage = this.ValidateMixPerReactionBasedOnDefaultMixPerReaction(preComponent.Volume);
			if (newMessage != null)
			{
				newValidationMessages.Add(newMessage);
			}

			newMessage = this.ValidateSampleGroupSampleCountReactionPositionRelation();
			if (newMessage != null)
			{
				newValidationMessages.Add(newMessage);
			}

			// Null, not an empty list, means nothing is wrong, and then nothing is registered.
			if (newValidationMessages.Count == 0)
			{
				return null;
			}
			else
			{
				if (this.ShouldRegisterMessages)
				{
					this.Project.RegisterValidationMessages(newValidationMessages, _component);
				}
				return newValidationMessages;
			}
		}

		public override ValidationMessage ValidateProperty(string propertyName, object value, ModelBase objectToValidate)
		{
			_component = objectToValidate as ReactionComponent;
			ValidationMessage newMessage = null;

			// Names are lower-cased, so matching ignores case. Unknown names throw.
			propertyName = propertyName.ToLower();
			string propertyNameNotified = "";
			switch (propertyName)
			{
				case "volume":
					newMessage = this.ValidateVolume(value);
					propertyNameNotified = "Volume";
					break;
				case "countmixataspiration":
					newMessage = this.ValidateMixingAtAspiration(value);
					propertyNameNotified = "CountMixAtAspiration";
					break;
				case "countmixatdispension":
					newMessage = this.ValidateMixingAtDispension(value);
					propertyNameNotified = "CountMixAtDispension";
					break;
				default:
					throw new System.ArgumentException("The handed over propertyName does not exist.");
			}

			// The message is registered even when it is null, presumably so an earlier message for
			// the property can be cleared.
			this.RegisterMessage(newMessage, propertyNameNotified, _component);

			return newMessage;
		}

		private ReactionComponent _component;

		/// <summary>
		/// Validates the volume.
		/// </summary>
		/// <param name="volumeObj">The volume property.</param>
		/// <returns>A validation message which contains the information about the current state.</returns>
		private ValidationMessage ValidateVolume(object volumeObj)
		{
			ValidationMessage newMessage = null;

			// The value is parsed from its text, so any object whose text is a whole number
			// passes. A null value throws.
			string volume = volumeObj.ToString();
			int _iVolume = 0;
			bool isValid = int.TryParse(volume, out _iVolume);
			// Negative numbers and text that is not a number get the invalid message. Zero gets
			// its own message.
			if (!isValid || _iVolume < 0)
			{
				newMessage = new ValidationMessage(Notification.ReactionComponent_InvalidVolume, NotificationType.Error,
												   _component, "Volume");
			}
			else
			{
				if (_iVolume == 0)
				{
					newMessage = new ValidationMessage(Notification.ReactionComponent_NoVolume, NotificationType.Error,
													   _component, "Volume");
				}
				else
				{
					// Above 100000000, this returns at once and skips the mix check.
					if (_iVolume > Project.MaxVolumeInput)
					{
						return new ValidationMessage(Notification.MaxInputVolumeExceeded,
												NotificationType.Error,
												_component, "Volume");
					}
				}
			}

			// No errors found => check for volume
			if (newMessage == null)
			{
				// The mix-volume warning only shows when no volume error was found.
				newMessage = ValidateMixPerReactionBasedOnDefaultMixPerReaction(_iVolume);
			}
			return newMessage;
		}

		/// <summary>
		/// Validates the mix at aspiration count.
		/// </summary>
		/// <param name="countMixAtAspirationObject">The count mix at aspiration object.</param>
		/// <returns>A validation message which contains the information about the current state.</returns>
		private ValidationMessage ValidateMixingAtAspiration(object countMixAtAspirationObject)
		{
			ValidationMessage newMessage = null;
			string countMixAtAspiration = countMixAtAspirationObject.ToString();
			int _countMixAtAspirationVolume = 0;
			bool isValid = int.TryParse(countMixAtAspiration, out _countMixAtAspirationVolume);

			if (!isValid || _countMixAtAspirationVolume < 0)
			{
				newMessage = new ValidationMessage(Notification.ReactionComponent_InvalidMixingAtAspiration,
												   NotificationType.Error, _component, "CountMixAtAspiration");
			}
			// A value that fails to parse leaves 0 here. A value above 100 replaces the
			// invalid-input message.
			if (_countMixAtAspirationVolume > Project.MaxMixCount)
			{
				return new ValidationMessage(Notification.MaxMixCountExceeded,
										NotificationType.Error,
										_component, "CountMixAtAspiration");
			}
			return newMessage;
		}

		/// <summary>
		/// Validates the mix at dispension count.
		/// </summary>
		/// <param name="countMixAtDispensionObject">The count mix at dispension object.</param>
		/// <returns>A validation message which contains the information about the current state.</returns>
		private ValidationMessage ValidateMixingAtDispension(object countMixAtDispensionObject)
		{
			ValidationMessage newMessage = null;

			string countMixAtDispension = countMixAtDispensionObject.ToString();
			int _countMixAtDispensionVolume = 0;
			bool isValid = int.TryParse(countMixAtDispension, out _countMixAtDispensionVolume);

			if (!isValid || _countMixAtDispensionVolume < 0)
			{
				newMessage = new ValidationMessage(Notification.ReactionComponent_InvalidMixingAtDispension,
												   NotificationType.Error, _component, "CountMixAtDispension");
			}
			// Same rule as for aspiration, with a maximum of 100 mixes.
			if (_countMixAtDispensionVolume > Project.MaxMixCount)
			{
				return new ValidationMessage(Notification.MaxMixCountExceeded,
										NotificationType.Error, _component, "CountMixAtDispension");
			}
			return newMessage;
		}

		/// <summary>
		/// Validates the mix volume per reaction (Volume value) based on its default value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A validation message which contains the information about the current state.</returns>
		private ValidationMessage ValidateMixPerReactionBasedOnDefaultMixPerReaction(int value)
		{
			// First, if we have a mix as a component, set its volume rleated validation message
			if (_component.Source is Mix)
			{
				Mix mix = _component.Source as Mix;
				// A mix volume that differs from the mix's default only warns, so position mode
				// can still go on.
				if (mix.VolumePerReaction != value)
				{
					//This needs to be overridable to be able to cotinue with positionmode.
					return new ValidationMessage(Notification.ReactionComponent_MixVolumeDefaultMismatch,
												 NotificationType.Warning, _component, "Volume");
				}
			}
			return null;
		}

		/// <summary>
		/// Checks the sample group sample count reaction position relation.
		/// </summary>
		/// <returns>A validation message which contains the information about the current state.</returns>
		private ValidationMessage ValidateSampleGroupSampleCountReactionPositionRelation()
		{
			// Only position-group sources have a sample count to compare.
			if (!(_component.Source is PositionGroup))
			{
				return null;
			}

			ReactionDefinition reaction = _component.Definition;			
			ReactionArea reactionArea = this.Project.FindFunctionalArea<ReactionArea>();
			if (reactionArea == null)
			{
				return null;
			}

			PositionGroup positionGroup = _component.Source as PositionGroup;
			int sampleCount = positionGroup.Positions.Count;
			if (positionGroup is DilutionBase)
			{
				// Dilutions count their content items rather than their positions.
				sampleCount = (positionGroup as DilutionBase).ContentList.Count;
			}
			
			// This is an error when there are more samples than the reaction has positions to hold
			// them.
			if (sampleCount > reaction.Positions.Count)
			{
				return new ValidationMessage(Notification.ReactionComponent_SampleGroupReactionPositionMismatch, NotificationType.Error,
											 _component, "SampleGroupPositionCountValidation");
			}

			return null;
		}
	}
}
