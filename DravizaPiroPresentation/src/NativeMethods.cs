/*
 * Splits a command-line string into an argument array by calling the Windows shell32
 * CommandLineToArgvW function and copying each returned wide string into managed memory before the
 * native block is freed.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security;

namespace Draviza.Piro.Presentation
{
    [SuppressUnmanagedCodeSecurity]
    static class NativeMethods
    {
        /// <summary>
        /// Signature for a window-message callback: takes the message and its two pointer-sized
        /// parameters, returns a pointer-sized result and sets handled.
        /// </summary>
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        public static string[] CommandLineToArgvW(string cmdLine) {
            IntPtr argv = IntPtr.Zero;
            try {
                var numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                    throw new Win32Exception();

                var result = new string[numArgs];
                for (int i = 0; i < numArgs; i++) {
                    // Each slot in the native array is one pointer wide, so entry i sits at offset
                    // i times the pointer size, e.g. 16 for i = 2 in a 64-bit process.
                    var currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            } finally {
                // Runs on success and on exception, releasing the block from CommandLineToArgvW
                // after the strings are copied out.
                _LocalFree(argv);
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "CommandLineToArgvW")]
        static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "LocalFree")]
        static extern IntPtr _LocalFree(IntPtr hMem);
    }
}
