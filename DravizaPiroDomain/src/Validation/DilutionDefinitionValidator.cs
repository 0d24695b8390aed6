/*
 * Checks dilution definitions in two ways: Validate runs the base DilutionBaseValidator checks on
 * the whole object, adds a check of the "sample:diluent" ratio string and registers the messages
 * with the project, while ValidateProperty checks one edited value, picked by its lower-cased
 * property name. The ratio check rejects malformed text, zero parts and values too large for an
 * int, then splits TotalUsableVolume by the ratio and requires both the sample share and the
 * diluent share to reach 1000. The private helpers and the filtered-samples override read
 * _dilutionBase, which Validate assigns before it calls any of them.
 */
using System.Collections.Generic;
using Draviza.Piro.Domain;
using System;
using System.Text.RegularExpressions;
using Draviza.Common;

namespace Draviza.Piro.Domain.Validation
{
	public class DilutionDefinitionValidator : DilutionBaseValidator
	{
		public override List<ValidationMessage> Validate(ModelBase objectToValidate)
		{
			// Cast
			_dilutionBase = objectToValidate as DilutionDefinition;
			// The field and this local come from the same cast: the field feeds the helper
			// methods, and the local is used for the reads and registration here.
			DilutionDefinition dilutionDefinition = objectToValidate as DilutionDefinition;

			// (Re-)Register messages (clears all messages and inits message working queue)
			if (this.ShouldUnregisterMessages)
			{
				this.Project.UnregisterModelFromValidationMessages(this._dilutionBase, false);
			}

			List<ValidationMessage> newValidationMessages = base.Validate(objectToValidate);

			// The base may report nothing as null, so an empty list is made to collect this
			// class's own messages.
			if (newValidationMessages == null)
			{
				newValidationMessages = new List<ValidationMessage>();
			}

			ValidationMessage newMessage = null;

			// A null ratio is skipped, so no ratio message is produced for it on this path.
			if (dilutionDefinition.HumanReadableDilutionRatio != null)
			{
				newMessage = this.ValidateHumanReadableDilutionRatio(dilutionDefinition.HumanReadableDilutionRatio);
				if (newMessage != null)
				{
					newValidationMessages.Add(newMessage);
				}
			}

			// When there are no messages, nothing is registered and callers get null rather than
			// an empty list.
			if (newValidationMessages.Count > 0)
			{
				// (De-)Register messages (releases message working queue)
				if (this.ShouldRegisterMessages)
				{
					this.Project.RegisterValidationMessages(newValidationMessages, dilutionDefinition);
				}

				return newValidationMessages;
			}
			else
			{
				return null;
			}
		}

		public override ValidationMessage ValidateProperty(string propertyName, object value, ModelBase modelObject)
		{
			// The name is trimmed and lower-cased so that the switch labels match whatever casing
			// the caller uses; the base receives the same normalized name.
			propertyName = propertyName.Trim().ToLower();

			ValidationMessage newMessage = null;

			newMessage = base.ValidateProperty(propertyName, value, modelObject);
			if (newMessage != null)
			{
				return newMessage;
			}

			switch (propertyName)
			{
				case "dilutionratio":
					newMessage = this.ValidateHumanReadableDilutionRatio(value.ToString());
					break;

				case "samplevolume":
					// Sample and diluent volumes both use MINIMUM_SAMPLE_VOLUME (1000) as their
					// lower bound.
					if (!ValidateIntegerField(value, MINIMUM_SAMPLE_VOLUME, int.MaxValue))
					{
						newMessage = new ValidationMessage(Notification.InvalidVolumeWithDefinedMinimum, NotificationType.Error, modelObject, "SampleVolume");
					}
					break;

				case "diluentvolume":
					if (!ValidateIntegerField(value, MINIMUM_SAMPLE_VOLUME, int.MaxValue))
					{
						newMessage = new ValidationMessage(Notification.InvalidVolumeWithDefinedMinimum, NotificationType.Error, modelObject, "DiluentVolume");
					}
					break;

				case "totalusablevolume":
					if (!ValidateIntegerField(value, MINIMUM_SAMPLE_VOLUME, int.MaxValue))
					{
						newMessage = new ValidationMessage(Notification.InvalidVolumeWithDefinedMinimum, NotificationType.Error, modelObject, "TotalUsableVolume");
					}

					// Calculate minimum volume if possible
					if (newMessage == null && modelObject is DilutionDefinition)
					{
						// This runs only after the integer range check has passed, so the value
						// converts to an int.
						var newVolume = Convert.ToInt32(value);
						var dilutionDefinition = modelObject as DilutionDefinition;
						// A missing or invalid ratio gives no volume result here; the ratio
						// check reports it.
						var minimumVolumeNotification = ValidateSampleAndDiluentVolumeMinimum(dilutionDefinition.HumanReadableDilutionRatio, newVolume);

						// The new total is checked against the stored ratio: code 1 means the
						// sample share falls below 1000 and code 2 means the diluent share does,
						// and either message is attached to _dilutionBase.
						if (minimumVolumeNotification == 1)
						{
							newMessage = new ValidationMessage(Notification.InvalidVolumeEntered_SampleVolumeWillBeTooLow,
															   NotificationType.Error, this._dilutionBase as DilutionDefinition, "TotalUsableVolume");
						}
						if (minimumVolumeNotification == 2)
						{
							newMessage = new ValidationMessage(Notification.InvalidVolumeEntered_DiluentVolumeWillBeTooLow,
															   NotificationType.Error, this._dilutionBase as DilutionDefinition, "TotalUsableVolume");
						}
					}
					break;

				case "triggerconcentrationlevel":
					// Any double from zero upward is accepted.
					if (!ValidateDoubleField(value, 0, double.MaxValue))
					{
						newMessage = new ValidationMessage(Notification.InvalidConcentration_NonNegative, NotificationType.Error, modelObject, "TriggerConcentrationLevel");
					}
					break;
			}
			return newMessage;
		}

		/// <summary>
		/// Validates if samples or solutions are filtered out due to invalid concentration.
		/// </summary>
		/// <returns>A validation messsage.</returns>
		protected override ValidationMessage ValidateSamplesFilteredOutDueInvalidConcentrations()
		{
			// The first filtered-out sample in the group gives the warning; if there is none,
			// samples without a concentration give the same warning.
			foreach (Sample s in this._dilutionBase.SampleGroup.ContentList)
			{
				if (s != null && this._dilutionBase.IsSampleFilteredOut(s))
				{
					return new ValidationMessage(SAMPLES_FILTERED_OUT, NotificationType.Warning, this._dilutionBase, "");
				}
			}

            if (this._dilutionBase.HasSourceSamplesWithoutConcentration)
			{
				return new ValidationMessage(SAMPLES_FILTERED_OUT, NotificationType.Warning, this._dilutionBase, "");
			}

			return null;
		}

		/// <summary>
		/// Validates the dilution ratio (HumanReadableDilutionRatio) against regular expressions
		/// and the minimum volume.
		/// </summary>
		/// <param name="humanReadableDilutionRatio">The human readable dilution ratio.</param>
		/// <returns>A validation message.</returns>
		private ValidationMessage ValidateHumanReadableDilutionRatio(string humanReadableDilutionRatio)
		{
			// Validate DilutionRatio with regexp
			var regExp = new Regex("^\\d+:\\d+$");
			// Only digits, a colon and digits are accepted, with no spaces or decimals: "1:4"
			// passes and "1.5:3" fails.
			if (!regExp.IsMatch(humanReadableDilutionRatio))
			{
				return new ValidationMessage(Notification.InvalidHumanReadableDilutionRatio, NotificationType.Error,
											 this._dilutionBase as DilutionDefinition, "HumanReadableDilutionRatio");
			}

			// Check if one value is zero
			var ratios = humanReadableDilutionRatio.Split(':');
			// The parts are compared with the exact string "0".
			if (ratios[0] == "0" || ratios[1] == "0")
			{
				return new ValidationMessage(Notification.InvalidHumanReadableDilutionRatio_NoZeroAllowed,
											 NotificationType.Error, this._dilutionBase as DilutionDefinition, "HumanReadableDilutionRatio");

			}

			// Check if the minimum volume is ok for both samples and diluents
			var totalVolume = (this._dilutionBase as DilutionDefinition).TotalUsableVolume;
			int sampleRatio = 1;
			int diluentRatio = 1;
			try
			{
				// The digits-only pattern means conversion can fail only through overflow, so
				// "3000000000:1" yields Int32ValueTooBig.
				sampleRatio = Convert.ToInt32(ratios[0]);
				diluentRatio = Convert.ToInt32(ratios[1]);
			}
			catch (OverflowException)
			{
				return new ValidationMessage(Notification.Int32ValueTooBig, NotificationType.Error,
											this._dilutionBase as DilutionDefinition, "HumanReadableDilutionRatio");
			}
			// For example, ratio 1:4 with a total of 4000 gives 5 parts of 800, so the sample
			// share is 800, below 1000, and the result is 1; with a total of 10000 the shares are
			// 2000 and 8000, and the result is 0.
			var minimumVolumeNotification = ValidateSampleAndDiluentVolumeMinimum(sampleRatio, diluentRatio, totalVolume);
			if (minimumVolumeNotification == 1)
			{
				return new ValidationMessage(Notification.InvalidHumanReadableDilutionRatio_SampleVolumeWillBeTooLow,
											NotificationType.Error, this._dilutionBase as DilutionDefinition, "HumanReadableDilutionRatio");
			}
			if (minimumVolumeNotification == 2)
			{
				return new ValidationMessage(Notification.InvalidHumanReadableDilutionRatio_DiluentVolumeWillBeTooLow,
										    NotificationType.Error, this._dilutionBase as DilutionDefinition, "HumanReadableDilutionRatio");
			}
			return null;
		}

		/// <summary>
		/// Both minimums apply in the same unit as TotalUsableVolume.
		/// </summary>
		protected const int MINIMUM_SAMPLE_VOLUME = 1000;
		protected const int MINIMUM_DILUENT_VOLUME = 1000;

		/// <summary>
		/// Returns 0 for a null, malformed or unparsable ratio, so a bad ratio never produces a
		/// volume message here.
		/// </summary>
		private static int ValidateSampleAndDiluentVolumeMinimum(string humanReadableDilutionRatio, int totalVolume)
		{
			if (humanReadableDilutionRatio == null || !Regex.IsMatch(humanReadableDilutionRatio, "^\\d+:\\d+$"))
			{
				return 0;
			}
			var ratios = humanReadableDilutionRatio.Split(':');
			int sampleRatio, diluentRatio;
			if (!int.TryParse(ratios[0], out sampleRatio) || !int.TryParse(ratios[1], out diluentRatio))
			{
				return 0;
			}
			return ValidateSampleAndDiluentVolumeMinimum(sampleRatio, diluentRatio, totalVolume);
		}

		/// <summary>
		/// The volume per part is scaled by sampleRatio to give the sample share, and dividing by
		/// 10 and then multiplying by 10 leaves it unchanged apart from floating-point rounding;
		/// the diluent share is the remainder. Because the sample share is checked first, the
		/// result is 1 when both shares are low. For example, 3:1 with 3000 gives 750 per part, a
		/// sample share of 2250 and a diluent share of 750, so the result is 2.
		/// </summary>
		private static int ValidateSampleAndDiluentVolumeMinimum(int sampleRatio, int diluentRatio, int totalVolume)
		{
			long parts = sampleRatio + diluentRatio;
			double sampleVolume = (double)totalVolume / parts;
			double sampleVolumeTmp = (sampleVolume * sampleRatio) / 10;
			sampleVolumeTmp *= 10;

			double dilutionVolume = (double)totalVolume - sampleVolumeTmp;

			if (sampleVolumeTmp < MINIMUM_SAMPLE_VOLUME)
			{
				return 1;
			}
			if (dilutionVolume < MINIMUM_DILUENT_VOLUME)
			{
				return 2;
			}
			return 0;
		}
	}
}
