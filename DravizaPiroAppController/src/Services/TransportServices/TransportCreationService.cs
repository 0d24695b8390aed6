/*
 * Regenerates transport commands for the current project on a background thread whenever the
 * application reports a data change. The data-change handler signals a semaphore, and the worker
 * wakes and rebuilds the command list and robot queue through TransportCommandGenerator. The
 * worker then stores the results in fields and posts a TransportCreationFinished notification
 * through the dispatcher captured at construction. The TransportCommands getter waits for a
 * running pass to finish before it copies the list. A shutdown notification signals the semaphore
 * and sets the stop flag so the waiting worker can leave its loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;

namespace Draviza.Piro.AppController.Services.TransportServices
{
    [Export]
    public class TransportCreationService : IPartImportsSatisfiedNotification
    {
        #region private fields
        /// <summary>
        /// Started in OnImportsSatisfied and marked as background, so it does not keep the process
        /// alive.
        /// </summary>
        private Thread _transportCreationWorker;
        private bool _shouldStopCreatingTransports = false;
        /// <summary>
        /// True while the worker is generating; TransportCommands waits for it to turn false.
        /// </summary>
        private bool _isCreatingTransports;

        private ReadOnlyCollection<TransportCommandBase> _transportCommands;
        private TransportCommandQueue _robotTransportCommandQueue;

        private TransportCommandGenerator _transportCommandGenerator;

        private readonly IApplicationController _applicationController;
        private readonly Logger _logger;
        /// <summary>
        /// Starts unsignalled with a maximum count of one, so changes arriving during a pass
        /// collapse into one pending pass. A further Release throws SemaphoreFullException, which
        /// the handlers catch.
        /// </summary>
        private readonly Semaphore _semaphore = new Semaphore(0,1);

        private readonly Dispatcher _staDispatcher;

        #endregion
        [ImportingConstructor]
        public TransportCreationService(IApplicationController applicationController)
        {
            _applicationController = applicationController;
            _applicationController.NotifyDataChangedEvent += ApplicationControllerNotifyDataChangedHandler;
            _applicationController.NotifyStatusEvent += ApplicationControllerNotifyStatusEventHandler;
            _shouldStopCreatingTransports = false;
            _logger = new Logger(this, "TransportCreationService");

            // Captures the dispatcher of the constructing thread, so TransportCreationFinished is
            // raised there and not on the worker thread.
            _staDispatcher = Dispatcher.CurrentDispatcher;
        }

        #region IPartImportsSatisfiedNotification Members

        public void OnImportsSatisfied()
        {
            // Created before the worker starts, so the worker's first pass finds it in place.
            _transportCommandGenerator = new TransportCommandGenerator();
            _transportCreationWorker = new Thread(TransportCreationWorker);
            _transportCreationWorker.IsBackground = true;
            _transportCreationWorker.Start();
        }

        #endregion

        #region Event Handlers

        void ApplicationControllerNotifyDataChangedHandler(object sender, DataChangedEventArgs e)
        {
            switch (e.EventName)
            {
                case DataChangedEvents.DataChanged:
                case DataChangedEvents.LightweightDataChanged:
                case DataChangedEvents.OptionsChanged:
                    try
                    {
                        // Components that listen to the datachanged event
                        // will calculate values again and store them in the GeometryCache.
                        // Tips and application title will not produce extra datachanged
                        // in order to avoid unnessary datachangedevents. Those components
                        // will listen to the individual "TipStateChanged" and 
                        // "ApplicationTitleChanged" notifications instead.
                        DataChangedHint notificationHint = e.Hint;
                        // Any other hint triggers one regeneration pass.
                        if (notificationHint != DataChangedHint.TipStateChanged &&
                            notificationHint != DataChangedHint.ApplicationTitleChanged)
                        {
                            _semaphore.Release();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Releasing an already signalled semaphore lands here; the pending pass
                        // covers this change as well.
                        _logger.ErrorException(ex.Message, ex);
                    }
                    break;
            }
        }

        void ApplicationControllerNotifyStatusEventHandler(object sender, NotifyStatusEventArgs e) 
        {
            StatusNotification statusNotification = e.StatusNotification;
            switch (statusNotification)
            {
                case StatusNotification.ShuttingDown:
                    try
                    {
                        // Wakes the worker if it is waiting. An exception here means a signal was
                        // already pending, so it is ignored.
                        if(_semaphore != null)
                        {
                            _semaphore.Release();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    _shouldStopCreatingTransports = true;
                    break;
            }
        }
        #endregion

        private void TransportCreationWorker()
        {
            // The first pass runs at start without waiting for a signal. After that, each pass
            // follows one semaphore signal.
            _shouldStopCreatingTransports = false;
            while (!_applicationController.IsShuttingDown && !_shouldStopCreatingTransports)
            {
                _isCreatingTransports = true;
                try
                {
                    // With no project loaded nothing is generated, but the worker still goes on to
                    // wait for the next signal.
                    if(_applicationController.GetCurrentProject() != null)
                    {
                        ManualTransportCommandRepository manualTransportCommandRepository;
                        manualTransportCommandRepository = _applicationController.GetCurrentProject().ManualFluidTransportRepository;
                        var isTransportListManuallySorted = _applicationController.GetCurrentProject().IsTransportListManuallySorted;

                        _logger.Debug("Fetching sorted fluid transports...");
                        var transports = _applicationController.GetCurrentProject().SortedFluidTransports;
                        _logger.Debug("Number of sorted fluid transports: " + transports.Count);

                        if (isTransportListManuallySorted)
                        {
                            // Create transportcommands for only the transports that are in the repository
                            _transportCommandGenerator.Init(_applicationController.GetCurrentProject(),
                                                            _applicationController.RobotParam,
                                                            manualTransportCommandRepository.OnlyValidFluidTransports);
                        }
                        else
                        {
                            // Create transport commands for sorted transports (which includes the cyclic transports)
                            _transportCommandGenerator.Init(_applicationController.GetCurrentProject(),
                                                             _applicationController.RobotParam, 
                                                             transports);
                        }
                        // The fields keep the previous pass's results until these assignments.
                        _transportCommands = _transportCommandGenerator.TransportList;
                        _logger.Debug("Number of created transport commands: " + _transportCommands.Count);
                        _robotTransportCommandQueue = _transportCommandGenerator.RobotTransportQueue;

                        // Posted at Background priority, so the notification is raised after
                        // pending higher-priority work on that dispatcher. The one-element array
                        // is passed as the callback's param, which the callback ignores.
                        _staDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(param =>
                                                                                   {
                                                                                       _applicationController
                                                                                           .NotifyStatus(
                                                                                            StatusNotification.
                                                                                                TransportCreationFinished);
                                                                                       return true;
                                                                                   }), 
                                                                                   new object[1]);
                    }
                    // Cleared before waiting so TransportCommands can return while the worker is
                    // idle.
                    _isCreatingTransports = false;
                    _semaphore.WaitOne();
                    _logger.Debug("After _semaphore.WaitOne()...");
                }
                catch (ThreadAbortException ex)
                {
                    // The runtime rethrows ThreadAbortException when this catch block ends, so the
                    // loop stops after logging. In test mode the log entry is skipped.
                    ApplicationContext context = ApplicationContext.Context();
                    bool testMode = context.ItestMode;
                    if (!testMode)
                    {
                        _logger.ErrorException(ex.Message, ex);
                    }

                }
                catch (Exception ex)
                {
                    _logger.ErrorException(ex.Message, ex);
                    // Waits for the next signal instead of retrying at once, so a failing
                    // generation runs once per change.
                    _isCreatingTransports = false;
                    _semaphore.WaitOne();
                }
            }
            _isCreatingTransports = false;
        }


        public ReadOnlyCollection<TransportCommandBase> TransportCommands
        {
            get
            {
                // Loops until the worker is not generating, then returns a copy so callers never
                // share the worker's list. The copy is empty when no pass has produced commands
                // yet.
                while (_isCreatingTransports)
                {
                }
                return new List<TransportCommandBase>(_transportCommands ?? Enumerable.Empty<TransportCommandBase>()).AsReadOnly();

            }
        }

        public TransportCommandQueue RobotTransportCommandQueue
        {
            get
            {
                // Returned without waiting; holds the queue from the latest finished pass.
                return _robotTransportCommandQueue;
            }
        }

        public TransportCommandGenerator TransportCommandGenerator
        {
            get
            {
                // Null until OnImportsSatisfied has run.
                return _transportCommandGenerator;
            }
        }
    }
}
