/*
 * Contract for a disposable drawing surface that holds a WPF VisualCollection and remembers the
 * object renderer most recently hit.
 */
using System.Windows.Media;

namespace Draviza.Piro.ViewModels.Renderer
{
    public interface IRenderTarget : System.IDisposable
    {
        VisualCollection VisualCollection
        {
            get;
        }
        IObjectRenderer LastHittedObjectRenderer
        {
            get;
            set;
        }
    }
}
