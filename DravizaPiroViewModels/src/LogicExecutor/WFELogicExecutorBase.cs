/*
 * Gives each mouse executor its workspace element and the application controller, which is
 * resolved from the composition container in the constructor. The constructor also subscribes
 * StatusEventOccured to the controller. Derived classes override the empty virtual handlers and
 * hook them up in Init through the Attach methods. Release unhooks every handler, and Dispose
 * calls Release and then drops the status subscription, so until Dispose runs the controller's
 * event keeps a reference to the executor.
 */
using System;
using System.Windows.Input;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.LogicExecutor.Interface;
using Draviza.Piro.ViewModels.Renderer;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.LogicExecutor
{
    /// <summary>
    /// The base of the mouse logic of the workspace element: each Attach hooks the matching
    /// virtual handler to the element once, Detach unhooks it; status events reach
    /// StatusEventOccured while the executor lives.
    /// </summary>
    public abstract class WFELogicExecutorBase : IWFELogicExecutor
    {
        /// <summary>
        /// The element whose mouse events are hooked and whose renderer is drawn on.
        /// </summary>
        protected WorkspaceFrameworkElement _owner;
        protected IApplicationController _applicationController;

        protected WFELogicExecutorBase(WorkspaceFrameworkElement wfe)
        {
            _owner = wfe;
            // The composition container must be set up before any executor is constructed.
            _applicationController = ApplicationContext.Context().CompositionContainer.GetExportedValue<IApplicationController>();
            _applicationController.NotifyStatusEvent += StatusEventOccured;
        }

        /// <summary>
        /// Derived executors attach the handlers they override here.
        /// </summary>
        public abstract void Init();

        /// <summary>
        /// Set here only by StartListening and StopListening; nothing in this class reads it.
        /// </summary>
        public Boolean IsListening { get; set; }

        protected VisualRenderer Renderer
        {
            // Read from the owner on every access, so a renderer replaced on the element is picked
            // up.
            get { return _owner.Renderer; }
        }

        protected void StartListening()
        {
            IsListening = true;
        }

        protected void StopListening()
        {
            IsListening = false;
        }

        protected virtual void StatusEventOccured(object sender, NotifyStatusEventArgs e)
        {
        }

        /// <summary>
        /// The empty defaults mean only the overridden handlers do anything once attached.
        /// </summary>
        protected virtual void MouseMove(object sender, MouseEventArgs e) { }
        protected virtual void MouseDown(object sender, MouseButtonEventArgs e) { }
        protected virtual void MouseUp(object sender, MouseButtonEventArgs e) { }
        protected virtual void MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { }
        protected virtual void MouseLeftButtonUp(object sender, MouseButtonEventArgs e) { }
        protected virtual void MouseRightButtonDown(object sender, MouseButtonEventArgs e) { }
        protected virtual void MouseRightButtonUp(object sender, MouseButtonEventArgs e) { }
        protected virtual void MouseWheel(object sender, MouseWheelEventArgs e) { }

        /// <summary>
        /// Each Attach detaches first, and removing a handler that is not attached has no effect,
        /// so repeated calls leave exactly one subscription.
        /// </summary>
        public void AttachMouseMove() { DetachMouseMove(); _owner.MouseMove += MouseMove; }
        public void AttachMouseDown() { DetachMouseDown(); _owner.MouseDown += MouseDown; }
        public void AttachMouseUp() { DetachMouseUp(); _owner.MouseUp += MouseUp; }
        public void AttachMouseLeftButtonDown() { DetachMouseLeftButtonDown(); _owner.MouseLeftButtonDown += MouseLeftButtonDown; }
        public void AttachMouseLeftButtonUp() { DetachMouseLeftButtonUp(); _owner.MouseLeftButtonUp += MouseLeftButtonUp; }
        public void AttachMouseRightButtonDown() { DetachMouseRightButtonDown(); _owner.MouseRightButtonDown += MouseRightButtonDown; }
        public void AttachMouseRightButtonUp() { DetachMouseRightButtonUp(); _owner.MouseRightButtonUp += MouseRightButtonUp; }
        public void AttachMouseWheel() { DetachMouseWheel(); _owner.MouseWheel += MouseWheel; }

        /// <summary>
        /// Removes the delegate for this instance's handler only; other executors on the same
        /// element keep theirs.
        /// </summary>
        public void DetachMouseMove() { _owner.MouseMove -= MouseMove; }
        public void DetachMouseDown() { _owner.MouseDown -= MouseDown; }
        public void DetachMouseUp() { _owner.MouseUp -= MouseUp; }
        public void DetachMouseLeftButtonDown() { _owner.MouseLeftButtonDown -= MouseLeftButtonDown; }
        public void DetachMouseLeftButtonUp() { _owner.MouseLeftButtonUp -= MouseLeftButtonUp; }
        public void DetachMouseRightButtonDown() { _owner.MouseRightButtonDown -= MouseRightButtonDown; }
        public void DetachMouseRightButtonUp() { _owner.MouseRightButtonUp -= MouseRightButtonUp; }
        public void DetachMouseWheel() { _owner.MouseWheel -= MouseWheel; }

        /// <summary>
        /// Unhooks every handler and stops listening.
        /// </summary>
        public void Release()
        {
            // Detaching a handler that was never attached does nothing, so Release may be called
            // whatever Init hooked up.
            DetachMouseMove();
            DetachMouseDown();
            DetachMouseUp();
            DetachMouseLeftButtonDown();
            DetachMouseLeftButtonUp();
            DetachMouseRightButtonDown();
            DetachMouseRightButtonUp();
            DetachMouseWheel();
            StopListening();
        }

        public virtual void NotifyMouseEnter()
        {
        }

        public virtual void NotifyMouseLeave()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean calledExplicitely)
        {
            // With false nothing is released; Dispose is the only caller here that passes true.
            if (calledExplicitely)
            {
                Release();
                _applicationController.NotifyStatusEvent -= StatusEventOccured;
            }
        }
    }
}
