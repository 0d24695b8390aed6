using System.Windows.Media;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.Renderer.Visuals
{
    /// <summary>
    /// A drawing on the deck that knows the renderer that drew it, so hit testing finds the model
    /// object. A sticky visual keeps its layer by ZIndex (see VisualRenderTarget).
    /// </summary>
    public class RobotVisual : DrawingVisual
    {
        public IObjectRenderer ObjectRenderer { get; set; }

        public int ZIndex { get; set; }

        public bool IsSticky { get; set; }
    }

    public class PositionVisual : RobotVisual
    {
    }

    public class LabelVisual : RobotVisual
    {
    }

    public class ArrestorVisual : RobotVisual
    {
    }

    public class FluidTransportVisual : RobotVisual
    {
    }

    /// <summary>
    /// The work area drawn behind a position; a hit on it stands for the functional area.
    /// </summary>
    public class FunctionalAreaVisual : RobotVisual
    {
        public FunctionalArea FunctionalArea { get; set; }
    }
}
