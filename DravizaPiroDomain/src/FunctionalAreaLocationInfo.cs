using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The area drawn for a position's functional area: offset from the position, size and shape.
    /// </summary>
    [Serializable]
    public class FunctionalAreaLocationInfo
    {
        private readonly Coordinates _offset;
        private readonly double _width;
        private readonly double _height;
        private readonly FunctionalAreaShape _areaFunctionalAreaShape;

        public FunctionalAreaLocationInfo(Coordinates offset, double width, double height, FunctionalAreaShape shape)
        {
            _offset = offset;
            _width = width;
            _height = height;
            _areaFunctionalAreaShape = shape;
        }

        /// <summary>
        /// Gets the offset of the area from the position.
        /// </summary>
        public Coordinates Offset
        {
            get { return _offset; }
        }

        /// <summary>
        /// Gets the width of the area.
        /// </summary>
        public double Width
        {
            get { return _width; }
        }

        /// <summary>
        /// Gets the height of the area.
        /// </summary>
        public double Height
        {
            get { return _height; }
        }

        /// <summary>
        /// Gets the shape of the area.
        /// </summary>
        public FunctionalAreaShape AreaFunctionalAreaShape
        {
            get { return _areaFunctionalAreaShape; }
        }
    }
}
