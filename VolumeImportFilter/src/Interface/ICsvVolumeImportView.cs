/*
 * Declares a dialog view that callers can show for an owner and close.
 */
using System.Waf.Applications;

namespace VolumeImportFilter.Interface
{
    public interface ICsvVolumeImportView : IView
    {
        bool? ShowDialog(object owner);

        void Close();
    }
}
