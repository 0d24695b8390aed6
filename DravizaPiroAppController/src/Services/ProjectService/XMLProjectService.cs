using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Xml;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.AppController.Interfaces;
using System.Xml.Schema;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.Domain.ExecutedEvents;

using Draviza.Piro.AppController.Services.ProjectService.XMLNodes;
using FluidTransportElement = Draviza.Piro.AppController.Services.ProjectService.XMLNodes.FluidTransportElement;
using Draviza.Piro.AppController.Services.XMLProjectTransformationService;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.AppController.Services.SigningService;
using Draviza.Piro.AppController.Services.Interfaces.XMLProjectTransformationService;
using Draviza.Piro.AppController.Services.Interfaces.SigningService;

namespace Draviza.Piro.AppController.Services.ProjectService
{
    [Export(typeof(IXMLProjectService))]
    public partial class XMLProjectService : IXMLProjectService
    {
        #region Private fields

        /// <summary>
        /// Lookup from Guid to loaded domain object, rebuilt at the start of each LoadProject call.
        /// It is passed to the post-run report reader and the manual transport reader so they can
        /// resolve references by Guid. It is cleared again in LoadProject's finally block, so
        /// nothing from one load is visible during the next.
        /// </summary>
        private Dictionary<Guid, ModelBase> _guidToModelBaseObjectMapping;

        /// <summary>
        /// The four imported services are set by MEF composition when this exported class is built.
        /// Every public method here that touches them needs a composed instance.
        /// </summary>
        [Import]
        private IXMLProjectTransformationService _xmlProjectTransformationService;

        [Import]
        private IPlateRepository _plateRepository;

        [Import]
        private IApplicationController _applicationController;

        [Import]
        private IXmlSigningService _xmlSigningService;

        #endregion

        #region IProjectService Members

        /// <summary>
        /// Adding a project is not offered through this service; the call always throws
        /// NotSupportedException.
        /// </summary>
        public void AddProject(Project project)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a complete project XML document in memory, runs it through the transformation
        /// service, and signs it. It then writes it to outputStream and leaves the stream rewound
        /// to position 0 for the caller. project.ProjectLocation must be non-null, because ToLower
        /// is called on it both for the template check and for choosing the signing format.
        /// </summary>
        public void SaveProject(MemoryStream outputStream, Project project, string version = null)
        {
            // The root Robot and BasePlate objects are required, since the whole plate layout is
            // written from basePlate. Without them the save is refused before anything is built.
            if (project == null || project.Robot == null || project.Robot.BasePlate == null)
            {
                throw new InvalidOperationException("NoValidProjectToSave");
            }
            BasePlate basePlate = project.Robot.BasePlate;
            XmlDocument xmlDocument = new XmlDocument();
            var projectNode = GetXmlNode(xmlDocument, "Project");
            xmlDocument.AppendChild(projectNode);

            //clear pwd from non-template files
            if (!project.ProjectLocation.ToLower().EndsWith(Branding.TemplateFileType))
            {
                // This changes the project object itself, not just the output, so after a save to
                // a non-template location the in-memory password is gone too. LoadProject keeps
                // the same rule and only reads templatePassword when the file name ends with the
                // template extension.
                project.TemplatePassword = string.Empty;
            }

            // Every flag is written as an attribute through GetXmlAttribute, which calls ToString.
            // Booleans become "True"/"False", which bool.Parse and Convert.ToBoolean in
            // LoadProject accept back. Null values become empty attributes.
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "version", CurrentXMLVersion));
            // createdDate is only written here and is not read back by LoadProject.
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "createdDate", DateTime.Now.ToString()));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "type", project.GetType().ToString()));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "useLevelsensing", project.ShouldUseLevelsensingForDefinedWells));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "usePathfindingAlgorithm", project.ShouldUsePathfinderAlgorithm));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "useMultidispensing", project.IsMultidispensing));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "forceTipChange", project.ShouldForceTipChange));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "isExecutedWithRobot", project.ProjectExecutionInfo.IsExecuted));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "levelsensingNTime", project.LevelSensingNTimes));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "isTransportListManuallySorted", project.IsTransportListManuallySorted));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "isHepaActivated", project.IsHepaFilterActivated));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "shouldSkipMissingSamples", project.ShouldSkipMissingSamples));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedSoftwareVersion", project.ProjectExecutionInfo.SoftwareVersion));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedWithFirmwareVersion", project.ProjectExecutionInfo.RobotFirmwareVersion));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "isPumpMaxUsagePeriodExpired", project.ProjectExecutionInfo.IsPumpMaximumUsagePeriodExpired));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "isPumpServiceCyclePeriodExpired", project.ProjectExecutionInfo.IsPumpServiceCyclePeriodExpired));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedWithPumpSerialNumber", project.ProjectExecutionInfo.PumpSerialNumber));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedWithRobotSerialNumber", project.ProjectExecutionInfo.RobotSerialNumber));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedFilename", project.ProjectExecutionInfo.ProjectFileName));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedMultidispensingEnabled", project.ProjectExecutionInfo.IsMultidispensingEnabled));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedLevelSensingEnabled", project.ProjectExecutionInfo.IsLevelSensingEnabled));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedLevelSensingEachTimesCount", project.ProjectExecutionInfo.LevelSensingEachTimesCount));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedSkipMissingSamplesEnabled", project.ProjectExecutionInfo.IsSkipMissingSamplesEnabled));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedForceTipChangeEnabled", project.ProjectExecutionInfo.IsForceTipChangeEnabled));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedHepaEnabled", project.ProjectExecutionInfo.IsHepaEnabled));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "templatePassword", project.TemplatePassword));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "baseProjectFilename", project.ProjectExecutionInfo.BasedOnProjectName));
            projectNode.Attributes.Append(GetXmlAttribute(xmlDocument, "executedPlateDatabaseVersion", project.ProjectExecutionInfo.PlateDatabaseVersion));

            //User remark
            var userRemarkNode = GetXmlNode(xmlDocument, "UserRemark");
            // The remark is HTML-encoded before being set as InnerText, and XmlDocument escapes it
            // again. For example, "a<b" is encoded to "a&lt;b" and stored as "a&amp;lt;b". On
            // load, InnerText yields "a&lt;b" and HtmlDecode returns "a<b".
            userRemarkNode.Attributes.Append(GetXmlAttribute(xmlDocument, "shouldShowUserRemarkInReports", project.ProjectExecutionInfo.ShouldShowUserRemarkInReports));
            // HtmlEncode returns null for a null remark, which is why the next line falls back to
            // an empty string.
            var uremark = HttpUtility.HtmlEncode(project.ProjectExecutionInfo.UserRemark);
            userRemarkNode.InnerText = uremark ?? string.Empty;
            projectNode.AppendChild(userRemarkNode);

            //Robot node
            var robotNode = GetXmlNode(xmlDocument, "Robot");
            projectNode.AppendChild(robotNode);

            // BasePlate node
            var basePlateNode = GetXmlNode(xmlDocument, "BasePlate");
            robotNode.AppendChild(basePlateNode);

            // boundry nodes
            var boundariesNode = GetXmlNode(xmlDocument, "Boundaries");
            basePlateNode.AppendChild(boundariesNode);
            XmlNode boundryNode;
            // Boundary points are written in collection order as x/y attribute pairs under
            // Boundaries.
            foreach (Coordinates boundry in basePlate.Boundaries)
            {
                boundryNode = GetXmlNode(xmlDocument, "Boundary");
                boundryNode.Attributes.Append(GetXmlAttribute(xmlDocument, "x", boundry.X.ToString()));
                boundryNode.Attributes.Append(GetXmlAttribute(xmlDocument, "y", boundry.Y.ToString()));
                boundariesNode.AppendChild(boundryNode);
            }

            //arrestors
            var arrestorsNode = GetXmlNode(xmlDocument, "Arrestors");
            basePlateNode.AppendChild(arrestorsNode);
            XmlNode arrestorNode;
            foreach (var arrestor in basePlate.Arrestors)
            {
                arrestorNode = GetXmlNode(xmlDocument, "Arrestor");
                // Each arrestor records its display coordinate as id, its type name, and its x/y
                // position.
                arrestorNode.Attributes.Append(GetXmlAttribute(xmlDocument, "id", arrestor.DisplayCoordinate));
                arrestorNode.Attributes.Append(GetXmlAttribute(xmlDocument, "type", arrestor.ArrestorType.ToString()));
                arrestorNode.Attributes.Append(GetXmlAttribute(xmlDocument, "x", arrestor.Coordinates.X.ToString()));
                arrestorNode.Attributes.Append(GetXmlAttribute(xmlDocument, "y", arrestor.Coordinates.Y.ToString()));
                arrestorsNode.AppendChild(arrestorNode);
            }

            // Plates hold each plate's placement on the base plate. The plate definitions
            // themselves are written separately further down, and only when _savePlateInformations
            // is set.
            var platesNode = GetXmlNode(xmlDocument, "Plates");
            basePlateNode.AppendChild(platesNode);
            foreach (Plate plate in basePlate.Plates)
            {
                platesNode.AppendChild(CreatePlateOnBasePlateXMLNode(xmlDocument, plate));
            }

            //functions nodes
            var functionsNode = GetXmlNode(xmlDocument, "Functions");
            projectNode.AppendChild(functionsNode);
            FunctionalArea functionalArea;
            // Areas are looked up by id. Ids whose area cannot be found, and areas for which
            // CreateFunctionalAreaNode returns null, are skipped rather than written as empty
            // nodes.
            foreach(var functionalAreaID in project.AllExistingFunctionalAreas)
            {
                functionalArea = project.FindFunctionalArea(functionalAreaID);
                if (functionalArea != null)
                {
                    var functionalNode = this.CreateFunctionalAreaNode(xmlDocument, functionalArea);
                    if (functionalNode != null)
                    {
                        functionsNode.AppendChild(functionalNode);
                    }
                }
            }

            // The six group nodes are built up front and then appended after the per-area nodes.
            // In the file they follow all functional areas in the order sample groups, standards,
            // reactions, normalizations, dilutions, storage definitions.
            var sampleGroupsNode = this.CreateSampleGroupsNode(xmlDocument, project);
            var standardsNode = this.CreateStandardsNode(xmlDocument, project);
            var reactionsNode = this.CreateReactionDefinitionsNode(xmlDocument, project);
            var normalizationsNode = this.CreateNormalizationsNode(xmlDocument, project);
            var dilutionsNode = this.CreateDilutionsNode(xmlDocument, project);
            var storageDefinitionNode = this.CreateStorageDefinitionsNode(xmlDocument, project);

            functionsNode.AppendChild(sampleGroupsNode);
            functionsNode.AppendChild(standardsNode);
            functionsNode.AppendChild(reactionsNode);
            functionsNode.AppendChild(normalizationsNode);
            functionsNode.AppendChild(dilutionsNode);
            functionsNode.AppendChild(storageDefinitionNode);


            //plate definition node
            if (_savePlateInformations)
            {
                // Plate definitions are only embedded when _savePlateInformations is set.
                // LoadProject checks the same field before recreating plates from the file, so
                // both sides must agree.
                XmlNode plateDefinitionNode = GetPlateDefinitionsNode(xmlDocument, basePlate);
                projectNode.AppendChild(plateDefinitionNode);
            }

            //PostRunReport
            PostRunReportEventsElement postRunReportEventsElement = new PostRunReportEventsElement(project.RobotExecutionEvents, xmlDocument);
            // The robot execution events go into a PostRunReportEvents element, which LoadProject
            // reads back to replace the project's execution events.
            projectNode.AppendChild(postRunReportEventsElement);

            // The manual transport list is only written when the list is marked as manually
            // sorted. LoadProject relies on this, expecting the ManualFluidTransportList node
            // whenever that flag is set.
            if (project.IsTransportListManuallySorted)
            {
                XmlNode manualFluidTransportListNode = GetXmlNode(xmlDocument, "ManualFluidTransportList");
                if (manualFluidTransportListNode != null)
                {
                    foreach (FluidTransport fluidTransport in project.ManualFluidTransportRepository.FluidTransports)
                    {
                        // The factory creates the element type matching each transport. Transports
                        // are written in repository order, and that order is what the manual list
                        // restores on load.
                        FluidTransportElement fluidTransportElement = FluidTransportElementFactory.GetFluidTransportElement(fluidTransport, xmlDocument);
                        manualFluidTransportListNode.AppendChild(fluidTransportElement);

                    }
                    projectNode.AppendChild(manualFluidTransportListNode);
                }
            }

            // apply project transformations
            XMLProjectTransformationContext contextTransform = new XMLProjectTransformationContext();
            // With FromVersion and ToVersion both set to CurrentXMLVersion, the transformation
            // service is asked to process a document that is already at the current version.
            contextTransform.ToVersion = CurrentXMLVersion;
            contextTransform.FromVersion = CurrentXMLVersion;
            contextTransform.XMLDocument = xmlDocument;
            _xmlProjectTransformationService.Transform(contextTransform);

            // The document is read back from the context, so whatever document the context holds
            // after Transform is what gets signed and saved.
            XmlDocument finalDocument = contextTransform.XMLDocument;

            //sign xml document
            if (project.ProjectLocation.ToLower().EndsWith(Branding.XmlFileType))
            {
                // Signing comes after every change to the document; any edit made after Sign would
                // no longer match the signature. Files with the open XML extension get the open
                // signing type and all other locations get the dedicated type. LoadProject checks
                // the dedicated type unless told the file is in the open format.
                _xmlSigningService.Sign(finalDocument, XmlSigningType.OpenProjectFormat);
            }
            else
            {
                _xmlSigningService.Sign(finalDocument, XmlSigningType.DedicatedProjectFormat);
            }

            finalDocument.Save(outputStream);
            outputStream.Flush();
            // Rewinding lets the caller read or copy the saved bytes straight from the start of
            // the stream.
            outputStream.Position = 0;
            // The project is only marked as being at the current version once the document has
            // been written without an exception.
            project.CurrentVersion = CurrentXMLVersion;
        }

        /// <summary>
        /// Reads only the root's version attribute and returns it as an integer. Any failure,
        /// including a missing attribute or a non-numeric value, is rethrown as
        /// InvalidProjectFileFormatException. The stream is always left at position 0, which
        /// LoadProject depends on when it calls this after loading its own copy.
        /// </summary>
        public int GetXMLVersionFromStream(MemoryStream memoryStream)
        {
            try
            {
                memoryStream.Position = 0;
                var currentDocument = new XmlDocument();
                // With no resolver, external resources referenced from the document are not
                // fetched while loading.
                currentDocument.XmlResolver = null;
                currentDocument.Load(memoryStream);
                // The root element must be the document's first child. If a declaration or comment
                // comes first, that node has no attributes and the lookup below throws, which ends
                // in the wrapped format exception.
                var projectNode = currentDocument.FirstChild;

                // The special value "0.2.10" is treated as version 1. Every other value must be a
                // plain integer such as "4", or int.Parse throws.
                var version = projectNode.Attributes["version"].Value;

                //encoding error prior to v.2
                if (version.Equals("0.2.10"))
                    return 1;
                else
                    return int.Parse(version);
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception so the parse or load
                // failure stays visible.
                throw new InvalidProjectFileFormatException(ex.Message, ex);
            }
            finally
            {
                // This runs on success and failure alike, so the caller always gets the stream
                // back at the start.
                memoryStream.Position = 0;
            }
        }

        /// <summary>
        /// Validates the stream against project.xsd in the shared application-data repository
        /// folder. Problems are reported to the user through error dialogs rather than thrown.
        /// Schema errors are collected into _validateError and shown together in one dialog. Load
        /// failures, such as a missing schema file or malformed XML, are shown from the catch
        /// block.
        /// </summary>
        public void ValidateXMLAgainstXsd(MemoryStream memoryStream)
        {
            try
            {
                // The error text is reset before each run because the handler appends to it.
                // Messages from an earlier validation would otherwise be shown again.
                _validateError = "";
                // The schema path is built as CommonApplicationData, then the branding repository
                // folder, then project.xsd.
                var activePlatesFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                activePlatesFolder = System.IO.Path.Combine( activePlatesFolder, Branding.RepositoryDir);
                activePlatesFolder = System.IO.Path.Combine(activePlatesFolder, "project.xsd");

                XmlSchemaSet schemas = new XmlSchemaSet();
                // A null target namespace lets the schema's own targetNamespace be used.
                schemas.Add(null, activePlatesFolder);
                memoryStream.Position = 0;
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(memoryStream);
                doc.Schemas = schemas;
                ValidationEventHandler eventHandler = new ValidationEventHandler(XmlValidationEventHandler);
                // Validate calls XmlValidationEventHandler once per problem found instead of
                // throwing on the first one.
                doc.Validate(eventHandler);
                // Only errors add to _validateError, so a document with nothing but warnings shows
                // no dialog.
                if (_validateError != "")
                {
                    _applicationController.ShowErrorMessageDialog(_validateError, null);
                }
            }
            catch(Exception e)
            {
                // Exceptions are reported instead of rethrown, so the caller continues as if
                // validation had finished.
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
            finally
            {
                // The stream is rewound in every case so it can be loaded again afterwards.
                memoryStream.Position = 0;
            }
        }

        /// <summary>
        /// Appends one line per schema error to _validateError and ignores warnings. When the
        /// offending object is an attribute, the line names the owning element, producing "-
        /// Element 'Boundary': " followed by the validator's message. Otherwise only the message
        /// follows the dash.
        /// </summary>
        private void XmlValidationEventHandler(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Error)
            {
                // Error events raised by XmlDocument.Validate are expected to carry an
                // XmlSchemaValidationException; its SourceObject is the node that failed.
                var obj = (args.Exception as XmlSchemaValidationException).SourceObject;

                // The exact type is compared, so only a plain XmlAttribute gets the element-name
                // prefix.
                if (obj.GetType() == typeof(XmlAttribute))
                {
                    _validateError += "- Element '" + ((XmlAttribute)obj).OwnerElement.Name + "': " + args.Message + "\n";
                    return;
                }
                _validateError += "- " + args.Message + "\n";
            }
        }

        /// <summary>
        /// Loads a project from memoryStream, reading from its current position, so callers should
        /// pass a rewound stream. Root attributes are read first, then plates, then the functional
        /// areas in a fixed order, then execution events and the manual transport list.
        /// CryptographicException and PlateNotFoundException pass through unchanged. Every other
        /// failure, including InvalidProjectFileFormatException from the version read, is wrapped
        /// in an ApplicationException.
        /// </summary>
        public Project LoadProject(MemoryStream memoryStream, string projectFilename, bool isOpenProjectFileFormat = false)
        {
            // Created before the try block so the finally block can always clear it.
            _guidToModelBaseObjectMapping = new Dictionary<Guid, ModelBase>();
            PCRSetup project = null;
            var applicationContext = ApplicationContext.Context();

            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                // After this load, GetXMLVersionFromStream loads the stream a second time from
                // position 0 and rewinds it again.
                document.Load(memoryStream);

                //Check signature
                if (!isOpenProjectFileFormat && GetXMLVersionFromStream(memoryStream) > 1  && !_xmlSigningService.IsSignatureValid(document, XmlSigningType.DedicatedProjectFormat))
                {
                   // The signature is checked only for dedicated-format files whose version is
                   // above 1, and the version test runs first. A version-1 file is therefore never
                   // checked, and in ItestMode a bad signature is not thrown.
                   if (!applicationContext.ItestMode)
                        throw new CryptographicException("InvalidProjectSignature");
                }

                // As in GetXMLVersionFromStream, the root element must be the first node of the
                // document.
                var projectNode = document.FirstChild;
                // Both branches create a PCRSetup, so the type value does not change the result.
                // The attribute must still exist, because reading its Value throws otherwise.
                if (projectNode.Attributes["type"].Value.ToString().Equals("Draviza.Piro.Domain.PCRSetup"))
                {
                    project = new PCRSetup();
                }
                else
                {
                    project = new PCRSetup();
                }

                if (projectNode.Attributes["version"] != null)
                {
                    int version = 0;
                    // TryParse leaves 0 for non-numeric text, and values of 0 or below become 1. A
                    // root version of "0.2.10" therefore loads as version 1, the same result
                    // GetXMLVersionFromStream gives.
                    int.TryParse(projectNode.Attributes["version"].Value, out version);
                    if (version <= 0) version = 1;
                    project.CurrentVersion = version;
                }

                if (projectNode.Attributes["useLevelsensing"] != null)
                {
                    project.ShouldUseLevelsensingForDefinedWells = bool.Parse(projectNode.Attributes["useLevelsensing"].Value);
                }

                if (projectNode.Attributes["usePathfindingAlgorithm"] != null)
                {
                    project.ShouldUsePathfinderAlgorithm = bool.Parse(projectNode.Attributes["usePathfindingAlgorithm"].Value);
                }
                // This assignment runs whether or not the attribute was present, so a loaded
                // project always ends up with the pathfinder flag off.
                project.ShouldUsePathfinderAlgorithm = false;

                if (projectNode.Attributes["useMultidispensing"] != null)
                {
                    project.IsMultidispensing = bool.Parse(projectNode.Attributes["useMultidispensing"].Value);
                }

                if (projectNode.Attributes["forceTipChange"] != null)
                {
                    project.ShouldForceTipChange = bool.Parse(projectNode.Attributes["forceTipChange"].Value);
                }

                if (projectNode.Attributes["isExecutedWithRobot"] != null)
                {
                    project.ProjectExecutionInfo.IsExecuted = bool.Parse(projectNode.Attributes["isExecutedWithRobot"].Value);
                }

                //Sjekk om dette projektfilen inneholder dette attributtet. LevelSensingNTimes settes til 1 som default. fom 2.5.0.18
                if (projectNode.Attributes["levelsensingNTime"] != null)
                {
                    project.LevelSensingNTimes = int.Parse(projectNode.Attributes["levelsensingNTime"].Value);
                }
                else
                {
                    // Files without the attribute sense once per well.
                    project.LevelSensingNTimes = 1;
                }

                if (projectNode.Attributes["executedSoftwareVersion"] != null)
                {
                    project.ProjectExecutionInfo.SoftwareVersion = projectNode.Attributes["executedSoftwareVersion"].Value;
                }

                // Absent flags default to false for the manual transport list and the HEPA filter.
                // They default to true for skipping missing samples.
                if (projectNode.Attributes["isTransportListManuallySorted"] != null)
                {
                    project.IsTransportListManuallySorted = bool.Parse(projectNode.Attributes["isTransportListManuallySorted"].Value);
                }
                else
                    project.IsTransportListManuallySorted = false;

                if (projectNode.Attributes["isHepaActivated"] != null)
                {
                    project.IsHepaFilterActivated = bool.Parse(projectNode.Attributes["isHepaActivated"].Value);
                }
                else
                    project.IsHepaFilterActivated = false;

                if (projectNode.Attributes["shouldSkipMissingSamples"] != null)
                {
                    project.ShouldSkipMissingSamples = bool.Parse(projectNode.Attributes["shouldSkipMissingSamples"].Value);
                }
                else
                    project.ShouldSkipMissingSamples = true;

                if (projectNode.Attributes["executedWithFirmwareVersion"] != null)
                {
                    project.ProjectExecutionInfo.RobotFirmwareVersion = projectNode.Attributes["executedWithFirmwareVersion"].Value;
                }

                if (projectNode.Attributes["isPumpMaxUsagePeriodExpired"] != null)
                {
                    project.ProjectExecutionInfo.IsPumpMaximumUsagePeriodExpired = bool.Parse(projectNode.Attributes["isPumpMaxUsagePeriodExpired"].Value);
                }

                if (projectNode.Attributes["isPumpServiceCyclePeriodExpired"] != null)
                {
                    project.ProjectExecutionInfo.IsPumpServiceCyclePeriodExpired = bool.Parse(projectNode.Attributes["isPumpServiceCyclePeriodExpired"].Value);
                }

                if (projectNode.Attributes["executedWithPumpSerialNumber"] != null)
                {
                    project.ProjectExecutionInfo.PumpSerialNumber = projectNode.Attributes["executedWithPumpSerialNumber"].Value;
                }

                if (projectNode.Attributes["executedWithRobotSerialNumber"] != null)
                {
                    project.ProjectExecutionInfo.RobotSerialNumber = projectNode.Attributes["executedWithRobotSerialNumber"].Value;
                }

                if (projectNode.Attributes["executedFilename"] != null)
                {
                    project.ProjectExecutionInfo.ProjectFileName = projectNode.Attributes["executedFilename"].Value;
                }
                else
                {
                    // Files without a recorded execution name use the name they are being loaded
                    // from.
                    project.ProjectExecutionInfo.ProjectFileName = projectFilename;
                }

                if (projectNode.Attributes["executedMultidispensingEnabled"] != null)
                {
                    project.ProjectExecutionInfo.IsMultidispensingEnabled = Convert.ToBoolean(projectNode.Attributes["executedMultidispensingEnabled"].Value);
                }
                else
                {
                    // Each executed-setting fallback copies the matching project setting read
                    // above. These blocks must stay after those reads, or the fallbacks would pick
                    // up unset values.
                    project.ProjectExecutionInfo.IsMultidispensingEnabled = project.IsMultidispensing; 
                }

                if (projectNode.Attributes["executedLevelSensingEnabled"] != null)
                {
                    project.ProjectExecutionInfo.IsLevelSensingEnabled = Convert.ToBoolean(projectNode.Attributes["executedLevelSensingEnabled"].Value);
                }
                else
                {
                    project.ProjectExecutionInfo.IsLevelSensingEnabled = project.ShouldUseLevelsensingForDefinedWells;
                }

                if (projectNode.Attributes["executedLevelSensingEachTimesCount"] != null)
                {
                    project.ProjectExecutionInfo.LevelSensingEachTimesCount = Convert.ToInt32(projectNode.Attributes["executedLevelSensingEachTimesCount"].Value);
                }
                else
                {
                    // The count falls back to LevelSensingNTimes, which is already 1 when the file
                    // has no levelsensingNTime attribute.
                    project.ProjectExecutionInfo.LevelSensingEachTimesCount = project.LevelSensingNTimes;

                }

                if (projectNode.Attributes["executedSkipMissingSamplesEnabled"] != null)
                {
                    project.ProjectExecutionInfo.IsSkipMissingSamplesEnabled = Convert.ToBoolean(projectNode.Attributes["executedSkipMissingSamplesEnabled"].Value);
                }
                else
                {
                    project.ProjectExecutionInfo.IsSkipMissingSamplesEnabled = project.ShouldSkipMissingSamples;
                }

                if (projectNode.Attributes["executedForceTipChangeEnabled"] != null)
                {
                    project.ProjectExecutionInfo.IsForceTipChangeEnabled = Convert.ToBoolean(projectNode.Attributes["executedForceTipChangeEnabled"].Value);
                }
                else
                {
                    project.ProjectExecutionInfo.IsForceTipChangeEnabled = project.ShouldForceTipChange;
                }

                if (projectNode.Attributes["executedHepaEnabled"] != null)
                {
                    project.ProjectExecutionInfo.IsHepaEnabled = Convert.ToBoolean(projectNode.Attributes["executedHepaEnabled"].Value);
                }
                else
                {
                    project.ProjectExecutionInfo.IsHepaEnabled = project.IsHepaFilterActivated;
                }

                if (projectNode.Attributes["executedPlateDatabaseVersion"] != null)
                {
                    project.ProjectExecutionInfo.PlateDatabaseVersion = projectNode.Attributes["executedPlateDatabaseVersion"].Value;
                }
                else
                {
                    // The database version is cleared explicitly when absent rather than left as
                    // whatever the new project started with.
                    project.ProjectExecutionInfo.PlateDatabaseVersion = null;
                }

                // Mirrors SaveProject: the password is kept only when loading from a template file
                // name and is otherwise blanked. projectFilename is only lowered when the
                // attribute exists, which is always the case for files written by SaveProject.
                if (projectNode.Attributes != null && projectNode.Attributes["templatePassword"] != null
                    && projectFilename.ToLower().EndsWith(Branding.TemplateFileType))
                {
                    project.TemplatePassword = projectNode.Attributes["templatePassword"].Value;
                }
                else
                    project.TemplatePassword = string.Empty;

                if (projectNode.Attributes != null && projectNode.Attributes["baseProjectFilename"] != null)
                {
                    project.ProjectExecutionInfo.BasedOnProjectName = projectNode.Attributes["baseProjectFilename"].Value;
                }

                //User remark
                var remarkNode = projectNode["UserRemark"];
                // The indexer returns the first child element named UserRemark, or null for files
                // that have none, in which case the remark stays at its default.
                if (remarkNode != null)
                {
                    // HtmlDecode reverses the HtmlEncode done in SaveProject after XML unescaping,
                    // as in the "a<b" example there.
                    project.ProjectExecutionInfo.UserRemark = HttpUtility.HtmlDecode(remarkNode.InnerText);
                    if (remarkNode.Attributes["shouldShowUserRemarkInReports"] != null)
                    {
                        project.ProjectExecutionInfo.ShouldShowUserRemarkInReports = Convert.ToBoolean(remarkNode.Attributes["shouldShowUserRemarkInReports"].Value);
                    }
                }

                // Plates embedded in the file must be created before the base plate is rebuilt and
                // positioned below, so those steps can find them.
                if (_savePlateInformations)
                {
                    CreatePlatesFromProjectXml(projectNode);
                }

                BasePlate basePlate = GetBasePlateFromProjectXml(projectNode, project);

                // The UV program duration is not read from the file. It is taken from the project
                // currently open in the application, when there is one with a robot.
                if (_applicationController.GetCurrentProject() != null && _applicationController.GetCurrentProject().Robot != null)
                {
                    project.Robot.UVProgramDuration = _applicationController.GetCurrentProject().Robot.UVProgramDuration;
                }

                PositionPlatesFromProjectXml(projectNode, basePlate);
                // The Functions node is selected here for the definition importers in the loop
                // below. The other importers receive the project node.
                XmlNode functionsNode = projectNode.SelectSingleNode("Functions");
                // The order of these imports follows the save layout. Reactions and storage
                // definitions are imported only after the normalization and dilution loop.
                ImportSamplesFromXml(projectNode, project);
                ImportReagentsFromXml(projectNode, project);
                ImportDiluentsFromXml(projectNode, project);
                ImportDilutionsFromXml(projectNode, project);
                ImportReservedFromXml(projectNode, project);
                ImportNormalizationAreaFromXml(projectNode, project);
                ImportStandardsFromXml(projectNode, project);
                ImportMixesFromXml(projectNode, project);
                ImportSampleGroupsFromXml(projectNode, project);

                // Normalization and dilution definitions are imported in repeated passes. Each
                // pass starts with shouldRun false, and either importer can set it to true through
                // the ref argument to request another pass. The loop ends after the first pass
                // that leaves it false.
                bool shouldRun = true;
                int count = 0;

                while (shouldRun)
                {
                    count++;
                    shouldRun = false;
                    ImportNormalizationDefinitionsFromXml(functionsNode, project, ref shouldRun); 
                    ImportDilutionDefinitionsFromXml(functionsNode, project, ref shouldRun);

                    // count is increased before this test, so if the importers keep requesting
                    // passes, the exception is thrown during pass 1001. The outer catch then wraps
                    // it in "Error when loading project".
                    if (count > 1000)
                    {
                        throw new ApplicationException("Unable to import normalizations and dilutions...");
                    }
                }

                ImportReactionsFromXml(projectNode, project);
                ImportStorageDefinitionsFromXml(projectNode, project);

                //recalculate concentrations
                var standardArea = project.FindFunctionalArea<StandardArea>();
                // Standard contents are recalculated only after all areas are imported, when every
                // definition they may depend on is present.
                if (standardArea != null)
                {
                    foreach (StandardDefinition standardDefinition in standardArea.PositionGroups)
                    {
                        standardDefinition.ReacalculateContent();
                    }
                }

                // Older files may lack this node. In that case the new project's execution events
                // and user are left untouched.
                XmlNode postRunReportNode = projectNode.SelectSingleNode("PostRunReportEvents");
                if (postRunReportNode != null)
                {
                    if (postRunReportNode.Attributes["executedUsername"] != null)
                    {
                        project.ProjectExecutionInfo.User = postRunReportNode.Attributes["executedUsername"].Value;
                    }
                }

                PostRunReportEventsElement postRunReportEventsElement = null;

                //synchronize the commands from the document with the list of commands in the Project DomainCommands
                // try to load PostRunReportEvents 
                // test for node because old files does not have this node for now
                if (postRunReportNode != null)
                {
                    // Existing events are cleared only when the file has a report node, and the
                    // loaded events then replace them. The Guid mapping lets the reader resolve
                    // referenced objects.
                    project.ClearExecutionEvents();
                    postRunReportEventsElement = new PostRunReportEventsElement(postRunReportNode as XmlElement, _guidToModelBaseObjectMapping);
                    if (postRunReportEventsElement != null)
                    {
                        foreach (RobotExecutionBase executionEvent in postRunReportEventsElement.RobotExecutionEvents)
                        {
                            // PostRunReportLoaded is set inside the loop, so it stays unset when
                            // the report node holds no events.
                            project.PostRunReportLoaded = true;
                            project.RegisterExecutionEvent(executionEvent);
                        }
                    }
                }

                // When the manual flag is set, the ManualFluidTransportList node must exist. A
                // missing node makes ChildNodes throw, and the load fails with the wrapped
                // exception.
                if (project.IsTransportListManuallySorted)
                {
                    XmlNode manualListNode = projectNode.SelectSingleNode("ManualFluidTransportList");
                    // Entries are added to the manual repository in file order, which keeps the
                    // sorted order saved by SaveProject.
                    foreach (XmlNode nNode in manualListNode.ChildNodes)
                    {
                        FluidTransportElement fluidTransportElement = FluidTransportElementFactory.GetFluidTransportElement(nNode, _guidToModelBaseObjectMapping);
                        FluidTransport fluidTransport = fluidTransportElement.FluidTransport;
                        // A transport already in the project with the same Source and Target,
                        // compared with ==, is reused instead of the one built from XML. When
                        // several match, the first one wins.
                        FluidTransport transport = project.FluidTransports
                            .Where(t => t.Source == fluidTransport.Source && t.Target == fluidTransport.Target).FirstOrDefault();
                        if (transport == null)
                        {
                            project.ManualFluidTransportRepository.Add(fluidTransportElement.FluidTransport);
                        }
                        else
                        {
                            // Only the confirmation state is copied from the file onto the reused
                            // transport.
                            transport.IsConfirmed = fluidTransportElement.FluidTransport.IsConfirmed;
                            project.ManualFluidTransportRepository.Add(transport);
                        }
                    }
                }
          
                
            }
            catch (CryptographicException)
            {
                // Signature failures are rethrown unchanged so callers can tell them apart from
                // other load errors.
                throw;
            }
            catch (PlateNotFoundException)
            {
                // Missing plates are rethrown unchanged as well.
                throw;
            }
            catch (Exception e)
            {
                // Everything else, including parse errors, a missing version attribute and the
                // import-loop limit, is wrapped with the original as the inner exception.
                throw new ApplicationException("Error when loading project", e);
            }
            finally
            {
                // Runs on success and on failure, so no resolved objects remain in the mapping
                // after the load.
                _guidToModelBaseObjectMapping.Clear();
            }
            // Reached only when no exception escaped the try block.
            return project;
        }

        /// <summary>
        /// Creates an empty, saveable PCRSetup with a base plate and the current file version. It
        /// copies the UV program duration from the currently open project the same way LoadProject
        /// does.
        /// </summary>
        public virtual Project CreateNewProject()
        {
            PCRSetup project = new PCRSetup();
            // An empty location still lets SaveProject call ToLower; it then neither matches the
            // template extension nor the open XML extension.
            project.ProjectLocation = "";
            project.CanSave = true;

            CreateBasePlate(project);

            if (_applicationController.GetCurrentProject() != null && _applicationController.GetCurrentProject().Robot != null)
            {
                project.Robot.UVProgramDuration = _applicationController.GetCurrentProject().Robot.UVProgramDuration;
            }

            // A new project starts at the version SaveProject writes, so no upgrade is involved.
            project.CurrentVersion = CurrentXMLVersion;
            return project;
        }

        #endregion

        #region Conversion save/load

        /// <summary>
        /// This value is written as the root version attribute. It is also passed as both source
        /// and target version to the transformation service and stored as the project's
        /// CurrentVersion after a save.
        /// </summary>
        public int CurrentXMLVersion
        {
            get { return 4; }
        }

        private XmlDocument GenerateCurrentVersionXMLDocument()
        {
            return null;
        }
        #endregion

        #region Helpermethods

        private XmlNode GetXmlNode(XmlDocument doc, string name)
        {
            return doc.CreateElement(name);
        }

        /// <summary>
        /// Creates an attribute whose text is attValue.ToString(). A null value leaves an attribute
        /// with an empty value rather than omitting it, so every attribute SaveProject writes is
        /// always present in the file.
        /// </summary>
        private XmlAttribute GetXmlAttribute(XmlDocument doc, string attName, object attValue)
        {
            var attribute = doc.CreateAttribute(attName);
            if (attValue != null)
                attribute.InnerText = attValue.ToString();
            return attribute;
        }
        #endregion

        #region Private fields

        private Draviza.Piro.Domain.FluidPlate fluidPlate;

        #endregion
    }

}
