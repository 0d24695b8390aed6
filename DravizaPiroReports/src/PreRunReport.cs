/*
 * Builds a printable pre-run report for the current project from a C1Report layout stored in an
 * XML definition file next to the executing assembly. CreateReport loads the main report, then
 * each section method fills one subreport: it builds a typed data set table from the project
 * (plates, the positions of one functional area, or generated transport commands), formats
 * multi-line cell text, and binds that table as the recordset of a subreport loaded from the same
 * XML document. Each section also replaces the subreport's label texts with module texts looked up
 * by field name. Every section reads the project through the imported application controller.
 * Report and PreRunReportDocument only have a value after CreateReport has run.
 */
using System;
using System.Collections.ObjectModel;
using C1.Win.C1Report;
using System.ComponentModel.Composition;
using Draviza.Piro.Reports.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Drawing.Printing;
using Draviza.Common.Texts;
using System.ComponentModel;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// Exported through MEF under the IPreRunReport contract, so consumers receive it by
	/// composition rather than constructing it.
	/// </summary>
	[Export(typeof(IPreRunReport))]
	public class PreRunReport : IPreRunReport
	{
		/// <summary>
		/// Text lookup used for every label and cell text in the report; each call passes the key
		/// and a second text to use alongside it, often the label's current text from the layout.
		/// </summary>
		private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "Report");

		/// <summary>
		/// Filled by MEF composition, not by the constructor; every section method reads the
		/// current project through it, so the instance must be composed before CreateReport is
		/// called.
		/// </summary>
		[Import]
		private IApplicationController _applicationController;
		/// <summary>
		/// The main report built by CreateReport; null until that method has run.
		/// </summary>
		public C1.Win.C1Report.C1Report Report
		{
			get
			{
				return _report;
			}
		}

		/// <summary>
		/// Backing field for Report, replaced with a new C1Report on every CreateReport call.
		/// </summary>
		private C1Report _report;

		#region IPreRunReport Members

		/// <summary>
		/// Fills the main report section by section in this order; each call loads its own named
		/// subreport from the same XmlDocument, so the document is read from disk once and shared.
		/// </summary>
		public void CreateReport()
		{
			_report = new C1Report();

			// The definition file is located relative to the executing assembly's directory, not
			// the working directory, so a ReportDefinitions folder must be deployed beside the
			// assembly.
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			string reportDefinition_strPath = path + @"\ReportDefinitions\PreRunReport.xml";

			XmlDocument reportDefinition_xmlDocument = new XmlDocument();
			reportDefinition_xmlDocument.Load(reportDefinition_strPath);
			// "MainReport" selects the main layout inside the definition; the subreports are
			// selected later by names such as "srpSamples".
			_report.Load(reportDefinition_xmlDocument, "MainReport");
			
			// The placeholder is replaced after the text lookup, so a localized label that
			// contains {$ROBOT_NAME} still receives the branded product name.
			_report.Fields["PreRunReportLbl"].Text = _moduleTexts.GetText("PreRunReportLbl", _report.Fields["PreRunReportLbl"].Text).Replace("{$ROBOT_NAME}", BrandingService.Branding.ProductName);

			ProjectSrp(_report, reportDefinition_xmlDocument);

			PlatesSrp(_report, reportDefinition_xmlDocument);

			SamplesSrp(_report, reportDefinition_xmlDocument);
			MixesSrp(_report, reportDefinition_xmlDocument);

			ReagentsSrp(_report, reportDefinition_xmlDocument);
			DiluentsSrp(_report, reportDefinition_xmlDocument);

			StandardsSrp(_report, reportDefinition_xmlDocument);

			NormalizationsSrp(_report, reportDefinition_xmlDocument);
			DilutionsSrp(_report, reportDefinition_xmlDocument);
			ReactionsSrp(_report, reportDefinition_xmlDocument);

			TransportCommandsSrp(_report, reportDefinition_xmlDocument);
		}

		/// <summary>
		/// Reads Report.Document, so CreateReport has to run first; before that Report is null.
		/// </summary>
		public PrintDocument PreRunReportDocument
		{
			get
			{
				return Report.Document;
			}
		}

		#endregion

		/// <summary>
		/// Generates the transport command list and shows each command's type and data as one row.
		/// </summary>
		private void TransportCommandsSrp(C1Report report, XmlDocument xmlDocument)
		{
			// Read before the branch but used only when the list is not manually sorted.
			ReadOnlyCollection<FluidTransport> fluidTransports = _applicationController.GetCurrentProject().SortedFluidTransports;

			// note: we need a local factory because of the special order if the transport list is manually sorted
			TransportCommandGenerator transportCommandGenerator = new TransportCommandGenerator();
			// A manually sorted list is fed to the generator from the manual repository's valid
			// transports instead of the project's sorted list, so the printed command order
			// follows the manual ordering.
			if (_applicationController.GetCurrentProject().IsTransportListManuallySorted)
			{
				transportCommandGenerator.Init(_applicationController.GetCurrentProject(), _applicationController.RobotParam, _applicationController.GetCurrentProject().ManualFluidTransportRepository.OnlyValidFluidTransports);
			}
			else
			{
				transportCommandGenerator.Init(_applicationController.GetCurrentProject(), _applicationController.RobotParam, fluidTransports);
			}

			// Read after Init, since Init is what the generator uses to produce the list.
			ReadOnlyCollection<TransportCommandBase> transportCommandList = transportCommandGenerator.TransportList;

			TransportCommands transportCommandsDs = new TransportCommands();
			transportCommandsDs.TransportCommandsTbl.Clear();

			foreach (TransportCommandBase transportCommand in transportCommandList)
			{
				// The command type string is used both as the text key and as the second argument,
				// so each command type can be translated by adding a text entry named after it.
				transportCommandsDs.TransportCommandsTbl.AddTransportCommandsTblRow(_moduleTexts.GetText(transportCommand.CommandType, transportCommand.CommandType), transportCommand.CommandData);
			}
			
			// Commits the added rows so the table is in an unchanged state before it is handed to
			// the subreport as its recordset.
			transportCommandsDs.AcceptChanges();

			C1Report transportCommandsSrp = new C1Report();
			transportCommandsSrp.Load(xmlDocument, "srpTransportCommands");

			// The subreport is attached to the main report field first and bound to its data
			// afterwards; the same order is used by every section method.
			report.Fields["srpTransportCommands"].Subreport = transportCommandsSrp;
			
			transportCommandsSrp.DataSource.Recordset = transportCommandsDs.TransportCommandsTbl;

			// Label keys equal the field names, and the layout's current text is passed as the
			// second argument.
			transportCommandsSrp.Fields["TransportCommandsLbl"].Text = _moduleTexts.GetText("TransportCommandsLbl", transportCommandsSrp.Fields["TransportCommandsLbl"].Text);
			transportCommandsSrp.Fields["CommandTypeLbl"].Text = _moduleTexts.GetText("CommandTypeLbl", transportCommandsSrp.Fields["CommandTypeLbl"].Text);
			transportCommandsSrp.Fields["CommandDataLbl"].Text = _moduleTexts.GetText("CommandDataLbl", transportCommandsSrp.Fields["CommandDataLbl"].Text);
		}

		/// <summary>
		/// Lists every position of the sample area, if the project has one: well, owning groups,
		/// content with volumes, and where the content goes. Without a sample area the table stays
		/// empty and the subreport is still attached.
		/// </summary>
		private void SamplesSrp(C1Report report, XmlDocument xmlDocument)
		{
			Samples samplesDs = new Samples();
			samplesDs.SamplesTbl.Clear();

			SampleArea samples = _applicationController.GetCurrentProject().FindFunctionalArea<SampleArea>();
			if (samples != null)
			{
				foreach (Position position in samples.Positions)
				{
					string well = string.Empty;
					string belongsTo = string.Empty;
					string content = string.Empty;
					string usedBy = string.Empty;

					// The well cell has two lines: the position coordinate, then the functional
					// area name run through the text lookup.
					well = _moduleTexts.GetText("Pos", "Pos: ") + position.FullDisplayCoordinate;
					well += "\n" + _moduleTexts.GetText(position.FunctionalArea.DisplayName, position.FunctionalArea.DisplayName);

					// Group names are joined with newlines; the separator is added only once text
					// exists, so there is no leading blank line.
					foreach (PositionGroup positionGroup in position.PositionGroups)
					{
						if (belongsTo.Length > 0)
						{
							belongsTo += "\n";
						}
						
						belongsTo += positionGroup.DisplayName;
					}

					Well wellAllocation = position.Allocation as Well;
					// A position without content still produces a row with only the well and group
					// columns filled.
					if (wellAllocation.Content != null)
					{
						Content wellContent = wellAllocation.Content;

						int totalOutgoingVolume = wellContent.TotalOutgoingVolume;
						int totalNecessaryVolume = wellContent.TotalNecessaryVolume;
						// Minimum volume is the necessary volume minus what leaves the well minus
						// the dead volume, in project units; for example 120 necessary, 80
						// outgoing and 10 dead volume give 30, which is then converted to
						// microliters for display.
						int remainingVolume = totalNecessaryVolume - totalOutgoingVolume - wellAllocation.DeadVolume;

						content += wellContent.DisplayName;
						// When the necessary volume is not positive, the content cell shows only
						// the content name.
						if (totalNecessaryVolume > 0)
						{
							// With outgoing transports, the cell shows four lines: necessary
							// volume, consumption, minimum and dead volume. Without them, it shows
							// one arrow with the sum of incoming volumes.
							if (totalOutgoingVolume != 0)
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(totalNecessaryVolume) + "μl\n";
								content += _moduleTexts.GetText("Consumption", "Consumption") + ": " + Project.ProjectVolumeToMicroLiters(totalOutgoingVolume) + "μl\n";
								content += _moduleTexts.GetText("Minimum", "Minimum") + ": " + Project.ProjectVolumeToMicroLiters(remainingVolume) + "μl\n";
								content += _moduleTexts.GetText("DeadVolume", "Dead volume") + ": " + Project.ProjectVolumeToMicroLiters(wellAllocation.DeadVolume) + "μl";
							}
							else
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(wellContent.SumSingleIncomingVolumes) + "μl";
							}
						}

						// One line per transport that takes this content, in the order of Usage.
						foreach (ContentTransportInfo contentTransportInfo in wellContent.Usage)
						{
							if (usedBy.Length > 0)
							{
								usedBy += "\n";
							}

							usedBy += contentTransportInfo.FluidTransport.Target.TargetName + ": ";
							usedBy += Project.ProjectVolumeToMicroLiters(contentTransportInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							// The arrow with the total is added only when a total exists and
							// differs from the single transport volume; for example 10 planned and
							// 30 total prints "Target: 10.00μl --> 30.00μl", while 10 and 10
							// prints just "Target: 10.00μl".
							if (contentTransportInfo.TotalTransportedVolume != 0 && contentTransportInfo.TotalTransportedVolume != contentTransportInfo.FluidTransport.Volume)
							{
								usedBy += " --> " + Project.ProjectVolumeToMicroLiters(contentTransportInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}
					}

					// Column order follows the typed table's row method: well, belongs-to,
					// content, used-by.
					samplesDs.SamplesTbl.AddSamplesTblRow(well, belongsTo, content, usedBy);
				}
			}

			samplesDs.AcceptChanges();

			C1Report samplesSrp = new C1Report();
			samplesSrp.Load(xmlDocument, "srpSamples");

			report.Fields["srpSamples"].Subreport = samplesSrp;

			samplesSrp.DataSource.Recordset = samplesDs.SamplesTbl;

			samplesSrp.Fields["SamplesLbl"].Text = _moduleTexts.GetText("SamplesLbl", samplesSrp.Fields["SamplesLbl"].Text);
			samplesSrp.Fields["WellLbl"].Text = _moduleTexts.GetText("WellLbl", samplesSrp.Fields["WellLbl"].Text);
			samplesSrp.Fields["BelongsToLbl"].Text = _moduleTexts.GetText("BelongsToLbl", samplesSrp.Fields["BelongsToLbl"].Text);
			samplesSrp.Fields["ContentLbl"].Text = _moduleTexts.GetText("ContentLbl", samplesSrp.Fields["ContentLbl"].Text);
			samplesSrp.Fields["UsedByLbl"].Text = _moduleTexts.GetText("UsedByLbl", samplesSrp.Fields["UsedByLbl"].Text);
		}

		/// <summary>
		/// Lists the mix area positions with composition (incoming transports) and usage (outgoing
		/// transports); after each position, one extra row is added per alternative well of its
		/// content.
		/// </summary>
		private void MixesSrp(C1Report report, XmlDocument xmlDocument)
		{
			Mixes mixesDs = new Mixes();
			mixesDs.MixesTbl.Clear();

			MixArea mixes = _applicationController.GetCurrentProject().FindFunctionalArea<MixArea>();
			if (mixes != null)
			{
				foreach (Position position in mixes.Positions)
				{
					string well = string.Empty;
					string content = string.Empty;
					string composition = string.Empty;
					string usedBy = string.Empty;

					well = _moduleTexts.GetText("Pos", "Pos: ") + position.FullDisplayCoordinate;
					well += "\n" + _moduleTexts.GetText(position.FunctionalArea.DisplayName, position.FunctionalArea.DisplayName);

					Well wellAllocation = position.Allocation as Well;
					if (wellAllocation.Content != null)
					{
						Content wellContent = wellAllocation.Content;

						// Composition lists the source name and volume of each transport that
						// fills this content.
						foreach (ContentTransportInfo compositionInfo in wellContent.Composition)
						{
							if (composition.Length > 0)
							{
								composition += "\n";
							}

							composition += compositionInfo.FluidTransport.Source.SourceName + ": ";
							composition += Project.ProjectVolumeToMicroLiters(compositionInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							// Unlike the used-by lines, the arrow appears whenever the totals
							// differ, including when the total transported volume is zero.
							if (compositionInfo.FluidTransport.Volume != compositionInfo.TotalTransportedVolume)
							{
								composition += " --> " + Project.ProjectVolumeToMicroLiters(compositionInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}

						int totalOutgoingVolume = wellContent.TotalOutgoingVolume;
						int totalNecessaryVolume = wellContent.TotalNecessaryVolume;
						int remainingVolume = totalNecessaryVolume - totalOutgoingVolume - wellAllocation.DeadVolume;

						content += wellContent.DisplayName;

						if (totalNecessaryVolume > 0)
						{
							if (totalOutgoingVolume != 0)
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(totalNecessaryVolume) + "μl\n";
								content += _moduleTexts.GetText("Consumption", "Consumption") + ": " + Project.ProjectVolumeToMicroLiters(totalOutgoingVolume) + "μl\n";
								content += _moduleTexts.GetText("Minimum", "Minimum") + ": " + Project.ProjectVolumeToMicroLiters(remainingVolume) + "μl\n";
								content += _moduleTexts.GetText("DeadVolume", "Dead volume") + ": " + Project.ProjectVolumeToMicroLiters(wellAllocation.DeadVolume) + "μl";
							}
							else
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(wellContent.SumSingleIncomingVolumes) + "μl";
							}
						}

						// The aberration margin line is added only for a positive percentage and
						// comes after the volume lines.
						if (wellContent.AberrationMarginPercentage > 0)
						{
							content += "\n" + _moduleTexts.GetText("aberrationMargin", "Aberration margin:") + " " + wellContent.AberrationMarginPercentage + "%";
						}

						foreach (ContentTransportInfo contentTransportInfo in wellContent.Usage)
						{
							if (usedBy.Length > 0)
							{
								usedBy += "\n";
							}

							usedBy += contentTransportInfo.FluidTransport.Target.TargetName + ": ";
							usedBy += Project.ProjectVolumeToMicroLiters(contentTransportInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							if (contentTransportInfo.TotalTransportedVolume != 0 && contentTransportInfo.TotalTransportedVolume != contentTransportInfo.FluidTransport.Volume)
							{
								usedBy += " --> " + Project.ProjectVolumeToMicroLiters(contentTransportInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}
					}

					// The parent row is added before its alternative wells, so the alternatives
					// print directly beneath it.
					mixesDs.MixesTbl.AddMixesTblRow(well, content, composition, usedBy);

					// if the content has any alternative wells, add these too
					if (wellAllocation.Content != null)
					{
						// Alternative rows carry only a well and content text; composition and
						// used-by stay empty because those belong to the parent row.
						foreach (Well alternativeWell in wellAllocation.Content.AlternativeWells)
						{
							well = GetAlternativeWellString(alternativeWell);
							content = GetAlternativeContentString(alternativeWell);
							mixesDs.MixesTbl.AddMixesTblRow(well, content, "", "");
						}
					}
				}
			}

			mixesDs.AcceptChanges();

			C1Report mixesSrp = new C1Report();
			mixesSrp.Load(xmlDocument, "srpMixes");

			report.Fields["srpMixes"].Subreport = mixesSrp;

			mixesSrp.DataSource.Recordset = mixesDs.MixesTbl;

			mixesSrp.Fields["MixesLbl"].Text = _moduleTexts.GetText("MixesLbl", mixesSrp.Fields["MixesLbl"].Text);
			mixesSrp.Fields["WellLbl"].Text = _moduleTexts.GetText("WellLbl", mixesSrp.Fields["WellLbl"].Text);
			mixesSrp.Fields["CompositionLbl"].Text = _moduleTexts.GetText("CompositionLbl", mixesSrp.Fields["CompositionLbl"].Text);
			mixesSrp.Fields["ContentLbl"].Text = _moduleTexts.GetText("ContentLbl", mixesSrp.Fields["ContentLbl"].Text);
			mixesSrp.Fields["UsedByLbl"].Text = _moduleTexts.GetText("UsedByLbl", mixesSrp.Fields["UsedByLbl"].Text);
		}

		/// <summary>
		/// Formats the well cell for an alternative well: its own coordinate, then "Alternative-"
		/// followed by the text looked up under the runtime class name of the content it stands in
		/// for.
		/// </summary>
		private string GetAlternativeWellString(Well alternativeWell)
		{
			Content parentContent = alternativeWell.AlternativeWellParentContent;

			string well = _moduleTexts.GetText("Pos", "Pos: ") + alternativeWell.Position.FullDisplayCoordinate;
			// GetType().Name yields the concrete content class name, so the label differs by
			// content kind as long as a text entry exists for that name.
			well += "\n" + _moduleTexts.GetText("Alternative", "Alternative") + "-" + _moduleTexts.GetText(parentContent.GetType().Name, parentContent.GetType().Name);

			return well;
		}

		/// <summary>
		/// Builds the content cell for an alternative well from the display name of the content it
		/// is an alternative of.
		/// </summary>
		private string GetAlternativeContentString(Well alternativeWell)
		{
			Content parentContent = alternativeWell.AlternativeWellParentContent;

			return _moduleTexts.GetText("AlternativeContentOf", "Alternative content of") + " " + parentContent.DisplayName;
		}

		/// <summary>
		/// Same layout as the mix section without the composition column: well, content with
		/// volumes and optional aberration margin, and used-by, followed by one row per alternative
		/// well.
		/// </summary>
		private void ReagentsSrp(C1Report report, XmlDocument xmlDocument)
		{
			Reagents reagentsDs = new Reagents();
			reagentsDs.ReagentsTbl.Clear();

			ReagentsArea reagents = _applicationController.GetCurrentProject().FindFunctionalArea<ReagentsArea>();
			if (reagents != null)
			{
				foreach (Position position in reagents.Positions)
				{
					string well = string.Empty;
					string content = string.Empty;
					string usedBy = string.Empty;

					well = _moduleTexts.GetText("Pos", "Pos: ") + position.FullDisplayCoordinate;
					well += "\n" + _moduleTexts.GetText(position.FunctionalArea.DisplayName, position.FunctionalArea.DisplayName);

					Well wellAllocation = position.Allocation as Well;
					if (wellAllocation.Content != null)
					{
						Content wellContent = wellAllocation.Content;

						int totalOutgoingVolume = wellContent.TotalOutgoingVolume;
						int totalNecessaryVolume = wellContent.TotalNecessaryVolume;
						int remainingVolume = totalNecessaryVolume - totalOutgoingVolume - wellAllocation.DeadVolume;

						content += wellContent.DisplayName;

						if (totalNecessaryVolume > 0)
						{
							if (totalOutgoingVolume != 0)
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(totalNecessaryVolume) + "μl\n";
								content += _moduleTexts.GetText("Consumption", "Consumption") + ": " + Project.ProjectVolumeToMicroLiters(totalOutgoingVolume) + "μl\n";
								content += _moduleTexts.GetText("Minimum", "Minimum") + ": " + Project.ProjectVolumeToMicroLiters(remainingVolume) + "μl\n";
								content += _moduleTexts.GetText("DeadVolume", "Dead volume") + ": " + Project.ProjectVolumeToMicroLiters(wellAllocation.DeadVolume) + "μl";
							}
							else
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(wellContent.SumSingleIncomingVolumes) + "μl";
							}
						}

						if (wellContent.AberrationMarginPercentage > 0)
						{
							content += "\n" + _moduleTexts.GetText("aberrationMargin", "Aberration margin:") + " " + wellContent.AberrationMarginPercentage + "%";
						}

						foreach (ContentTransportInfo contentTransportInfo in wellContent.Usage)
						{
							if (usedBy.Length > 0)
							{
								usedBy += "\n";
							}

							usedBy += contentTransportInfo.FluidTransport.Target.TargetName + ": ";
							usedBy += Project.ProjectVolumeToMicroLiters(contentTransportInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							if (contentTransportInfo.TotalTransportedVolume != 0 && contentTransportInfo.TotalTransportedVolume != contentTransportInfo.FluidTransport.Volume)
							{
								usedBy += " --> " + Project.ProjectVolumeToMicroLiters(contentTransportInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}
					}

					reagentsDs.ReagentsTbl.AddReagentsTblRow(well, content, usedBy);

					// if the content has any alternative wells, add these too
					if (wellAllocation.Content != null)
					{
						// Alternative wells get a row with an empty used-by cell directly after
						// their parent.
						foreach (Well alternativeWell in wellAllocation.Content.AlternativeWells)
						{
							well = GetAlternativeWellString(alternativeWell);
							content = GetAlternativeContentString(alternativeWell);
							reagentsDs.ReagentsTbl.AddReagentsTblRow(well, content, "");
						}
					}
				}
			}

			reagentsDs.AcceptChanges();

			C1Report reagentsSrp = new C1Report();
			reagentsSrp.Load(xmlDocument, "srpReagents");

			report.Fields["srpReagents"].Subreport = reagentsSrp;

			reagentsSrp.DataSource.Recordset = reagentsDs.ReagentsTbl;

			reagentsSrp.Fields["ReagentsLbl"].Text = _moduleTexts.GetText("ReagentsLbl", reagentsSrp.Fields["ReagentsLbl"].Text);
			reagentsSrp.Fields["WellLbl"].Text = _moduleTexts.GetText("WellLbl", reagentsSrp.Fields["WellLbl"].Text);
			reagentsSrp.Fields["ContentLbl"].Text = _moduleTexts.GetText("ContentLbl", reagentsSrp.Fields["ContentLbl"].Text);
			reagentsSrp.Fields["UsedByLbl"].Text = _moduleTexts.GetText("UsedByLbl", reagentsSrp.Fields["UsedByLbl"].Text);
		}

		/// <summary>
		/// The diluent section is nested two levels: the diluent table holds only well texts, and a
		/// second table, shared across all positions, holds the content and used-by text split over
		/// several rows per well.
		/// </summary>
		private void DiluentsSrp(C1Report report, XmlDocument xmlDocument)
		{
			// Loaded before the loop because DiluentsUsedBySrp attaches its nested subreport to a
			// field of this report while the rows are being built.
			C1Report diluentsSrp = new C1Report();
			diluentsSrp.Load(xmlDocument, "srpDiluents");

			Diluents diluentsDs = new Diluents();
			diluentsDs.DiluentsTbl.Clear();

			DiluentsUsedBy diluentsUsedByDs = new DiluentsUsedBy();
			diluentsUsedByDs.DiluentsUsedByTbl.Clear();

			DiluentArea diluents = _applicationController.GetCurrentProject().FindFunctionalArea<DiluentArea>();
			if (diluents != null)
			{
				foreach (Position position in diluents.Positions)
				{
					// Sets how many used-by entries share the first row with the content text: 2
					// by default, raised to 4 when the content cell has the four-line volume
					// breakdown.
					int contentCount = 2;
					string well = string.Empty;
					string content = string.Empty;

					well = _moduleTexts.GetText("Pos", "Pos: ") + position.FullDisplayCoordinate;
					well += "\n" + _moduleTexts.GetText(position.FunctionalArea.DisplayName, position.FunctionalArea.DisplayName);

					Well wellAllocation = position.Allocation as Well;
					if (wellAllocation.Content != null)
					{
						Content wellContent = wellAllocation.Content;

						int totalOutgoingVolume = wellContent.TotalOutgoingVolume;
						int totalNecessaryVolume = wellContent.TotalNecessaryVolume;
						int remainingVolume = totalNecessaryVolume - totalOutgoingVolume - wellAllocation.DeadVolume;

						content += wellContent.DisplayName;

						if (totalNecessaryVolume > 0)
						{
							if (totalOutgoingVolume != 0)
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(totalNecessaryVolume) + "μl\n";
								content += _moduleTexts.GetText("Consumption", "Consumption") + ": " + Project.ProjectVolumeToMicroLiters(totalOutgoingVolume) + "μl\n";
								content += _moduleTexts.GetText("Minimum", "Minimum") + ": " + Project.ProjectVolumeToMicroLiters(remainingVolume) + "μl\n";
								content += _moduleTexts.GetText("DeadVolume", "Dead volume") + ": " + Project.ProjectVolumeToMicroLiters(wellAllocation.DeadVolume) + "μl";

								contentCount = 4;
							}
							else
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(wellContent.SumSingleIncomingVolumes) + "μl";
							}
						}

						// Called only for positions with content, so a position without content
						// gets a diluent row but no used-by rows.
						DiluentsUsedBySrp(diluentsSrp, xmlDocument, diluentsUsedByDs, well, content, wellContent, contentCount, true);
					}

					// The well text is added after the used-by rows are written; the used-by rows
					// carry the same well text in their last column.
					diluentsDs.DiluentsTbl.AddDiluentsTblRow(well);

					// if the content has any alternative wells, add these too
					if (wellAllocation.Content != null)
					{
						foreach (Well alternativeWell in wellAllocation.Content.AlternativeWells)
						{
							well = GetAlternativeWellString(alternativeWell);
							content = GetAlternativeContentString(alternativeWell);

							// For an alternative well, the parent content's usage is walked with a
							// limit of 1 and used-by text switched off, so one row is produced per
							// usage entry with the alternative's well and content text on the
							// first row only.
							DiluentsUsedBySrp(diluentsSrp, xmlDocument, diluentsUsedByDs, well, content, wellAllocation.Content, 1, false);

							diluentsDs.DiluentsTbl.AddDiluentsTblRow(well);
						}
					}
				}
			}

			diluentsDs.AcceptChanges();

			// The outer subreport is attached after all rows exist, but its nested used-by
			// subreport was attached during the loop.
			report.Fields["srpDiluents"].Subreport = diluentsSrp;

			diluentsSrp.DataSource.Recordset = diluentsDs.DiluentsTbl;

			diluentsSrp.Fields["DiluentsLbl"].Text = _moduleTexts.GetText("DiluentsLbl", diluentsSrp.Fields["DiluentsLbl"].Text);
			diluentsSrp.Fields["WellLbl"].Text = _moduleTexts.GetText("WellLbl", diluentsSrp.Fields["WellLbl"].Text);
			diluentsSrp.Fields["ContentLbl"].Text = _moduleTexts.GetText("ContentLbl", diluentsSrp.Fields["ContentLbl"].Text);
			diluentsSrp.Fields["UsedByLbl"].Text = _moduleTexts.GetText("UsedByLbl", diluentsSrp.Fields["UsedByLbl"].Text);
		}

		/// <summary>
		/// Adds rows for one well to the shared used-by table and rebinds the nested subreport to
		/// that table. The first countTo usage entries share one row with the well and content;
		/// each later entry gets its own row with those cells blank. For example, countTo 4 with 6
		/// entries gives one row with 4 lines, then 2 single-line rows; 2 entries give one row
		/// after the loop; no entries give one row with an empty used-by cell.
		/// </summary>
		private void DiluentsUsedBySrp(C1Report report, XmlDocument xmlDocument, DiluentsUsedBy diluentsUsedByDs, string well, string content, Content cont, int countTo, bool shouldAddUsedByString = true)
		{
			// Keeps the original well text for the last column, because well itself is blanked
			// after the first row is written.
			string currentWell = well;
			int count = 0;

			string currentUsedBy = "";

			foreach (ContentTransportInfo contentTransportInfo in cont.Usage)
			{
				count++;

				// Newline separators are added only while entries are still being collected for
				// the first row.
				if (currentUsedBy.Length > 0 && count <= countTo)
				{
					currentUsedBy += "\n";
				}

				currentUsedBy += contentTransportInfo.FluidTransport.Target.TargetName + ": ";

				currentUsedBy += Project.ProjectVolumeToMicroLiters(contentTransportInfo.FluidTransport.Volume).ToString("0.00") + "μl";
				if (contentTransportInfo.TotalTransportedVolume != 0 && contentTransportInfo.TotalTransportedVolume != contentTransportInfo.FluidTransport.Volume)
				{
					currentUsedBy += " --> " + Project.ProjectVolumeToMicroLiters(contentTransportInfo.TotalTransportedVolume).ToString("0.00") + "μl";
				}

				// With used-by text switched off, the text is cleared before a row is written, so
				// rows still appear per entry but the used-by cell is always empty.
				if (shouldAddUsedByString == false)
				{
					currentUsedBy = "";
				}

				// From countTo onward every entry triggers a row, and the text is reset so each
				// later row holds a single entry.
				if (count >= countTo)
				{
					diluentsUsedByDs.DiluentsUsedByTbl.AddDiluentsUsedByTblRow(well, currentUsedBy, content, currentWell);
					well = "";
					content = "";
					currentUsedBy = "";
				}
			}

			// Writes the pending row when fewer than countTo entries were seen, including the case
			// of no usage at all.
			if (count < countTo)
			{
				diluentsUsedByDs.DiluentsUsedByTbl.AddDiluentsUsedByTblRow(well, currentUsedBy, content, currentWell);
			}

			diluentsUsedByDs.AcceptChanges();

			// A new nested subreport is created on every call and assigned to the same field, so
			// the assignment from the last call is the one that remains; each assignment is bound
			// to the shared table that holds all rows so far.
			C1Report diluentsUsedBySrp = new C1Report();
			diluentsUsedBySrp.Load(xmlDocument, "srpDiluentsUsedBy");

			report.Fields["srpDiluentsUsedBy"].Subreport = diluentsUsedBySrp;

			diluentsUsedBySrp.DataSource.Recordset = diluentsUsedByDs.DiluentsUsedByTbl;
		}

		/// <summary>
		/// Lists standard area positions. Each group is treated as a standard definition and shown
		/// with its name and concentration units; the well's content is read as standard content
		/// for composition, volumes and usage.
		/// </summary>
		private void StandardsSrp(C1Report report, XmlDocument xmlDocument)
		{
			Standards standardsDs = new Standards();
			standardsDs.StandardsTbl.Clear();

			StandardArea standards = _applicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();
			if (standards != null)
			{
				foreach (Position position in standards.Positions)
				{
					string well = string.Empty;
					string belongsTo = string.Empty;
					string content = string.Empty;
					string usedBy = string.Empty;
					string composition = string.Empty;

					well = _moduleTexts.GetText("Pos", "Pos: ") + position.FullDisplayCoordinate;
					well += "\n" + _moduleTexts.GetText(position.FunctionalArea.DisplayName, position.FunctionalArea.DisplayName);

					foreach (PositionGroup posGrp in position.PositionGroups)
					{
						// The as-cast yields null for a group that is not a StandardDefinition,
						// and the next lines read its members without a check.
						StandardDefinition standard = posGrp as StandardDefinition;
						
						if (belongsTo.Length > 0)
						{
							belongsTo += "\n";
						}
						
						// Each standard adds two lines (name, then concentration units), and
						// multiple standards are separated by one more newline.
						belongsTo += standard.DisplayName + "\n";
						belongsTo += _moduleTexts.GetText("ConcentrationUnits", "Conc. units") + ": ";
						
						belongsTo += standard.ConcentrationUnits;
					}

					Well wellAllocation = position.Allocation as Well;
					if (wellAllocation.Content != null)
					{
						// The content is cast to StandardContent; the members used below are the
						// same as those of the plain content in the other sections.
						StandardContent standardContent = wellAllocation.Content as StandardContent;

						foreach (ContentTransportInfo compositionInfo in standardContent.Composition)
						{
							if (composition.Length > 0)
							{
								composition += "\n";
							}

							composition += compositionInfo.FluidTransport.Source.SourceName + ": ";
							composition += Project.ProjectVolumeToMicroLiters(compositionInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							if (compositionInfo.FluidTransport.Volume != compositionInfo.TotalTransportedVolume)
							{
								composition += " --> " + Project.ProjectVolumeToMicroLiters(compositionInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}

						int totalOutgoingVolume = standardContent.TotalOutgoingVolume;
						int totalNecessaryVolume = standardContent.TotalNecessaryVolume;
						int remainingVolume = totalNecessaryVolume - totalOutgoingVolume - wellAllocation.DeadVolume;

						content += standardContent.DisplayName;
						if (totalNecessaryVolume > 0)
						{
							if (totalOutgoingVolume != 0)
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(totalNecessaryVolume) + "μl\n";
								content += _moduleTexts.GetText("Consumption", "Consumption") + ": " + Project.ProjectVolumeToMicroLiters(totalOutgoingVolume) + "μl\n";
								content += _moduleTexts.GetText("Minimum", "Minimum") + ": " + Project.ProjectVolumeToMicroLiters(remainingVolume) + "μl\n";
								content += _moduleTexts.GetText("DeadVolume", "Dead volume") + ": " + Project.ProjectVolumeToMicroLiters(wellAllocation.DeadVolume) + "μl";
							}
							else
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(standardContent.SumSingleIncomingVolumes) + "μl";
							}
						}

						foreach (ContentTransportInfo contentTransportInfo in standardContent.Usage)
						{
							if (usedBy.Length > 0)
							{
								usedBy += "\n";
							}

							// Here the target name is followed by a line break instead of ": ", so
							// the volume appears on its own line.
							usedBy += contentTransportInfo.FluidTransport.Target.TargetName + ":\n";
							usedBy += Project.ProjectVolumeToMicroLiters(contentTransportInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							if (contentTransportInfo.TotalTransportedVolume != 0 && contentTransportInfo.TotalTransportedVolume != contentTransportInfo.FluidTransport.Volume)
							{
								usedBy += " --> " + Project.ProjectVolumeToMicroLiters(contentTransportInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}
					}

					// Column order for this table is well, content, belongs-to, used-by,
					// composition, which differs from the sample table.
					standardsDs.StandardsTbl.AddStandardsTblRow(well, content, belongsTo, usedBy, composition);
				}
			}

			standardsDs.AcceptChanges();

			C1Report standardsSrp = new C1Report();
			standardsSrp.Load(xmlDocument, "srpStandards");

			report.Fields["srpStandards"].Subreport = standardsSrp;

			standardsSrp.DataSource.Recordset = standardsDs.StandardsTbl;

			standardsSrp.Fields["StandardsLbl"].Text = _moduleTexts.GetText("StandardsLbl", standardsSrp.Fields["StandardsLbl"].Text);
			standardsSrp.Fields["WellLbl"].Text = _moduleTexts.GetText("WellLbl", standardsSrp.Fields["WellLbl"].Text);
			standardsSrp.Fields["BelongsToLbl"].Text = _moduleTexts.GetText("BelongsToLbl", standardsSrp.Fields["BelongsToLbl"].Text);
			standardsSrp.Fields["ContentLbl"].Text = _moduleTexts.GetText("ContentLbl", standardsSrp.Fields["ContentLbl"].Text);
			standardsSrp.Fields["CompositionLbl"].Text = _moduleTexts.GetText("CompositionLbl", standardsSrp.Fields["CompositionLbl"].Text);
			standardsSrp.Fields["UsedByLbl"].Text = _moduleTexts.GetText("UsedByLbl", standardsSrp.Fields["UsedByLbl"].Text);
		}

		/// <summary>
		/// Same structure as the standard section, applied to the normalization area with
		/// normalization definitions and normalization content.
		/// </summary>
		private void NormalizationsSrp(C1Report report, XmlDocument xmlDocument)
		{
			Normalizations normalizationsDs = new Normalizations();
			normalizationsDs.NormalizationsTbl.Clear();

			NormalizationArea normalizations = _applicationController.GetCurrentProject().FindFunctionalArea<NormalizationArea>();
			if (normalizations != null)
			{
				foreach (Position position in normalizations.Positions)
				{
					string well = string.Empty;
					string belongsTo = string.Empty;
					string content = string.Empty;
					string usedBy = string.Empty;
					string composition = string.Empty;

					well = _moduleTexts.GetText("Pos", "Pos: ") + position.FullDisplayCoordinate;
					well += "\n" + _moduleTexts.GetText(position.FunctionalArea.DisplayName, position.FunctionalArea.DisplayName);

					foreach (PositionGroup posGrp in position.PositionGroups)
					{
						// Groups are cast to NormalizationDefinition and their members are then
						// read without a null check.
						NormalizationDefinition normalization = posGrp as NormalizationDefinition;

						if (belongsTo.Length > 0)
						{
							belongsTo += "\n";
						}

						belongsTo += normalization.DisplayName + "\n";
						belongsTo += _moduleTexts.GetText("ConcentrationUnits", "Conc. units") + ": ";

						belongsTo += normalization.ConcentrationUnits;
					}

					Well wellAllocation = position.Allocation as Well;
					if (wellAllocation.Content != null)
					{
						NormalizationContent normalizationContent = wellAllocation.Content as NormalizationContent;

						foreach (ContentTransportInfo compositionInfo in normalizationContent.Composition)
						{
							if (composition.Length > 0)
							{
								composition += "\n";
							}

							composition += compositionInfo.FluidTransport.Source.SourceName + ": ";
							composition += Project.ProjectVolumeToMicroLiters(compositionInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							if (compositionInfo.FluidTransport.Volume != compositionInfo.TotalTransportedVolume)
							{
								composition += " --> " + Project.ProjectVolumeToMicroLiters(compositionInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}

						int totalOutgoingVolume = normalizationContent.TotalOutgoingVolume;
						int totalNecessaryVolume = normalizationContent.TotalNecessaryVolume;
						int remainingVolume = totalNecessaryVolume - totalOutgoingVolume - wellAllocation.DeadVolume;

						content += normalizationContent.DisplayName;
						if (totalNecessaryVolume > 0)
						{
							if (totalOutgoingVolume != 0)
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(totalNecessaryVolume) + "μl\n";
								content += _moduleTexts.GetText("Consumption", "Consumption") + ": " + Project.ProjectVolumeToMicroLiters(totalOutgoingVolume) + "μl\n";
								content += _moduleTexts.GetText("Minimum", "Minimum") + ": " + Project.ProjectVolumeToMicroLiters(remainingVolume) + "μl\n";
								content += _moduleTexts.GetText("DeadVolume", "Dead volume") + ": " + Project.ProjectVolumeToMicroLiters(wellAllocation.DeadVolume) + "μl";
							}
							else
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(normalizationContent.SumSingleIncomingVolumes) + "μl";
							}
						}

						foreach (ContentTransportInfo contentTransportInfo in normalizationContent.Usage)
						{
							if (usedBy.Length > 0)
							{
								usedBy += "\n";
							}

							usedBy += contentTransportInfo.FluidTransport.Target.TargetName + ":\n";
							usedBy += Project.ProjectVolumeToMicroLiters(contentTransportInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							if (contentTransportInfo.TotalTransportedVolume != 0 && contentTransportInfo.TotalTransportedVolume != contentTransportInfo.FluidTransport.Volume)
							{
								usedBy += " --> " + Project.ProjectVolumeToMicroLiters(contentTransportInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}
					}

					// Same column order as the standards table: well, content, belongs-to,
					// used-by, composition.
					normalizationsDs.NormalizationsTbl.AddNormalizationsTblRow(well, content, belongsTo, usedBy, composition);
				}
			}

			normalizationsDs.AcceptChanges();

			C1Report normalizationsSrp = new C1Report();
			normalizationsSrp.Load(xmlDocument, "srpNormalizations");

			report.Fields["srpNormalizations"].Subreport = normalizationsSrp;

			normalizationsSrp.DataSource.Recordset = normalizationsDs.NormalizationsTbl;

			normalizationsSrp.Fields["NormalizationsLbl"].Text = _moduleTexts.GetText("NormalizationsLbl", normalizationsSrp.Fields["NormalizationsLbl"].Text);
			normalizationsSrp.Fields["WellLbl"].Text = _moduleTexts.GetText("WellLbl", normalizationsSrp.Fields["WellLbl"].Text);
			normalizationsSrp.Fields["BelongsToLbl"].Text = _moduleTexts.GetText("BelongsToLbl", normalizationsSrp.Fields["BelongsToLbl"].Text);
			normalizationsSrp.Fields["ContentLbl"].Text = _moduleTexts.GetText("ContentLbl", normalizationsSrp.Fields["ContentLbl"].Text);
			normalizationsSrp.Fields["CompositionLbl"].Text = _moduleTexts.GetText("CompositionLbl", normalizationsSrp.Fields["CompositionLbl"].Text);
			normalizationsSrp.Fields["UsedByLbl"].Text = _moduleTexts.GetText("UsedByLbl", normalizationsSrp.Fields["UsedByLbl"].Text);
		}

		/// <summary>
		/// Same structure as the standard section, applied to the dilution area with dilution
		/// definitions and dilution content.
		/// </summary>
		private void DilutionsSrp(C1Report report, XmlDocument xmlDocument)
		{
			Dilutions dilutionsDs = new Dilutions();
			dilutionsDs.DilutionsTbl.Clear();

			DilutionArea dilutions = _applicationController.GetCurrentProject().FindFunctionalArea<DilutionArea>();
			if (dilutions != null)
			{
				foreach (Position position in dilutions.Positions)
				{
					string well = string.Empty;
					string belongsTo = string.Empty;
					string content = string.Empty;
					string usedBy = string.Empty;
					string composition = string.Empty;

					well = _moduleTexts.GetText("Pos", "Pos: ") + position.FullDisplayCoordinate;
					well += "\n" + _moduleTexts.GetText(position.FunctionalArea.DisplayName, position.FunctionalArea.DisplayName);

					foreach (PositionGroup posGrp in position.PositionGroups)
					{
						// Groups are cast to DilutionDefinition and their members are then read
						// without a null check.
						DilutionDefinition dilution = posGrp as DilutionDefinition;

						if (belongsTo.Length > 0)
						{
							belongsTo += "\n";
						}

						belongsTo += dilution.DisplayName + "\n";
						belongsTo += _moduleTexts.GetText("ConcentrationUnits", "Conc. units") + ": ";

						belongsTo += dilution.ConcentrationUnits;
					}

					Well wellAllocation = position.Allocation as Well;
					if (wellAllocation.Content != null)
					{
						DilutionContent dilutionContent = wellAllocation.Content as DilutionContent;

						foreach (ContentTransportInfo compositionInfo in dilutionContent.Composition)
						{
							if (composition.Length > 0)
							{
								composition += "\n";
							}

							composition += compositionInfo.FluidTransport.Source.SourceName + ": ";
							composition += Project.ProjectVolumeToMicroLiters(compositionInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							if (compositionInfo.FluidTransport.Volume != compositionInfo.TotalTransportedVolume)
							{
								composition += " --> " + Project.ProjectVolumeToMicroLiters(compositionInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}

						int totalOutgoingVolume = dilutionContent.TotalOutgoingVolume;
						int totalNecessaryVolume = dilutionContent.TotalNecessaryVolume;
						int remainingVolume = totalNecessaryVolume - totalOutgoingVolume - wellAllocation.DeadVolume;

						content += dilutionContent.DisplayName;
						if (totalNecessaryVolume > 0)
						{
							if (totalOutgoingVolume != 0)
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(totalNecessaryVolume) + "μl\n";
								content += _moduleTexts.GetText("Consumption", "Consumption") + ": " + Project.ProjectVolumeToMicroLiters(totalOutgoingVolume) + "μl\n";
								content += _moduleTexts.GetText("Minimum", "Minimum") + ": " + Project.ProjectVolumeToMicroLiters(remainingVolume) + "μl\n";
								content += _moduleTexts.GetText("DeadVolume", "Dead volume") + ": " + Project.ProjectVolumeToMicroLiters(wellAllocation.DeadVolume) + "μl";
							}
							else
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(dilutionContent.SumSingleIncomingVolumes) + "μl";
							}
						}

						foreach (ContentTransportInfo contentTransportInfo in dilutionContent.Usage)
						{
							if (usedBy.Length > 0)
							{
								usedBy += "\n";
							}

							usedBy += contentTransportInfo.FluidTransport.Target.TargetName + ":\n";
							usedBy += Project.ProjectVolumeToMicroLiters(contentTransportInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							if (contentTransportInfo.TotalTransportedVolume != 0 && contentTransportInfo.TotalTransportedVolume != contentTransportInfo.FluidTransport.Volume)
							{
								usedBy += " --> " + Project.ProjectVolumeToMicroLiters(contentTransportInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}
					}

					dilutionsDs.DilutionsTbl.AddDilutionsTblRow(well, content, belongsTo, usedBy, composition);
				}
			}

			dilutionsDs.AcceptChanges();

			C1Report dilutionsSrp = new C1Report();
			dilutionsSrp.Load(xmlDocument, "srpDilutions");

			report.Fields["srpDilutions"].Subreport = dilutionsSrp;

			dilutionsSrp.DataSource.Recordset = dilutionsDs.DilutionsTbl;

			dilutionsSrp.Fields["DilutionsLbl"].Text = _moduleTexts.GetText("DilutionsLbl", dilutionsSrp.Fields["DilutionsLbl"].Text);
			dilutionsSrp.Fields["WellLbl"].Text = _moduleTexts.GetText("WellLbl", dilutionsSrp.Fields["WellLbl"].Text);
			dilutionsSrp.Fields["BelongsToLbl"].Text = _moduleTexts.GetText("BelongsToLbl", dilutionsSrp.Fields["BelongsToLbl"].Text);
			dilutionsSrp.Fields["ContentLbl"].Text = _moduleTexts.GetText("ContentLbl", dilutionsSrp.Fields["ContentLbl"].Text);
			dilutionsSrp.Fields["CompositionLbl"].Text = _moduleTexts.GetText("CompositionLbl", dilutionsSrp.Fields["CompositionLbl"].Text);
			dilutionsSrp.Fields["UsedByLbl"].Text = _moduleTexts.GetText("UsedByLbl", dilutionsSrp.Fields["UsedByLbl"].Text);
		}

		/// <summary>
		/// Lists reaction area positions with group names, content volumes and composition; this
		/// section has no used-by column.
		/// </summary>
		private void ReactionsSrp(C1Report report, XmlDocument xmlDocument)
		{
			Reactions reactionsDs = new Reactions();
			reactionsDs.ReactionsTbl.Clear();

			ReactionArea reactions = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
			if (reactions != null)
			{
				foreach (Position position in reactions.Positions)
				{
					string well = string.Empty;
					string belongsTo = string.Empty;
					string content = string.Empty;
					string composition = string.Empty;

					well = _moduleTexts.GetText("Pos", "Pos: ") + position.FullDisplayCoordinate;
					well += "\n" + _moduleTexts.GetText(position.FunctionalArea.DisplayName, position.FunctionalArea.DisplayName);

					// Group names are taken from the base type, so no definition-specific cast or
					// concentration units are involved here.
					foreach (PositionGroup posGrp in position.PositionGroups)
					{
						if (belongsTo.Length > 0)
						{
							belongsTo += "\n";
						}
						belongsTo += posGrp.DisplayName;
					}

					Well wellAllocation = position.Allocation as Well;
					if (wellAllocation.Content != null)
					{
						Content wellContent = wellAllocation.Content;

						foreach (ContentTransportInfo compositionInfo in wellContent.Composition)
						{
							if (composition.Length > 0)
							{
								composition += "\n";
							}

							composition += compositionInfo.FluidTransport.Source.SourceName + ": ";
							composition += Project.ProjectVolumeToMicroLiters(compositionInfo.FluidTransport.Volume).ToString("0.00") + "μl";
							if (compositionInfo.FluidTransport.Volume != compositionInfo.TotalTransportedVolume)
							{
								composition += " --> " + Project.ProjectVolumeToMicroLiters(compositionInfo.TotalTransportedVolume).ToString("0.00") + "μl";
							}
						}

						int totalOutgoingVolume = wellContent.TotalOutgoingVolume;
						int totalNecessaryVolume = wellContent.TotalNecessaryVolume;
						int remainingVolume = totalNecessaryVolume - totalOutgoingVolume - wellAllocation.DeadVolume;

						content += wellContent.DisplayName;
						if (totalNecessaryVolume > 0)
						{
							if (totalOutgoingVolume != 0)
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(totalNecessaryVolume) + "μl\n";
								content += _moduleTexts.GetText("Consumption", "Consumption") + ": " + Project.ProjectVolumeToMicroLiters(totalOutgoingVolume) + "μl\n";
								content += _moduleTexts.GetText("Minimum", "Minimum") + ": " + Project.ProjectVolumeToMicroLiters(remainingVolume) + "μl\n";
								content += _moduleTexts.GetText("DeadVolume", "Dead volume") + ": " + Project.ProjectVolumeToMicroLiters(wellAllocation.DeadVolume) + "μl";
							}
							else
							{
								content += " --> " + Project.ProjectVolumeToMicroLiters(wellContent.SumSingleIncomingVolumes) + "μl";
							}
						}
					}

					// Column order is well, belongs-to, content, composition.
					reactionsDs.ReactionsTbl.AddReactionsTblRow(well, belongsTo, content, composition);
				}
			}

			reactionsDs.AcceptChanges();

			C1Report reactionsSrp = new C1Report();
			reactionsSrp.Load(xmlDocument, "srpReactions");

			report.Fields["srpReactions"].Subreport = reactionsSrp;

			reactionsSrp.DataSource.Recordset = reactionsDs.ReactionsTbl;

			reactionsSrp.Fields["ReactionsLbl"].Text = _moduleTexts.GetText("ReactionsLbl", reactionsSrp.Fields["ReactionsLbl"].Text);
			reactionsSrp.Fields["WellLbl"].Text = _moduleTexts.GetText("WellLbl", reactionsSrp.Fields["WellLbl"].Text);
			reactionsSrp.Fields["BelongsToLbl"].Text = _moduleTexts.GetText("BelongsToLbl", reactionsSrp.Fields["BelongsToLbl"].Text);
			reactionsSrp.Fields["ContentLbl"].Text = _moduleTexts.GetText("ContentLbl", reactionsSrp.Fields["ContentLbl"].Text);
			reactionsSrp.Fields["CompositionLbl"].Text = _moduleTexts.GetText("CompositionLbl", reactionsSrp.Fields["CompositionLbl"].Text);
		}

		/// <summary>
		/// Fills the project header subreport with labels and single values; it has no data table
		/// and no recordset.
		/// </summary>
		private void ProjectSrp(C1Report report, XmlDocument xmlDocument)
		{
			Project curProject = _applicationController.GetCurrentProject();

			C1Report projectSrp = new C1Report();
			projectSrp.Load(xmlDocument, "srpProject");

			report.Fields["srpProject"].Subreport = projectSrp;

			projectSrp.Fields["ProjectLbl"].Text = _moduleTexts.GetText("ProjectLbl", projectSrp.Fields["ProjectLbl"].Text);
			projectSrp.Fields["UsernameLbl"].Text = _moduleTexts.GetText("UsernameLbl", projectSrp.Fields["UsernameLbl"].Text);
			projectSrp.Fields["ProgramFileLbl"].Text = _moduleTexts.GetText("ProgramFileLbl", projectSrp.Fields["ProgramFileLbl"].Text);
			projectSrp.Fields["RemarkLbl"].Text = _moduleTexts.GetText("RemarkLbl", projectSrp.Fields["RemarkLbl"].Text);

			// The user name comes from the operating system account running the process.
			projectSrp.Fields["UsernameCtl"].Text = Environment.UserName;
			// When the project hides the user remark, both the label and its value are set to an
			// empty string. When it is shown, the label is looked up under "UserRemarkLbl", and
			// the RemarkLbl field's text is passed as the second argument.
			projectSrp.Fields["UserRemarkLbl"].Text = curProject.ProjectExecutionInfo.ShouldShowUserRemarkInReports ?
				_moduleTexts.GetText("UserRemarkLbl", projectSrp.Fields["RemarkLbl"].Text):
				string.Empty;
			ApplicationContext.Context();
			
			// A project without a stored location, null or empty, shows the application title in
			// place of a file path.
			if (String.IsNullOrEmpty(curProject.ProjectLocation))
				projectSrp.Fields["ProgramFileCtl"].Text = _applicationController.AppTitle;			
			else
				projectSrp.Fields["ProgramFileCtl"].Text = curProject.ProjectLocation;			

			// The remark reflects the same manual-sorting flag that TransportCommandsSrp uses to
			// pick its transport source.
			if (_applicationController.GetCurrentProject().IsTransportListManuallySorted)
			{
				projectSrp.Fields["RemarkCtl"].Text = _moduleTexts.GetText("ManualTransportListExecutedMsg", "The manually sorted transport list has been executed.");
			}
			else
			{
				projectSrp.Fields["RemarkCtl"].Text = _moduleTexts.GetText("NoSpecialRemark", "No special remark.");
			}

			projectSrp.Fields["UserRemarkCtl"].Text = curProject.ProjectExecutionInfo.ShouldShowUserRemarkInReports ? curProject.ProjectExecutionInfo.UserRemark : string.Empty;
		}

		/// <summary>
		/// Lists every plate on the robot's base plate with its name, position count and plate id.
		/// </summary>
		private void PlatesSrp(C1Report report, XmlDocument xmlDocument)
		{
			Plates platesDs = new Plates();
			platesDs.PlatesTbl.Clear();

			foreach (Plate plate in _applicationController.GetCurrentProject().Robot.BasePlate.Plates)
			{
				// The capacity column holds the position count as a string. A null or empty plate
				// id is replaced by the text looked up under "NoIdLbl".
				platesDs.PlatesTbl.AddPlatesTblRow(
					plate.DisplayName, 
					plate.Positions.Count.ToString(),
                    !String.IsNullOrEmpty(plate.PlateId) ? plate.PlateId : _moduleTexts.GetText("NoIdLbl","NoIdLbl")
				);
			}
			
			platesDs.AcceptChanges();

			C1Report platesSrp = new C1Report();
			platesSrp.Load(xmlDocument, "srpPlates");

			report.Fields["srpPlates"].Subreport = platesSrp;

			platesSrp.DataSource.Recordset = platesDs.PlatesTbl;

			platesSrp.Fields["PlatesLbl"].Text = _moduleTexts.GetText("PlatesLbl", platesSrp.Fields["PlatesLbl"].Text);
			platesSrp.Fields["NameLbl"].Text = _moduleTexts.GetText("NameLbl", platesSrp.Fields["NameLbl"].Text);
			platesSrp.Fields["CapacityLbl"].Text = _moduleTexts.GetText("CapacityLbl", platesSrp.Fields["CapacityLbl"].Text);
			platesSrp.Fields["PlateIdLbl"].Text = _moduleTexts.GetText("PlateIdLbl", platesSrp.Fields["PlateIdLbl"].Text);
		}
	}
}
