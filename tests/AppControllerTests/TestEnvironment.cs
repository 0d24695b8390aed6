using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Draviza.Piro.AppController.Tests
{
    /// <summary>
    /// What every test class of this assembly calls first: Mono has no PresentationCore, so WPF's
    /// Keyboard.Modifiers is answered with "no key held", and the controller's IsCtrlPressed and
    /// the like can be asked.
    /// </summary>
    internal static class TestEnvironment
    {
        static TestEnvironment()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveKeyboard;
        }

        public static void Init()
        {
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
