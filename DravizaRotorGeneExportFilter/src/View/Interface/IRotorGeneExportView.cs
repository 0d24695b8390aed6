/*
 * Dialog view contract that the export view model calls to show and close its window.
 */
using System;
using System.Waf.Applications;

namespace Draviza.Piro.StandardExportFilters.RotorGeneExportFilter.View.Interface
{
    public interface IRotorGeneExportView : IView
    {
        Boolean? ShowDialog(object owner);
        void Close();
    }
}
