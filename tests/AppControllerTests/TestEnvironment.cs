using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// What every test class calls first: the program's parts composed by MEF as the program does
    /// (part 006 and 009, and any assembly a test adds), held by ApplicationContext. And, Mono having
    /// no PresentationCore or PresentationFramework, the few WPF types the tested code reaches come
    /// from tests/MonoWpf, beside the tests (no key held, message boxes answered by the test).
    /// </summary>
    internal static class TestEnvironment
    {
        public static CompositionContainer Compose(params Assembly[] moreAssemblies)
        {
            var catalog = new AggregateCatalog(new[] { typeof(ApplicationController).Assembly, typeof(Project).Assembly }
                .Concat(moreAssemblies).Select(assembly => new AssemblyCatalog(assembly)));
            var container = new CompositionContainer(catalog, true);
            ApplicationContext.Context().CompositionContainer = container;
            return container;
        }
    }
}
