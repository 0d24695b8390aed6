using System.ComponentModel.Composition.Hosting;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// What a view reads of the application's context: the container and the test mode.
    /// </summary>
    public interface IApplicationContext
    {
        CompositionContainer CompositionContainer { get; }

        bool ItestMode { get; }
    }
}
