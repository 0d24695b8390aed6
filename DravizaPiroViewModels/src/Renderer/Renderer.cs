/*
 * Declares the VisualTimerEventHandler delegate and enums naming renderer kinds, the one timer
 * text format HHMMSS, and single versus group fluid transports.
 */
using System;
using System.Waf.Applications;
using System.Windows;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.Renderer
{
    public delegate void VisualTimerEventHandler(Object sender, EventArgs e);

    public enum RendererType
    {
        ModelBase,
        Timer,
        CalibrationUtility
    }


    public enum TimerRendererFormat
    {
        HHMMSS
    }

    public enum FluidTransportType
    {
        SingleTransport,
        GroupTransport
    }
}
