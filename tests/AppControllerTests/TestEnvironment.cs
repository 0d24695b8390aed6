using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// What every test class calls first: the program's parts composed by MEF as the program does
    /// (part 006 and 009, and any assembly a test adds), held by ApplicationContext. And, Mono having
    /// no PresentationCore, WPF's Keyboard.Modifiers is answered with "no key held", so that the
    /// controller's IsCtrlPressed and the like can be asked.
    /// </summary>
    internal static class TestEnvironment
    {
        static TestEnvironment()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveKeyboard;
        }

        public static CompositionContainer Compose(params Assembly[] moreAssemblies)
        {
            var catalog = new AggregateCatalog(new[] { typeof(ApplicationController).Assembly, typeof(Project).Assembly }
                .Concat(moreAssemblies).Select(assembly => new AssemblyCatalog(assembly)));
            var container = new CompositionContainer(catalog, true);
            ApplicationContext.Context().CompositionContainer = container;
            return container;
        }

        private static Assembly ResolveKeyboard(object sender, ResolveEventArgs args)
        {
            if (!args.Name.StartsWith("PresentationCore,", StringComparison.Ordinal))
                return null;
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationCore"), AssemblyBuilderAccess.Run);
            TypeBuilder keyboard = assembly.DefineDynamicModule("PresentationCore")
                .DefineType("System.Windows.Input.Keyboard", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            MethodBuilder getter = keyboard.DefineMethod("get_Modifiers", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName,
                typeof(System.Windows.Input.ModifierKeys), Type.EmptyTypes);
            ILGenerator il = getter.GetILGenerator();
            il.Emit(OpCodes.Ldc_I4_0);
            il.Emit(OpCodes.Ret);
            keyboard.DefineProperty("Modifiers", PropertyAttributes.None, typeof(System.Windows.Input.ModifierKeys), null).SetGetMethod(getter);
            keyboard.CreateType();
            return assembly;
        }
    }
}
