/*
 * Contract for pre-run reports: exposes a C1Report, its printable document, and a parameterless
 * CreateReport method.
 */
using C1.Win.C1Report;
using System.Drawing.Printing;

namespace Draviza.Piro.Reports.Interfaces{
    public interface IPreRunReport{
        PrintDocument PreRunReportDocument { get; }
        C1Report Report { get; }
        void CreateReport();
    }
}
