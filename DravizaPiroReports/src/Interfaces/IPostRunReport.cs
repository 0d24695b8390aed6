/*
 * Contract for post-run reports: a printable document, and a C1Report chosen by the ProjectService
 * post-run report type passed in.
 */
using System.Drawing.Printing;
using Draviza.Piro.AppController.Services;
using ProjectService = Draviza.Piro.AppController.Services.ProjectService;
using C1.Win.C1Report;

namespace Draviza.Piro.Reports.Interfaces{
    public interface IPostRunReport{
        PrintDocument PostRunReportDocument { get; }
        C1Report GetReport(ProjectService.PostRunReportType reportType);
    }
}
