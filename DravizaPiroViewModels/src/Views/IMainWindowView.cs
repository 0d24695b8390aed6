/*
 * WAF view contract for the main window, which can be shown, closed and activated and has a
 * settable graphics card acceleration flag.
 */
using System;
using System.Waf.Applications;

namespace Draviza.Piro.ViewModels.Views
{
    public interface IMainWindowView : IView
    {
        void Show();
        void Close();
        void Activate();
        Boolean UseGraphicCardAcceleration
        {
            get;
            set;
        }
    }
}
