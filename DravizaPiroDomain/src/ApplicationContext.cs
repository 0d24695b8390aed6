using System.ComponentModel.Composition.Hosting;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// Holds the MEF container of the running application. The application sets the container at
    /// start-up; services and commands look their parts up through it.
    /// </summary>
    public class ApplicationContext : IApplicationContext
    {
        private static readonly ApplicationContext _context = new ApplicationContext();

        private ApplicationContext()
        {
        }

        /// <summary>
        /// Gets the one context of the application.
        /// </summary>
        public static ApplicationContext Context()
        {
            return _context;
        }

        /// <summary>
        /// Gets or sets the composition container; null until the application has set it up.
        /// </summary>
        public CompositionContainer CompositionContainer { get; set; }

        /// <summary>
        /// Gets or sets whether the application runs under the integration tests (no UI start-up,
        /// culture-independent output).
        /// </summary>
        public bool ItestMode { get; set; }

        /// <summary>
        /// Gets or sets whether the application runs under the unit tests (no robot or repository
        /// lookups).
        /// </summary>
        public bool IsUnitTestMode { get; set; }

        /// <summary>
        /// Gets the exported instance of the given type from the composition container.
        /// </summary>
        public T GetInstance<T>()
        {
            return CompositionContainer.GetExportedValue<T>();
        }
    }
}
