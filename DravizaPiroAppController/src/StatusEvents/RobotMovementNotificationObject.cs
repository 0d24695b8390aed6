/*
 * Status notification for a robot movement, carrying a reason code and the coordinates the robot
 * is to pass, stored as a list owned by the object.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.StatusEvents
{
    public class RobotMovementNotificationObject : StatusNotificationObjectBase
    {

        public enum Reason
        {
            Undefined
        };

        private Reason _reason;
        private List<Coordinates> _nodesToPass;

        public RobotMovementNotificationObject.Reason ReasonAbbr
        {
            get { return _reason; }
            set { _reason = value; }
        }

        public IEnumerable<Coordinates> NodesToPass
        {
            get { return _nodesToPass; }
            // ToList materializes the sequence, so later changes to the caller's sequence are not
            // seen; assigning null throws.
            set { _nodesToPass = value.ToList<Coordinates>(); }
        }

        public RobotMovementNotificationObject()
        {
        }

    }
}
