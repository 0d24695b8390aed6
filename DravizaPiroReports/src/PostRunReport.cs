using System;
using System.Linq;
using System.Xml;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using C1.Win.C1Report;
using System.Drawing.Printing;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using Draviza.Piro.Domain;
using System.ComponentModel.Composition;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Reports.Interfaces;
using Draviza.Piro.AppController.Services;
using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
using ProjectService = Draviza.Piro.AppController.Services.ProjectService;

using System.Drawing;

namespace Draviza.Piro.Reports
{
	[Export(typeof(IPostRunReport))]
	public class PostRunReport : IPostRunReport
	{
		[Import]
		private IApplicationController _applicationController;
		private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "Report");
		private List<string> _executionErrorList;
		private List<string> _executionErrorTimestampList;
		private C1Report _report;

		public PostRunReport()
		{
		}

		public System.Drawing.Printing.PrintDocument PostRunReportDocument {

			get {
				var report = GetReport(ProjectService.PostRunReportType.Normal);

				return report.Document;
			}
		}

		public C1Report GetReport(ProjectService.PostRunReportType reportType)
		{
			_executionErrorList = new List<string>();
			_executionErrorTimestampList = new List<string>();
			_report = new C1Report();

			string runFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string sFileName = runFolder + @"\ReportDefinitions\PostRunReport.xml";

			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(sFileName);
			_report.Load(xmlDocument, "MainReport");

			if (reportType == ProjectService.PostRunReportType.OnlyErrorsAndWarnings)
					_report.Fields["PostRunReportLbl"].Text = _moduleTexts.GetText("PostRunReportErrorLbl", _report.Fields["PostRunReportLbl"].Text).Replace("{$ROBOT_NAME}", BrandingService.Branding.ProductName);
			else
				_report.Fields["PostRunReportLbl"].Text = _moduleTexts.GetText("PostRunReportLbl", _report.Fields["PostRunReportLbl"].Text).Replace("{$ROBOT_NAME}", BrandingService.Branding.ProductName);
			_report.Fields["srpSkippedReactions"].Visible = false;
			_report.Fields["PageBreak"].Visible = false;
			SkippedReactionsSrp(_report, xmlDocument);
			RobotExecutionEventsSrp(_report, xmlDocument, reportType);
			ProjectSrp(_report, xmlDocument);
			
			return _report;
		}

		private void SkippedReactionsSrp(C1Report mainReport, XmlDocument xmlDocument)
		{
			C1Report srp = new C1Report();
			srp.Load(xmlDocument, "srpSkippedReactions");
			mainReport.Fields["srpSkippedReactions"].Subreport = srp;
			srp.Fields["SkippedReactionsLbl"].Text = _moduleTexts.GetText("PlateMappingLbl", srp.Fields["SkippedReactionsLbl"].Text);

			// Plate contents
			C1Report srpSkippedReactionPositionContents = new C1Report();
			srpSkippedReactionPositionContents.Load(xmlDocument, "srpSkippedReactionPositionContents");
			srp.Fields["srpSkippedReactionPositionContents"].Subreport = srpSkippedReactionPositionContents;
			srpSkippedReactionPositionContents.Fields["AllReactionsOnPlateLbl"].Text = _moduleTexts.GetText("AllReactionsOnPlateLbl", srpSkippedReactionPositionContents.Fields["AllReactionsOnPlateLbl"].Text);
			srpSkippedReactionPositionContents.Fields["WellLbl"].Text = _moduleTexts.GetText("Well0Lbl", srpSkippedReactionPositionContents.Fields["WellLbl"].Text);
			srpSkippedReactionPositionContents.Fields["ContentLbl"].Text = _moduleTexts.GetText("Content0Lbl", srpSkippedReactionPositionContents.Fields["ContentLbl"].Text);

			C1Report srpSummaryOfReactionsInError = new C1Report();
			srpSummaryOfReactionsInError.Load(xmlDocument, "srpSummaryOfReactionsInError");
			srp.Fields["srpSummaryOfReactionsInError"].Subreport = srpSummaryOfReactionsInError;
			srpSummaryOfReactionsInError.Fields["SummaryOfReactionsInErrorLbl"].Text = _moduleTexts.GetText("SummaryOfReactionsInErrorLbl", srpSummaryOfReactionsInError.Fields["SummaryOfReactionsInErrorLbl"].Text);
			srpSummaryOfReactionsInError.Fields["WellLbl"].Text = _moduleTexts.GetText("Well0Lbl", srpSummaryOfReactionsInError.Fields["WellLbl"].Text);
			srpSummaryOfReactionsInError.Fields["ContentLbl"].Text = _moduleTexts.GetText("Content0Lbl", srpSummaryOfReactionsInError.Fields["ContentLbl"].Text);

			string missingMessage = _moduleTexts.GetText("Missing", "Missing");

			// Plates used by reactions
			List<Plate> plateList = new List<Plate>();
			foreach (var transport in _applicationController.GetCurrentProject().FluidTransports) 
			{
				if (transport.Target != null && transport.Target is ReactionDefinition) 
				{
					ReactionDefinition reactionDefinition = (ReactionDefinition)transport.Target;
					foreach (Plate p in reactionDefinition.Plates) 
					{
						if (!plateList.Contains(p)) 
						{
							plateList.Add(p);
						}
					}
				}
			}

			List<Well> reactionWells = new List<Well>();
			foreach (Plate plate in plateList) 
			{
				foreach (Position position in plate.Positions) 
				{
					if (position.FunctionalArea != null && position.FunctionalArea is ReactionArea && position.Allocation is Well) 
					{
						Well well = (Well)position.Allocation;
						reactionWells.Add(well);
					}
				}
			}

			List<Well> inProgressWells = new List<Well>();
			foreach (Well wellLoop in reactionWells) 
			{
				foreach (Content content in wellLoop.Composition) 
				{
					if (!HasTargetWellContentOfSourceWell(wellLoop, content.Well)) 
					{
						if (!inProgressWells.Contains(wellLoop)) 
						{
							inProgressWells.Add(wellLoop);
						}
					}
				}
			}
			mainReport.Fields["srpSkippedReactions"].Visible = true;
			// Sort the incomplete reactions by plate, then by position
			inProgressWells = inProgressWells.OrderBy(x => int.Parse(x.Position.Plate.DisplayCoordinate)).ThenBy(x => x.Position.FullDisplayCoordinate).ToList();


			SkippedReactionPlates srpDS = new SkippedReactionPlates();
			srpDS.SkippedReactionPlatesTbl.Clear();
			SkippedReactionPositionContents srpPositionDS = new SkippedReactionPositionContents();
			srpPositionDS.SkippedReactionPositionContentTbl.Clear();
			SkippedReactionPositionContents srpPositionDsDetails = new SkippedReactionPositionContents();
			srpPositionDsDetails.SkippedReactionPositionContentTbl.Clear();
			List<string> skippedPositionList = new List<string>();

			List<string> processedPlates = new List<string>();
			string currentPlate = "";
			Dictionary<string, bool> wasMissingPositionResolvedOnPlate = new Dictionary<string, bool>();
			foreach (Well w in reactionWells) 
			{
				if (currentPlate != w.Position.Plate.DisplayCoordinate) 
				{
					currentPlate = w.Position.Plate.DisplayCoordinate;
					foreach (Well w2 in reactionWells) 
					{
						if (currentPlate == w2.Position.Plate.DisplayCoordinate) 
						{
							bool isMissing = false;
							if (inProgressWells.Contains(w2)) 
							{
								skippedPositionList.Add(w2.Position.FullDisplayCoordinate);
								isMissing = true;
								if (!wasMissingPositionResolvedOnPlate.ContainsKey(currentPlate))
								{
									wasMissingPositionResolvedOnPlate.Add(currentPlate, true);
								}
							}
							string position = w2.Position.FullDisplayCoordinate;
							string content = "";
							foreach(Content c in w2.Composition)
							{
								string segmentId = string.Empty;
								//Get segment id of the source well
								if (c != null && c.Well != null && c.Well.Position != null && c.Well.Position.Plate is FluidPlate)
								{
									FluidPlate fp = c.Well.Position.Plate as FluidPlate;
									if(fp != null && fp.HasSegment)
									{
										Segment s = c.Well.Position.Segments.FirstOrDefault();
                                        if (s != null)
                                        {
                                            segmentId = s.Id;
                                        }
									}
								}
								if(!HasTargetWellContentOfSourceWell(w2, c.Well))
								{
									content = content + c.DisplayName + " (" + missingMessage + ")";
								}
								else
								{
									content += c.DisplayName;
								}
								string idString = string.Empty;
								string concentrationString = string.Empty;
								
								if (c is Mix)
									idString = ((Mix)c).Id;
								else if (c is Reagent)
									idString = ((Reagent)c).Id;
								else if (c is StandardContent)
								{
									idString = ((StandardContent)c).Id;
									double conc = ((StandardContent)c).Concentration;
									concentrationString = conc.ToString("0.00");
								}
								else if (c is Sample)
								{
									idString = ((Sample)c).Id;
									concentrationString = ((Sample)c).Concentration.ToString("0.00");
								}
									

								if (!string.IsNullOrEmpty(idString))
									content = content + ", Id: " + idString;

								if(!string.IsNullOrEmpty(segmentId))
									content = content + ", segment Id: " + segmentId;

								if(!string.IsNullOrEmpty(concentrationString))
									content = content + ", " + _moduleTexts.GetText("ConcentrationShortLbl", "Conc.") + ": " + concentrationString;

								content = content + "\n";
							}
							content = content.Length > 0 ? content.Substring(0, content.Length - 1) : _moduleTexts.GetText("EmptyLbl", "Empty");
							string detailsPosition = position;
							string detailsContent = content;
							srpPositionDS.SkippedReactionPositionContentTbl.AddSkippedReactionPositionContentTblRow(detailsPosition, detailsContent, currentPlate);
							if (isMissing)
							{
								srpPositionDsDetails.SkippedReactionPositionContentTbl.AddSkippedReactionPositionContentTblRow(detailsPosition, detailsContent, currentPlate);
							}
						}
					}

					if (!wasMissingPositionResolvedOnPlate.ContainsKey(currentPlate) || !wasMissingPositionResolvedOnPlate[currentPlate])
					{
						string nothingMissingMessage = _moduleTexts.GetText("NothingMissingLbl", "Plate was fully pipetted.");
						//Add a row without position that says the plate is complete
						srpPositionDsDetails.SkippedReactionPositionContentTbl.AddSkippedReactionPositionContentTblRow("", nothingMissingMessage, currentPlate);
					}
					processedPlates.Add(currentPlate);
				}
			}
			DrawSkippedPlatesNotificationArgs skippedPlatesArgs = new DrawSkippedPlatesNotificationArgs();
			skippedPlatesArgs.SkippedPositionList = skippedPositionList;
			skippedPlatesArgs.Plates = plateList;
			skippedPlatesArgs.PlateImageList = new List<Image>();

			_applicationController.NotifyStatus(StatusNotification.DrawSkippedPlates, skippedPlatesArgs);

			for (int i = 0; i < processedPlates.Count; i++)
			{
				var plateText = processedPlates[i];
				Image skippedReactionImage = null;
				if (skippedPlatesArgs.PlateImageList.Count > i)
				{
					skippedReactionImage = skippedPlatesArgs.PlateImageList[i];
				}
				srpDS.SkippedReactionPlatesTbl.AddSkippedReactionPlatesTblRow(skippedReactionImage, plateText);
			}

			srpDS.AcceptChanges();
			srp.DataSource.Recordset = srpDS.SkippedReactionPlatesTbl;
			srpPositionDS.AcceptChanges();
			srpSkippedReactionPositionContents.DataSource.Recordset = srpPositionDS.SkippedReactionPositionContentTbl;
			srpPositionDsDetails.AcceptChanges();
			srpSummaryOfReactionsInError.DataSource.Recordset = srpPositionDsDetails.SkippedReactionPositionContentTbl;
		}

		private void RobotExecutionEventsSrp(C1Report report, XmlDocument xmlDocument, ProjectService.PostRunReportType reportType)
		{
			var robotEvents = new List<RobotExecutionBase>(_applicationController.GetCurrentProject().RobotExecutionEvents);

			RobotExecutionEvents robotExecutionEventsDs = new RobotExecutionEvents();
			//Just in case it is not empty (that shouldn't happen)
			robotExecutionEventsDs.RobotExecutionEventsTbl.Clear();

			int ct = 0;
			foreach (RobotExecutionBase reb in robotEvents)
			{
				if (reportType == ProjectService.PostRunReportType.OnlyErrorsAndWarnings)
				{
					//For the 'errors only' version, skip the RobotExecutionEvents if 
					// - It is not an error AND not a notification
					if (!(reb is RobotExecutionError) && !(reb is RobotNotificationEvent))
					{
						ct++;
						continue;
					}
					else
					{
						//Check for simulation start event
						if (reb is RobotNotificationEvent)
						{
							RobotNotificationEvent reNotification = reb as RobotNotificationEvent;
							if (reNotification.RobotNotificationCode == RobotNotificationCode.InformationId_SimulationStart)
							{
								ct++;
								continue;
							}
						}

						//If n-th event in current foreach loop is RobotNotificationSkipAspirationEvent or SkipDispensionEvent, also report the event before it,
						//unless that one is a skip event itself.
						if (reb is RobotNotificationSkipAspirationEvent || reb is RobotNotificationSkipDispensionEvent)
						{
							if (ct > 0)
							{
								//Get index of RobotExecutionBase on position that is current position - 1
								int positionBeforeCurrent = robotEvents.IndexOf(reb) - 1;

								if (!(robotEvents[positionBeforeCurrent] is RobotNotificationSkipAspirationEvent) 
									&& !(robotEvents[positionBeforeCurrent] is RobotNotificationSkipDispensionEvent))
								{
									CreateExecutionEventForEvent(robotEvents[positionBeforeCurrent], robotExecutionEventsDs);
								}
							}
						}
					}

				}

				ct++;
				CreateExecutionEventForEvent(reb, robotExecutionEventsDs);
			}
			robotExecutionEventsDs.AcceptChanges();

			C1Report srpRobotExecutionEvents = new C1Report();
			srpRobotExecutionEvents.Load(xmlDocument, "srpRobotExecutionEvents");
			report.Fields["srpRobotExecutionEvents"].Subreport = srpRobotExecutionEvents;
			srpRobotExecutionEvents.DataSource.Recordset = robotExecutionEventsDs.RobotExecutionEventsTbl;
			srpRobotExecutionEvents.Fields["RobotExecutionEventsLbl"].Text = _moduleTexts.GetText("RobotExecutionEventsLbl", srpRobotExecutionEvents.Fields["RobotExecutionEventsLbl"].Text);
			srpRobotExecutionEvents.Fields["EventTimeLbl"].Text = _moduleTexts.GetText("EventTimeLbl", srpRobotExecutionEvents.Fields["EventTimeLbl"].Text);
			srpRobotExecutionEvents.Fields["EventTypeLbl"].Text = _moduleTexts.GetText("EventTypeLbl", srpRobotExecutionEvents.Fields["EventTypeLbl"].Text);
			srpRobotExecutionEvents.Fields["EventDataLbl"].Text = _moduleTexts.GetText("EventDataLbl", srpRobotExecutionEvents.Fields["EventDataLbl"].Text);
		}

		private string CreateExecutionEventForEvent(RobotExecutionBase reb, RobotExecutionEvents robotExecutionEventsDs)
		{
			string eventType = "";
			string eventData = "";

			if (reb.GetType() == typeof(RobotExecutionEvent))
			{
				eventType = _moduleTexts.GetText(((RobotExecutionEvent)reb).TransportCommand.CommandType, ((RobotExecutionEvent)reb).TransportCommand.CommandType);
				eventData = ((RobotExecutionEvent)reb).TransportCommand.CommandData;
			}

			if (reb.GetType() == typeof(RobotExecutionError))
			{
				eventType = _moduleTexts.GetText("Exception", "Exception");
				eventData = _moduleTexts.GetText(((RobotExecutionError)reb).ErrorToken.ToString(), ((RobotExecutionError)reb).ErrorToken.ToString());
				if (!string.IsNullOrEmpty(((RobotExecutionError)reb).AdditionalInfo))
				{
					eventData = eventData.Replace("${ADDITIONAL_INFO}", ((RobotExecutionError)reb).AdditionalInfo);
				}
				else
				{
					eventData = eventData.Replace("${ADDITIONAL_INFO}", "");
				}

				_executionErrorList.Add(eventData);
				_executionErrorTimestampList.Add(reb.ExecutionTime.ToString("HH:mm:ss"));
			}

			if (reb.GetType() == typeof(RobotExecutionPauseEvent))
			{
				eventType = _moduleTexts.GetText("Pause", "Pause");
			}

			if (reb.GetType() == typeof(RobotExecutionStartEvent))
			{
				eventType = _moduleTexts.GetText("Start", "Start");
			}

			if (reb.GetType() == typeof(RobotExecutionStopEvent))
			{
				eventType = _moduleTexts.GetText("Stop", "Stop");
			}

			if (reb is RobotNotificationEvent)
			{
				RobotNotificationEvent reNotification = (RobotNotificationEvent)reb;
				eventType = _moduleTexts.GetText("Notification", "Notification");
				eventData = _moduleTexts.GetText(reNotification.RobotNotificationCode.ToString(), reNotification.RobotNotificationCode.ToString());
				if (!string.IsNullOrEmpty(reNotification.AdditionalData))
				{
					eventData += "\n" + _moduleTexts.GetText(reNotification.AdditionalData, reNotification.AdditionalData);
				}

				switch (reNotification.RobotNotificationCode)
				{
                    case RobotNotificationCode.InformationId_SimulationStart:
						break;
					case RobotNotificationCode.InformationId_Wait:
                        //Wait commands....
                        eventType = _moduleTexts.GetText("Wait", "Wait");
                        eventData = _moduleTexts.GetText(reNotification.OptionalDataString, reNotification.OptionalDataString);
						break;

					case RobotNotificationCode.RuntimeId_UserAbort:
					case RobotNotificationCode.RuntimeId_UserError:
					case RobotNotificationCode.RuntimeId_NoSpaceForPlateToBeRemoved:
					case RobotNotificationCode.RuntimeId_BarcodeMisread:
					case RobotNotificationCode.RuntimeId_ErrorParsingDeckLayout:
					case RobotNotificationCode.RuntimeId_ErrorParsingInformationText:
						//Execution stopped/ended unexpectedly
						_executionErrorList.Add(eventData);
						_executionErrorTimestampList.Add(reNotification.ExecutionTime.ToString("HH:mm:ss"));
						break;

					case RobotNotificationCode.InformationId_NotEnoughFluid:
					case RobotNotificationCode.InformationId_SkipAspiration:
					case RobotNotificationCode.InformationId_SkipDispension:
					case RobotNotificationCode.InformationId_SkipMixTransport:
						//Skipped or incomplete transports are added as error
						_executionErrorList.Add(eventData);
						_executionErrorTimestampList.Add(reNotification.ExecutionTime.ToString("HH:mm:ss"));
						break;
				}
			}

			robotExecutionEventsDs.RobotExecutionEventsTbl.AddRobotExecutionEventsTblRow(eventType, eventData, reb.ExecutionTime.ToString("HH:mm:ss"));
			return eventData;
		}

		private void ProjectSrp(C1Report report, XmlDocument xmlDocument)
		{
			Project currentProject = _applicationController.GetCurrentProject();

			C1Report srpProject = new C1Report();
			srpProject.Load(xmlDocument, "srpProject");
			report.Fields["srpProject"].Subreport = srpProject;

			srpProject.Fields["ProjectLbl"].Text = _moduleTexts.GetText("ProjectLbl", srpProject.Fields["ProjectLbl"].Text);
			srpProject.Fields["UsernameLbl"].Text = _moduleTexts.GetText("UsernameLbl", srpProject.Fields["UsernameLbl"].Text);
			srpProject.Fields["FirmwareVersionLbl"].Text = _moduleTexts.GetText("FirmwareVersionLbl", srpProject.Fields["FirmwareVersionLbl"].Text);
			srpProject.Fields["ProgramFileLbl"].Text = _moduleTexts.GetText("ProgramFileLbl", srpProject.Fields["ProgramFileLbl"].Text);
			srpProject.Fields["RunningTimeLbl"].Text = _moduleTexts.GetText("RunningTimeLbl", srpProject.Fields["RunningTimeLbl"].Text);
			srpProject.Fields["RemarkLbl"].Text = _moduleTexts.GetText("RemarkLbl", srpProject.Fields["RemarkLbl"].Text);
			srpProject.Fields["HepaLbl"].Text = _moduleTexts.GetText("HepaLbl", srpProject.Fields["HepaLbl"].Text);
			srpProject.Fields["SoftwareVersionLbl"].Text = _moduleTexts.GetText("SoftwareVersionLbl", "Software version:");
			srpProject.Fields["RobotSerialNumberLbl"].Text = _moduleTexts.GetText("RobotSerialNumberLbl", srpProject.Fields["RobotSerialNumberLbl"].Text);
			srpProject.Fields["BasedOnFilenameLbl"].Text = "";
			srpProject.Fields["UserRemarkLbl"].Text = currentProject.ProjectExecutionInfo.ShouldShowUserRemarkInReports ? _moduleTexts.GetText("UserRemarkLbl", srpProject.Fields["UserRemarkLbl"].Text) : string.Empty;

			if (!string.IsNullOrEmpty(currentProject.ProjectExecutionInfo.BasedOnProjectName))
			{
				srpProject.Fields["BasedOnFilenameLbl"].Text = _moduleTexts.GetText("BasedOnLbl", "Based on:");
			}

			//Fields that depend on an active project
			if (!string.IsNullOrEmpty(currentProject.ProjectExecutionInfo.User))
			{
				srpProject.Fields["UsernameCtl"].Text = currentProject.ProjectExecutionInfo.User;
			}
			else
			{
				srpProject.Fields["UsernameCtl"].Text = Environment.UserName;
			}

			ApplicationContext.Context();

            if (!string.IsNullOrEmpty(_applicationController.GetCurrentProject().ProjectExecutionInfo.RobotFirmwareVersion))
            {
                srpProject.Fields["FirmwareVersionCtl"].Text = _applicationController.GetCurrentProject().ProjectExecutionInfo.RobotFirmwareVersion;
            }
            else
            {
                srpProject.Fields["FirmwareVersionCtl"].Text = _applicationController.RobotParam.FirmwareVersion;
            }

			if (string.IsNullOrEmpty(currentProject.ProjectExecutionInfo.ProjectFileName))
			{
				srpProject.Fields["ProgramFileCtl"].Text = _applicationController.AppTitle;
			}
			else
			{
				srpProject.Fields["ProgramFileCtl"].Text = currentProject.ProjectExecutionInfo.ProjectFileName;
			}

			if (string.IsNullOrEmpty(_applicationController.GetCurrentProject().ProjectExecutionInfo.RobotSerialNumber))
			{
				srpProject.Fields["RobotSerialNumberCtl"].Text = _moduleTexts.GetText("UnknownTxt", "Unknown");
			}
			else
			{
				srpProject.Fields["RobotSerialNumberCtl"].Text = _applicationController.GetCurrentProject().ProjectExecutionInfo.RobotSerialNumber;
			}
			

			var projectRemarks = new List<string>();
			if (_applicationController.GetCurrentProject().IsTransportListManuallySorted)
				projectRemarks.Add(_moduleTexts.GetText("ManualTransportListExecutedMsg", "The manually sorted transport list has been executed."));
			if (_applicationController.GetCurrentProject().HasSampleMultidispensingEnabled)
				projectRemarks.Add(_moduleTexts.GetText("SampleMultidispensingEnabled", "Sample multi dispensing has been enabled."));
			if (projectRemarks.Count == 0)
				projectRemarks.Add(_moduleTexts.GetText("NoSpecialRemark", "No special remark."));

			srpProject.Fields["RemarkCtl"].Text = String.Join(" ", projectRemarks);

			srpProject.Fields["SoftwareVersionCtl"].Text = currentProject.ProjectExecutionInfo.SoftwareVersion;
			srpProject.Fields["BasedOnFilenameCtl"].Text = !string.IsNullOrEmpty(currentProject.ProjectExecutionInfo.BasedOnProjectName) ? Path.GetFileName(currentProject.ProjectExecutionInfo.BasedOnProjectName) : "";
			srpProject.Fields["UserRemarkCtl"].Text = currentProject.ProjectExecutionInfo.ShouldShowUserRemarkInReports ? currentProject.ProjectExecutionInfo.UserRemark : string.Empty;


			// Running time
			var raEvents = _applicationController.GetCurrentProject().RobotExecutionEvents;
			DateTime StartDateTime = DateTime.Now;
			DateTime EndDateTime = DateTime.Now;
			bool firstEvent = true;

			bool skipReport = false;
			bool incompleteReport = false;

			foreach (RobotExecutionBase reb in raEvents)
			{
				if (firstEvent)
				{
					StartDateTime = reb.ExecutionTime;
					firstEvent = false;
				}

				EndDateTime = reb.ExecutionTime;

				if (reb is RobotNotificationEvent)
				{
					RobotNotificationEvent reNotification = reb as RobotNotificationEvent;
					switch (reNotification.RobotNotificationCode)
					{
						case RobotNotificationCode.InformationId_NotEnoughFluid:
						case RobotNotificationCode.InformationId_SkipMixTransport:
							incompleteReport = true;
							break;
						case RobotNotificationCode.InformationId_SkipAspiration:
						case RobotNotificationCode.InformationId_SkipDispension:
							skipReport = true;
							break;
						case RobotNotificationCode.RuntimeId_UserAbort:
							skipReport = true;
							break;
					}
				}
				else if (reb.GetType() == typeof(RobotExecutionError))
				{
					RobotExecutionError raError = reb as RobotExecutionError;
					switch (raError.ErrorToken)
					{
						case RobotExecutionToken.Failure_ExecutionAbortedByOperator:
							skipReport = true;
							break;
						case RobotExecutionToken.Failure_AbortDueToErrorWhileAProcessWasRunning:
							incompleteReport = true;
							break;
					}
				}
			}

			if (firstEvent)
			{
				//No events were executed -> skip duration calculation
				srpProject.Fields["RunningTimeCtl"].Text = "";
			}
			else
			{
				TimeSpan runningTime = EndDateTime - StartDateTime;
				int hours = (int)runningTime.TotalHours;
				int minutes = runningTime.Minutes;
				int seconds = runningTime.Seconds;

				string sHours = "" + hours;
				string sMinutes = "" + minutes;
				string sSeconds = "" + seconds;
				if (hours < 10)
					sHours = "0" + sHours;
				if (minutes < 10)
					sMinutes = "0" + sMinutes;
				if (seconds < 10)
					sSeconds = "0" + sSeconds;

                srpProject.Fields["RunningTimeCtl"].Text = sHours + ":" + sMinutes + ":" + sSeconds;
			}


			srpProject.Fields["MultiDispensingLbl"].Text = _moduleTexts.GetText("MultidispensingLbl", "Multi-dispensing:");
			srpProject.Fields["LevelSensingLbl"].Text = _moduleTexts.GetText("LevelSensingLbl", "Level-sensing:");
			srpProject.Fields["LevelSensingEachTimesLbl"].Text = _moduleTexts.GetText("LevelSensingEachTimesLbl", "Level-sensing each times:");
            srpProject.Fields["SkipMissingSamplesLbl"].Text = _moduleTexts.GetText("SkipMissingSamplesLbl", "Skip missing samples:");
      
			srpProject.Fields["HepaLbl"].Text = _moduleTexts.GetText("HepaLbl", "HEPA:");
			srpProject.Fields["ForceTipChangeLbl"].Text = _moduleTexts.GetText("ForceTipChangeLbl", "Force tip change:");

			srpProject.Fields["MultiDispensingCtl"].Text = ConvertBoolToOnOff(_applicationController.GetCurrentProject().ProjectExecutionInfo.IsMultidispensingEnabled);
			srpProject.Fields["LevelSensingCtl"].Text = ConvertBoolToOnOff(_applicationController.GetCurrentProject().ProjectExecutionInfo.IsLevelSensingEnabled);
			srpProject.Fields["LevelSensingEachTimesCtl"].Text = _applicationController.GetCurrentProject().ProjectExecutionInfo.LevelSensingEachTimesCount.ToString();
			srpProject.Fields["SkipMissingSamplesCtl"].Text = ConvertBoolToOnOff(_applicationController.GetCurrentProject().ProjectExecutionInfo.IsSkipMissingSamplesEnabled);
			srpProject.Fields["HepaCtl"].Text = ConvertBoolToOnOff(_applicationController.GetCurrentProject().ProjectExecutionInfo.IsHepaEnabled);
			srpProject.Fields["ForceTipChangeCtl"].Text = ConvertBoolToOnOff(_applicationController.GetCurrentProject().ProjectExecutionInfo.IsForceTipChangeEnabled);

			var globalErrorMessages = new List<string>();
			try
			{
				if (_applicationController.GetCurrentProject().ProjectExecutionInfo.IsPumpServiceCyclePeriodExpired)
					globalErrorMessages.Add(_moduleTexts.GetText("PumpServiceCycleDateExpired", "The expiration date of the pump with serial number ${PUMP_SERIAL} is expired.").Replace("${PUMP_SERIAL}", _applicationController.GetCurrentProject().ProjectExecutionInfo.PumpSerialNumber));
				if (_applicationController.GetCurrentProject().ProjectExecutionInfo.IsPumpMaximumUsagePeriodExpired)
					globalErrorMessages.Add(_moduleTexts.GetText("PumpMaxUsageTimeExpired", "The maximum usage time of the pump with serial number ${PUMP_SERIAL} is expired.").Replace("${PUMP_SERIAL}", _applicationController.GetCurrentProject().ProjectExecutionInfo.PumpSerialNumber));
			}
			catch (Exception ex)
			{
				_applicationController.ShowErrorMessageDialog(ex.Message, ex);
			}
			//Global errors and notes
			if (skipReport)
				globalErrorMessages.Add(_moduleTexts.GetText("GeneralError_SamplesSkipped", "Not all sample transports have been completed successfully because some of the samples were not available. Please check the transport protocol to find out the missing ones."));
			if (incompleteReport)
				globalErrorMessages.Add(_moduleTexts.GetText("GeneralError_MixesSkipped_NotEnoughFluid", "Not all mix transports have been completed successfully because some mixes ran out of fluid. Please check the transport protocol to find out the not pipetted mix into reaction transports."));

			if (globalErrorMessages.Count > 0)
				srpProject.Fields["GlobalErrorMsgLbl"].Text = "\n\n\n" + String.Join("\n", globalErrorMessages) + "\n\n\n\n";
			else
				srpProject.Fields["GlobalErrorMsgLbl"].Text = string.Empty;
		}

		private string ConvertBoolToOnOff(bool value)
		{
			const bool PARAM_TRUE = true;
			if (value == false)
			{
				return _moduleTexts.GetText("OffLbl", "Off");
			}
			
			if (value == PARAM_TRUE)
			{
				return _moduleTexts.GetText("OnLbl", "On");
			}

			return _moduleTexts.GetText("OffLbl", "Off");
		}

		private bool HasTargetWellContentOfSourceWell(Well targetWell, Well sourceWell)
		{
			return !(from e in _applicationController.GetCurrentProject().RobotExecutionEvents
					where (e as RobotNotificationSkipDispensionEvent) != null && (e as RobotNotificationSkipDispensionEvent).SourceWell == sourceWell && (e as RobotNotificationSkipDispensionEvent).TargetWell == targetWell
					select e).Any();
		}
	}
}
