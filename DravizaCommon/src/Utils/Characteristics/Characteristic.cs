using System.Collections.Generic;

namespace Draviza.Common.Utils.Characteristics
{
    /// <summary>
    /// The fluid level to volume curve of a well, through its measured points.
    /// </summary>
    [System.Serializable]
    public class Characteristic
    {
        private readonly List<CharacteristicPoint> _characteristicPoints = new List<CharacteristicPoint>();

        public IList<CharacteristicPoint> CharacteristicPoints
        {
            get { return _characteristicPoints.AsReadOnly(); }
        }

        public void AddCharacteristicPoint(CharacteristicPoint point)
        {
            _characteristicPoints.Add(point);
            _characteristicPoints.Sort((a, b) => a.FluidLevel.CompareTo(b.FluidLevel));
        }

        public void CreateCharacteristicPoint(int fluidLevel, int volume)
        {
            AddCharacteristicPoint(new CharacteristicPoint(fluidLevel, volume));
        }

        /// <summary>
        /// The volume at a fluid level, read linearly between the two nearest points; beyond the
        /// first or last point the nearest segment is continued, and the volume is never below 0.
        /// </summary>
        public int GetVolumeForFluidLevel(int fluidLevel)
        {
            if (_characteristicPoints.Count == 0)
            {
                return 0;
            }
            if (_characteristicPoints.Count == 1)
            {
                return _characteristicPoints[0].Volume;
            }
            int upper = 1;
            while (upper < _characteristicPoints.Count - 1 && _characteristicPoints[upper].FluidLevel < fluidLevel)
            {
                upper++;
            }
            CharacteristicPoint low = _characteristicPoints[upper - 1];
            CharacteristicPoint high = _characteristicPoints[upper];
            if (high.FluidLevel == low.FluidLevel)
            {
                return high.Volume;
            }
            double volume = low.Volume + (double)(fluidLevel - low.FluidLevel) * (high.Volume - low.Volume) / (high.FluidLevel - low.FluidLevel);
            return volume < 0 ? 0 : (int)System.Math.Round(volume);
        }
    }
}
