using System;

namespace Draviza.Piro.ViewModels.Renderer
{
    /// <summary>
    /// Reports a drag of a renderer: Object1 is the dragged object, Object2 where it was dropped
    /// (null when it goes back).
    /// </summary>
    public class VisualTranslationEventArgs : EventArgs
    {
        public VisualTranslationEventArgs(Object object1, Object object2, IObjectRenderer renderer)
        {
            Object1 = object1;
            Object2 = object2;
            Renderer = renderer;
        }

        public Object Object1 { get; private set; }

        public Object Object2 { get; private set; }

        public IObjectRenderer Renderer { get; private set; }
    }
}
