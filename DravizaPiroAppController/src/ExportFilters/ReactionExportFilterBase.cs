/*
 * Collects the current project's reactions into export rows and hands them to a writer that each
 * subclass supplies. Export walks the reaction area and keeps the reactions that have sample
 * content. When IsFilterOnProcessedSamplesOnly is set, it also drops reactions whose sample well
 * appears in a skip-aspiration or skip-dispension robot event, as decided by
 * ShouldSkipReactionContent. Subclasses supply the writer, name, image, settings dialog and
 * settings persistence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Draviza.Piro.AppController.ExportFilters.Exceptions;
using Draviza.Piro.AppController.ExportFilters.Interfaces;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Services.BrandingService;
using System.ComponentModel.Composition;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.AppController.ExportFilters
{
	public abstract class ReactionExportFilterBase : IReactionExportFilter
	{
		#region fields
		/// <summary>
		/// private field of the application controller, which grants access to the project and functional areas
		/// </summary>
		protected IApplicationController _applicationController;

		/// <summary>
		/// A fixed culture makes the concentration text use a period as the decimal separator
		/// whatever the machine's culture is.
		/// </summary>
		protected CultureInfo _enCulture = new CultureInfo("en-us");

		/// <summary>
		/// When false, every reaction with sample content is exported; when true,
		/// ShouldSkipReactionContent also filters them.
		/// </summary>
		public bool IsFilterOnProcessedSamplesOnly
		{
			get;
			set;
		}
		#endregion
		#region public methods
		public virtual void Export()
		{
			try
			{
				ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
				List<ReactionExport> exportReactions = new List<ReactionExport>();

				// With no reaction area the list stays empty and is still passed to the writer
				// below.
				if (reactionArea != null)
				{
					foreach (ReactionContent reaction in reactionArea.ContentList)
					{
						if (reaction.SampleContent != null)
						{
							// The || short-circuits, so the event scan only runs when the flag is
							// set.
							if (!IsFilterOnProcessedSamplesOnly || !(ShouldSkipReactionContent(reaction)))
							{
								ReactionExport export = new ReactionExport();
								export.Well = reaction.PositionName;
								export.Coordinate = reaction.Well.Position.DisplayCoordinate;
								export.ReactionDefinition = reaction.Definition;
								export.SampleName = reaction.SampleName;
								export.SampleID = reaction.SampleID;
								// Always two decimals in en-us, so a concentration of 3.14159
								// becomes "3.14" and 2 becomes "2.00".
								export.Concentration = reaction.Concentration.ToString("0.00", _enCulture);
								export.ReactionContent = reaction;
								exportReactions.Add(export);
							}
						}
					}
				}
				ExportWriter.Write(exportReactions);
			}
			catch (IOException)
			{
				// I/O failures reach the caller unchanged; any other failure, including one thrown
				// by the writer, is wrapped below.
				throw;
			}
			catch (Exception ex)
			{
				throw new ReactionExportFilterException("Unable to export reactions.", ex);
			}
		}

		/// <summary>
		/// Expects reactionContent.SampleContent to be non-null, as Export guarantees before
		/// calling. It returns true on the first skip-aspiration event whose SourceWell equals the
		/// sample's well, otherwise it checks skip-dispension events the same way, and it returns
		/// false if neither matches.
		/// </summary>
		public bool ShouldSkipReactionContent(ReactionContent reactionContent)
		{
			var robotExecutionEvents = _applicationController.GetCurrentProject().RobotExecutionEvents;
			var sampleContent = reactionContent.SampleContent;

			bool skipEventsContainContentTransferEvents = robotExecutionEvents
			.Where(el => el is RobotNotificationSkipAspirationEvent
				&& (el as RobotNotificationSkipAspirationEvent).SourceWell == sampleContent.Well)
			.Any();

			if (skipEventsContainContentTransferEvents)
			{
				return true;
			}

			skipEventsContainContentTransferEvents = robotExecutionEvents
				.Where(el => el is RobotNotificationSkipDispensionEvent
					&& (el as RobotNotificationSkipDispensionEvent).SourceWell == sampleContent.Well)
				.Any();

			if (skipEventsContainContentTransferEvents)
			{
				return true;
			}

			//no skip events found
			return false;
		}
		#endregion

		#region IExportFilter Members

		public abstract IReactionExportWriter ExportWriter
		{
			set;
			get;
		}

		public abstract string FilterName
		{
			get;
		}

		public abstract string ImageSource
		{
			get;
		}

		public abstract void ShowDialog(object owner);

		public abstract void SaveSettings();

		public abstract void LoadSettings();

		public abstract ExportFilterType FilterType { get; }

		public abstract bool ShouldExportReactionMatrix { get; }
		#endregion
	}
}
