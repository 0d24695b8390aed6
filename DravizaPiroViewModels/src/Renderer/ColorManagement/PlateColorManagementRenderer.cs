using System.Windows.Media;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.Renderer.ColorManagement
{
    /// <summary>
    /// The colours of the base plate and the plates; a tip plate is tinted by the volume of its
    /// tips.
    /// </summary>
    public static class PlateColorManagementRenderer
    {
        public static Brush GetPlateBrush(Tip tip = null)
        {
            return tip == null ? Brushes.Gainsboro : new SolidColorBrush(GetTipColor(tip));
        }

        public static Brush GetSelectedPlateBrush(Tip tip = null)
        {
            Color color = tip == null ? Colors.Gainsboro : GetTipColor(tip);
            return new SolidColorBrush(Color.FromRgb((byte)(color.R * 0.8), (byte)(color.G * 0.8), (byte)(color.B * 0.9)));
        }

        public static Pen GetPlatePen(double width)
        {
            return FunctionalAreaColorManagementRenderer.Frozen(new Pen(Brushes.DimGray, width));
        }

        public static Brush GetBasePlateBrush()
        {
            return Brushes.WhiteSmoke;
        }

        public static Brush GetUnusableAreaBrush()
        {
            return Brushes.LightGray;
        }

        public static Pen GetSegmentPen(double width)
        {
            Pen pen = new Pen(Brushes.SlateGray, width) { DashStyle = DashStyles.Dash };
            return FunctionalAreaColorManagementRenderer.Frozen(pen);
        }

        /// <summary>
        /// Small tips are light blue, middle ones yellow, large ones green.
        /// </summary>
        private static Color GetTipColor(Tip tip)
        {
            if (tip.HumanReadableVolume <= 20)
                return Color.FromRgb(200, 225, 255);
            if (tip.HumanReadableVolume <= 300)
                return Color.FromRgb(255, 245, 180);
            return Color.FromRgb(200, 240, 200);
        }
    }
}
