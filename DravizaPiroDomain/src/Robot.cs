using System;
using System.Collections.Generic;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// The pipetting robot of a project: its base plate and the tip rack states stored for it.
    /// </summary>
    [Serializable]
    public class Robot : ModelBase
    {
        private readonly BasePlate _basePlate;
        private Project _project;
        private int _uvProgramDuration;

        /// <summary>
        /// Stored tip rack states, keyed by the display coordinate of the reference point the rack
        /// stood on.
        /// </summary>
        private readonly Dictionary<string, TipRackState> _storedTipRacks = new Dictionary<string, TipRackState>();

        internal Robot(List<Coordinates> boundaries)
        {
            _basePlate = new BasePlate(this, boundaries);
            ObjectId = Guid.NewGuid();
        }

        public BasePlate BasePlate
        {
            get { return _basePlate; }
        }

        /// <summary>
        /// Gets the project the robot belongs to; set by Project.CreateRobot.
        /// </summary>
        public Project Project
        {
            get { return _project; }
            internal set { _project = value; }
        }

        /// <summary>
        /// Gets or sets the duration of the UV program in minutes.
        /// </summary>
        public int UVProgramDuration
        {
            get { return _uvProgramDuration; }
            set { _uvProgramDuration = value; }
        }

        /// <summary>
        /// Returns the tip rack state stored for the given reference point, or null when none is
        /// stored.
        /// </summary>
        public TipRackState GetTipRackOnArrestor(Arrestor arrestor)
        {
            if (arrestor == null || arrestor.DisplayCoordinate == null)
                return null;

            TipRackState tipRack;
            _storedTipRacks.TryGetValue(arrestor.DisplayCoordinate, out tipRack);
            return tipRack;
        }
    }
}
