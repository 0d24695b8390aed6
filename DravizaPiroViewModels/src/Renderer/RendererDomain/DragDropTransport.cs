using System;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.Renderer.RendererDomain
{
    /// <summary>
    /// A fluid transport being dragged from a source position to the mouse; it exists only to be
    /// drawn.
    /// </summary>
    [Serializable]
    public class DragDropTransport : ModelBase
    {
    }
}
