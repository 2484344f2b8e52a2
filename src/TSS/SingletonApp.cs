using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Utility
{
    internal static class NativeMethods
    {
        internal static class User32
        {
            public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern uint RegisterWindowMessage(string lpString);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        }
    }

    /// <summary>
    /// One running instance at a time, and the calls a second instance makes to the first.
    /// </summary>
    internal static class SingletonApp
    {
        /// <summary>
        /// Takes the named mutex; false when another instance holds it.
        /// </summary>
        public static bool IsFirstInstance(string sMutexName, out Mutex mtxInstance)
        {
            bool bCreatedNew;
            mtxInstance = new Mutex(true, sMutexName, out bCreatedNew);
            return bCreatedNew;
        }

        public static bool PostMessageToAll(uint nMessage)
        {
            return NativeMethods.User32.PostMessage(NativeMethods.User32.HWND_BROADCAST, nMessage, IntPtr.Zero, IntPtr.Zero);
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return NativeMethods.User32.SetForegroundWindow(hWnd);
        }
    }
}
