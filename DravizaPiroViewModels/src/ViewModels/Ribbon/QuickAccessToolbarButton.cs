/*
 * Serializable description of one quick access toolbar button. It holds the images, label, tooltip
 * and key tip, WPF Binding objects for command, parameter, checked and enabled state, items source
 * and data context, and the Type and container Style of the control to create. It is data only; no
 * logic runs here.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Draviza.Piro.ViewModels.ViewModels.Ribbon
{
    [Serializable]
    public class QuickAccessToolbarButton
    {
        public ImageSource LargeImageSource { get; set; }
        public ImageSource SmallImageSource { get; set; }
        public string Label { get; set; }
        public object QuickAccessToolBarId { get; set; }
        public Object ToolTip { get; set; }
        public string ToolTipDescription { get; set; }
        public string KeyTip { get; set; }
        public Binding CommandBinding { get; set; }
        public Binding CommandParameter { get; set; }
        public Binding IsCheckedBinding { get; set; }
        public Binding IsEnabledBinding { get; set; }
        public Type ButtonType { get; set; }
        public Style ItemContainerStyle { get; set; }
        public Binding ItemsSourceBinding { get; set; }
        public Binding DataContext { get; set; }
    }
}
