/*
 * Maps each functional area type to a fill colour and to frozen outline pens, darkening the fill
 * of a selected area. Other colour classes reuse Frozen for their pens.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.ViewModels.Renderer.ColorManagement
{
    /// <summary>
    /// The colours of the functional areas: one per area type, a stronger one when the area is
    /// selected.
    /// </summary>
    public static class FunctionalAreaColorManagementRenderer
    {
        /// <summary>
        /// Looked up by exact type, so a type derived from a listed area does not get its base's
        /// colour.
        /// </summary>
        private static readonly Dictionary<Type, Color> _areaColors = new Dictionary<Type, Color>
        {
            { typeof(SampleArea), Color.FromRgb(255, 221, 120) },
            { typeof(ReactionArea), Color.FromRgb(255, 160, 160) },
            { typeof(MixArea), Color.FromRgb(150, 210, 255) },
            { typeof(ReagentsArea), Color.FromRgb(170, 230, 170) },
            { typeof(DiluentArea), Color.FromRgb(190, 240, 240) },
            { typeof(DilutionArea), Color.FromRgb(220, 190, 250) },
            { typeof(NormalizationArea), Color.FromRgb(250, 200, 235) },
            { typeof(StandardArea), Color.FromRgb(255, 200, 150) },
            { typeof(StorageArea), Color.FromRgb(210, 210, 170) },
            { typeof(TipArea), Color.FromRgb(235, 235, 235) },
            { typeof(WasteArea), Color.FromRgb(160, 160, 160) },
            { typeof(ReservedArea), Color.FromRgb(200, 200, 200) }
        };

        /// <summary>
        /// A type without a colour of its own is drawn light grey.
        /// </summary>
        public static Brush GetBrushForType(Type functionalAreaType, bool isSelected)
        {
            Color color;
            if (!_areaColors.TryGetValue(functionalAreaType, out color))
                color = Colors.LightGray;
            if (isSelected)
                color = Color.FromRgb((byte)(color.R * 0.75), (byte)(color.G * 0.75), (byte)(color.B * 0.75));
            SolidColorBrush brush = new SolidColorBrush(color);
            // Every call builds a new brush, and freezing makes it read-only and usable from any
            // thread.
            brush.Freeze();
            return brush;
        }

        public static Pen GetPen(double width)
        {
            return Frozen(new Pen(Brushes.DarkGray, width));
        }

        /// <summary>
        /// The selected pen differs from the normal one only in colour, black instead of dark grey.
        /// </summary>
        public static Pen GetSelectedPen(double width)
        {
            return Frozen(new Pen(Brushes.Black, width));
        }

        /// <summary>
        /// Freezes the given pen and returns the same instance, so callers must not change it
        /// afterwards.
        /// </summary>
        internal static Pen Frozen(Pen pen)
        {
            pen.Freeze();
            return pen;
        }
    }
}
