/*
 * WAF view contract for entering a calibration service code, shown as a dialog with a nullable
 * result.
 */
using System;
using System.Waf.Applications;
namespace Draviza.Piro.ViewModels.Views.Robot
{
    public interface ICalibrationEnterServiceCodeView : IView
    {
        Boolean? ShowDialog(object owner);
        void Close();
    }
}
