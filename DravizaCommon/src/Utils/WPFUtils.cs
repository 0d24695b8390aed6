using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Draviza.Common.Utils
{
    /// <summary>
    /// Helpers for WPF code.
    /// </summary>
    public static class WPFUtils
    {
        /// <summary>
        /// True where the code runs in a XAML designer rather than in the program.
        /// </summary>
        public static bool IsInDesignModeStatic
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }

        /// <summary>
        /// Runs the action later on the calling thread's dispatcher, at the given priority.
        /// </summary>
        public static void ExecuteAsync(Action action, DispatcherPriority priority)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(priority, action);
        }
    }
}
