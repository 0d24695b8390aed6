#region

using System;
using System.Collections.Generic;

using WW.Math.Geometry;

#endregion

namespace Draviza.Piro.Domain.Elevation
{
    /// <summary>
    /// An elevated part of a fluid plate that a transport line must not cross.
    /// </summary>
    [Serializable]
    public abstract class PlateElevation
    {
        #region Fields

        private readonly int _absoluteHeight;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PlateElevation class.
        /// </summary>
        /// <param name="height">Height of this elevation in pipetting field.</param>
        protected PlateElevation(int height)
        {
            _absoluteHeight = height;
        }

        #endregion

        /// <summary>
        /// Gets the height of this elevation in the pipetting field.
        /// </summary>
        public int AbsoluteHeight
        {
            get
            {
                return _absoluteHeight;
            }
        }

        /// <summary>
        /// Determines whether transport line segments intersect with the elevation.
        /// </summary>
        /// <param name="transportLineSegments">The transport line segments to be proved.</param>
        /// <param name="fluidPlate">The fluid plate on which the elevation is specified.</param>
        public abstract bool Intersects(List<Segment2D> transportLineSegments, FluidPlate fluidPlate);
    }
}
