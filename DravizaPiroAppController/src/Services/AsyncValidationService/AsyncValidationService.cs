/*
 * Init must run first, on the thread whose dispatcher will run the validations. It subscribes the
 * handler, which raises the pending flag and posts ValidateCurrentProject. That method lowers the
 * flag before validating, so later changes queue a new pass. Exceptions thrown while validating
 * are logged, not passed on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Threading;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.Services.Interfaces.AsyncValidationService;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Services.AsyncValidationService
{
    /// <summary>
    /// Validates the definitions and contents of the current project after its data changed. The
    /// validation is queued on the dispatcher at background priority, so it runs after the change
    /// has been handled and the user interface stays responsive; several changes before it runs
    /// give one validation.
    /// </summary>
    [Export(typeof(IAsyncValidationService))]
    public class AsyncValidationService : IAsyncValidationService
    {
        private readonly IApplicationController _applicationController;
        private readonly Logger _logger;
        private Dispatcher _dispatcher;
        private bool _isInitialized;
        /// <summary>
        /// True from the moment a validation is queued until it starts running; while true, further
        /// DataChanged events queue nothing.
        /// </summary>
        private bool _isValidationPending;

        [ImportingConstructor]
        public AsyncValidationService(IApplicationController applicationController)
        {
            _applicationController = applicationController;
            _logger = new Logger(this, "AsyncValidationService");
        }

        public void Init()
        {
            // A second Init neither replaces the captured dispatcher nor subscribes the handler
            // again.
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;
            // CurrentDispatcher belongs to the calling thread and is created if that thread has
            // none; validations run there whichever thread raises the event.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _applicationController.NotifyDataChangedEvent += ApplicationControllerNotifyDataChangedHandler;
        }

        private void ApplicationControllerNotifyDataChangedHandler(object sender, DataChangedEventArgs e)
        {
            // Other event names never trigger a validation, and while a pass is queued the event
            // is dropped, because that pass reads the project as it is when it runs.
            if (e.EventName != DataChangedEvents.DataChanged || _isValidationPending)
            {
                return;
            }
            _isValidationPending = true;
            _dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ValidateCurrentProject));
        }

        private void ValidateCurrentProject()
        {
            // Cleared before validating, so a change raised during validation queues another pass
            // instead of being dropped.
            _isValidationPending = false;
            Project project = _applicationController.GetCurrentProject();
            if (project == null || _applicationController.IsShuttingDown)
            {
                return;
            }

            try
            {
                // An exception from any validator ends this pass for the remaining objects.
                Domain.Validation.Validator engine = project.GetValidationEngine();
                foreach (ModelBase modelObject in GetObjectsToValidate(project))
                {
                    IValidator validator = engine.GetValidatorForObject(modelObject);
                    validator.Validate(modelObject);
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The position groups (sample groups, standards, dilutions, normalizations, storages,
        /// reactions) and the samples, reagents, diluents and mixes of the project.
        /// </summary>
        private static IEnumerable<ModelBase> GetObjectsToValidate(Project project)
        {
            var objects = new List<ModelBase>();
            foreach (ContentArea area in project.FunctionalAreas.OfType<ContentArea>().ToList())
            {
                objects.AddRange(area.PositionGroups.Where(IsValidated));
                objects.AddRange(area.ContentList.Where(IsValidated));
            }
            // Distinct keeps an object found in more than one content area from being validated
            // twice.
            return objects.Distinct();
        }

        private static bool IsValidated(ModelBase modelObject)
        {
            // Subclasses count too, since each check is an is test.
            return modelObject is SampleGroup || modelObject is StandardDefinition || modelObject is DilutionBase ||
                   modelObject is Domain.FunctionalAreas.StorageDefinition ||
                   modelObject is Sample || modelObject is Reagent || modelObject is Diluent || modelObject is Mix;
        }
    }
}
