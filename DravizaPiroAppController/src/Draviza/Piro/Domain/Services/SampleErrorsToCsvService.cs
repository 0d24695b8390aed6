/*
 * Collects transport commands that failed during a run and, when asked, writes them to a
 * semicolon-separated CSV report. Callers add entries with Log, produce the file with Write and
 * empty the list with Clear. Write does not clear the list, so entries stay until Clear is called.
 * A file is written only when the LogSampleErrorsToCsv app setting is "true" in any letter case
 * and SampleErrorsCsvPath is set. The file name comes from the current project's file name. Each
 * logged command gives one row of five quoted fields, taken from the dispense command that follows
 * it, if there is one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.Domain.Services
{
    /// <summary>
    /// MEF registers this class as the export for ISampleErrorsToCsvService, so it is created
    /// through the composition container.
    /// </summary>
    [Export(typeof (ISampleErrorsToCsvService))]
    public class SampleErrorsToCsvService : ISampleErrorsToCsvService
    {
        private IApplicationController _applicationController;

        /// <summary>
        /// Filled by Log in call order; Write emits one row per entry in that same order.
        /// </summary>
        private readonly List<TransportCommandBase> _transportCommandInErrorList = new List<TransportCommandBase>();
        /// <summary>
        /// Matches an underscore followed by a stamp of the form dddd-dd-dd_dd-dd-dd, so a project
        /// name that already carries such a stamp loses it before the new one is appended.
        /// </summary>
        private readonly Regex _removeDateFromFilenameRegex = new Regex(@"_\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}");

        /// <summary>
        /// Separator placed between fields and quote character wrapped around every field value.
        /// </summary>
        private char _delimiter = ';';
        private char _quote = '"';
        private char _escape = '\\';
        /// <summary>
        /// The .NET ASCII encoder writes characters outside the ASCII range as '?', so such
        /// characters in names are not kept in the report.
        /// </summary>
        private Encoding _encoding = Encoding.ASCII;
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "Report");


        /// <summary>
        /// The application controller is resolved from the shared composition container at
        /// construction, so that container must be ready before this service is created.
        /// </summary>
        public SampleErrorsToCsvService()
        {
            var ctx = ApplicationContext.Context();
            _applicationController = ctx.CompositionContainer.GetExportedValue<IApplicationController>();
        }

        public void Clear()
        {
            _transportCommandInErrorList.Clear();
        }

        public void Log(TransportCommandBase transportCommand)
        {
            _transportCommandInErrorList.Add(transportCommand);
        }

        public void Write()
        {
            //little helper output to debug robot errors
            if (ConfigurationManager.AppSettings.AllKeys.Contains("LogSampleErrorsToCsv") && ConfigurationManager.AppSettings["LogSampleErrorsToCsv"].ToLower().Equals("true"))
            {
                string reportPath = @"C:\";
                // Even with logging switched on, the method returns without writing anything when
                // no report folder is configured.
                if (ConfigurationManager.AppSettings.AllKeys.Contains("SampleErrorsCsvPath"))
                {
                    reportPath = ConfigurationManager.AppSettings["SampleErrorsCsvPath"];
                }
                else
                {
                    return;
                }

                //use same file name than project

                var project = _applicationController.GetCurrentProject();
                // Without a project location there is no name to base the report file on, so
                // nothing is written.
                if (string.IsNullOrEmpty(_applicationController.GetCurrentProject().ProjectLocation))
                {
                    return;
                }

                string fileName = Path.GetFileNameWithoutExtension(project.ProjectLocation);
                fileName = _removeDateFromFilenameRegex.Replace(fileName, "");
                
                string filePrefix = "Errors_";
                string date = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                // The result has the form Errors_<project>_yyyyMMdd_HHmmss.CSV. Two calls within
                // the same second produce the same name, and the second call overwrites the first
                // file because append is false.
                fileName = filePrefix + fileName + "_" + date + ".CSV";
                // The folder and file name are joined with a backslash, so a configured path that
                // already ends in one yields a doubled separator.
                reportPath = reportPath + "\\" + fileName;

                // The writer is created outside the try block, so a missing folder or an invalid
                // path throws to the caller without the error dialog being shown.
                TextWriter textWriter = new StreamWriter(reportPath, false, _encoding);

                try
                {
                    // create the csv file ----------------------------------

                    foreach (var transportCommand in _transportCommandInErrorList)
                    {
                        string sampleTrayCoordinate = String.Empty;
                        string sampleWeOnSampleTray = String.Empty;
                        string liquidName = String.Empty;
                        string targetName = String.Empty;
                        // The count column is always "1".
                        string count = "1"; // only in case of error at one position, otherwise count would change

                        // Row data is read from the command after the logged one. When that
                        // command is not a DispenseFluidTCmd, the first four fields stay empty and
                        // the row reads "";"";"";"";"1".
                        var cmdDispense = transportCommand.NextTransportCommand as DispenseFluidTCmd;
                        if (cmdDispense != null)
                        {
                            sampleTrayCoordinate = cmdDispense.TargetWell.Position.Plate.DisplayCoordinate;
                            sampleWeOnSampleTray = cmdDispense.TargetWell.Position.DisplayCoordinate;
                            liquidName = cmdDispense.SourceContent.DisplayName;
                            targetName = transportCommand.FluidTransport.Target.TargetName;
                        }

                        // Builds the quoted, separated row, for example "A";"B3";"Water";"T1";"1".
                        // Quote characters inside values are written as they are.
                        string csvLine = _quote + sampleTrayCoordinate + _quote;
                        csvLine = csvLine + _delimiter;
                        csvLine = csvLine + _quote + sampleWeOnSampleTray + _quote;
                        csvLine = csvLine + _delimiter;
                        csvLine = csvLine + _quote + liquidName + _quote;
                        csvLine = csvLine + _delimiter;
                        csvLine = csvLine + _quote + targetName + _quote;
                        csvLine = csvLine + _delimiter;
                        csvLine = csvLine + _quote + count + _quote;

                        textWriter.WriteLine(csvLine);
                    }
                }
                catch (Exception ex)
                {
                    // Errors raised while writing rows are shown to the user instead of being
                    // rethrown, and whatever was already written stays in the file.
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
                finally
                {
                    try
                    {
                        // Close flushes any buffered rows. If the flush fails with an IOException,
                        // the incomplete file is deleted and the exception is passed on.
                        textWriter.Close();
                    }
                    catch (IOException)
                    {
                        // only delete if something went wrong
                        try
                        {
                            if (File.Exists(reportPath))
                            {
                                File.Delete(reportPath);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // Rethrows the original IOException with its stack trace intact, after the
                        // cleanup above.
                        throw;
                    }
                }
            }
        }
    }
}
