namespace Draviza.Common.Utils.Characteristics
{
    /// <summary>
    /// One measured point of a well: the volume (nl) that fills it to a fluid level (µm).
    /// </summary>
    [System.Serializable]
    public class CharacteristicPoint
    {
        public CharacteristicPoint(int fluidLevel, int volume)
        {
            FluidLevel = fluidLevel;
            Volume = volume;
        }

        public int FluidLevel { get; private set; }

        public int Volume { get; private set; }
    }
}
