using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController
{
    /// <summary>
    /// The parameters of the connected robot that the controller keeps for the run: the values
    /// read from the robot and its pump, and the reference position found by the well
    /// characteristic determination.
    /// </summary>
    public class RobotParam
    {
        public string RobotSerialNumber { get; set; }

        public string FirmwareVersion { get; set; }

        public string PumpSerialNumber { get; set; }

        /// <summary>
        /// Maximum volume of the pump; 0 while it is not known.
        /// </summary>
        public int PumpVolume { get; set; }

        /// <summary>
        /// Pump steps, used to turn a dispense volume into the volume the pump really moves.
        /// </summary>
        public int PumpResolution { get; set; }

        public Coordinates3D ReferencePosition { get; set; } = new Coordinates3D();
    }
}
