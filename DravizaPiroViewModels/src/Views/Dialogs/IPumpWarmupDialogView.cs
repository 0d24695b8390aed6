/*
 * WAF view contract for the pump warmup dialog, shown over an owner with a nullable result, and
 * closable.
 */
using System;
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views.Dialogs
{
    public interface IPumpWarmupDialogView : IView
    {
        Boolean? ShowDialog(object owner);
        void Close();
    }
}
