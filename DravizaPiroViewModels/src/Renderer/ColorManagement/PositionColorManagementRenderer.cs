/*
 * Supplies the fills for each position state and the outline pens for normal and selected
 * positions.
 */
using System.Windows.Media;

namespace Draviza.Piro.ViewModels.Renderer.ColorManagement
{
    /// <summary>
    /// The colours of the positions by their state.
    /// </summary>
    public static class PositionColorManagementRenderer
    {
        /// <summary>
        /// The brushes come from the shared, already frozen WPF Brushes instances.
        /// </summary>
        public static Brush GetBrushForEmptyPosition()
        {
            return Brushes.White;
        }

        public static Brush GetBrushForSkippedPosition()
        {
            return Brushes.Red;
        }

        public static Brush GetBrushForIncomingTransport()
        {
            return Brushes.LimeGreen;
        }

        public static Brush GetBrushForUsedInTransport()
        {
            return Brushes.SteelBlue;
        }

        public static Brush GetBrushForAvailableTipPosition()
        {
            return Brushes.Khaki;
        }

        /// <summary>
        /// A new pen is built for each call and frozen before it is returned.
        /// </summary>
        public static Pen GetPenForPosition(double width)
        {
            return FunctionalAreaColorManagementRenderer.Frozen(new Pen(Brushes.DimGray, width));
        }

        /// <summary>
        /// The selected outline differs only in colour, orange-red instead of dim grey.
        /// </summary>
        public static Pen GetPenForSelectedPosition(double width)
        {
            return FunctionalAreaColorManagementRenderer.Frozen(new Pen(Brushes.OrangeRed, width));
        }
    }
}
