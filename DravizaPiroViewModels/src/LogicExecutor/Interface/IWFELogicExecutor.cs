/*
 * Contract for a disposable handler of mouse input. Each mouse event (move, down, up, left and
 * right button down and up, and wheel) has an Attach method and a matching Detach method.
 * NotifyMouseEnter and NotifyMouseLeave report the pointer entering and leaving, and IsListening
 * is a settable listening flag. Init and Release complete the set.
 */
using System;
using System.Windows;

namespace Draviza.Piro.ViewModels.LogicExecutor.Interface
{
    public interface IWFELogicExecutor : IDisposable
    {
        // Methods

        void AttachMouseMove();
        void AttachMouseDown();
        void AttachMouseUp();
        void AttachMouseLeftButtonDown();
        void AttachMouseLeftButtonUp();
        void AttachMouseRightButtonDown();
        void AttachMouseRightButtonUp();
        void AttachMouseWheel();
        void DetachMouseMove();
        void DetachMouseDown();
        void DetachMouseUp();
        void DetachMouseLeftButtonDown();
        void DetachMouseLeftButtonUp();
        void DetachMouseRightButtonDown();
        void DetachMouseRightButtonUp();
        void DetachMouseWheel();
        void Release();
        void NotifyMouseEnter();
        void NotifyMouseLeave();

        // Properties

        Boolean IsListening
        {
            get;
            set;
        }

        void Init(); 
    }
}
