/*
 * Provides one shared object that UI bindings query to decide whether editing controls are enabled
 * or read-only. It subscribes to the application controller's status events. On idle, disconnect,
 * error or referencing changes it signals that all its properties changed, so bindings re-read
 * IsEnabled and IsReadOnly. Both properties treat a password-protected project as locked and
 * otherwise follow the controller's IsEnabledForCurrentRobotState.
 */
using System.Waf.Foundation;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using StatusEvents = Draviza.Piro.AppController.StatusEvents;


namespace Draviza.Piro.ViewModels.ViewModels
{
    public class RobotStateToUIBehavior : Model
    {
        /// <summary>
        /// Static, so all instances share it; it is set by the constructor that takes a controller.
        /// </summary>
        private static IApplicationController _applicationController;
        private static RobotStateToUIBehavior _instance;

        /// <summary>
        /// Once subscribed, the controller's event holds a reference to this instance for as long
        /// as the handler stays attached.
        /// </summary>
        internal RobotStateToUIBehavior(IApplicationController appCtrl)
        {
            _applicationController = appCtrl;
            _applicationController.NotifyStatusEvent += NotifyStatusEvent;
        }

        internal RobotStateToUIBehavior()
        {
        }

        public static RobotStateToUIBehavior Instance
        {
            get
            {
                // Without a composition container, each call returns a new instance that is
                // neither cached nor subscribed. The singleton is created only once a container
                // exists.
                if (_instance == null)
                {
                    ApplicationContext appCtxt = ApplicationContext.Context();
                    if (appCtxt.CompositionContainer == null)
                    {
                        // parameterless for unit tests
                        return new RobotStateToUIBehavior();
                    }

                    _instance = new RobotStateToUIBehavior(appCtxt.CompositionContainer.GetExportedValue<IApplicationController>());
                }
                return _instance;
            }
        }

        void NotifyStatusEvent(object sender, NotifyStatusEventArgs e)
        {
            // All other status notifications are ignored and cause no refresh.
            if (e.StatusNotification == StatusEvents.StatusNotification.IdleDetected ||
                e.StatusNotification == StatusEvents.StatusNotification.RobotDisconnected ||
                e.StatusNotification == StatusEvents.StatusNotification.RobotInErrorState ||
                e.StatusNotification == StatusEvents.StatusNotification.RobotReferencingCompleted ||
                e.StatusNotification == StatusEvents.StatusNotification.RobotReferencingStarted)
            {
                // Notify binding about change of all properties
                RaisePropertyChanged(null);
            }
        }

        /// <summary>
        /// When a controller is set, this is the opposite of IsEnabled: a protected project or a
        /// disabled robot state both give true.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if ((_applicationController.GetCurrentProject() != null && (_applicationController.GetCurrentProject()).IsPasswordProtected))
                {
                    return true;
                }

                if (_applicationController != null && !_applicationController.IsEnabledForCurrentRobotState)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsEnabled
        {
            get
            {
                if ((_applicationController.GetCurrentProject() != null && (_applicationController.GetCurrentProject()).IsPasswordProtected))
                {
                    return false;
                }

                // A robot state that the controller does not enable gives false here, matching
                // true from IsReadOnly.
                if (_applicationController != null && _applicationController.IsEnabledForCurrentRobotState)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
