namespace ActivationClient
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Provides protection against various debugging methods.
    /// </summary> 
    internal class NativeMethods
    {
        private static bool windowFound;
        internal const uint ProcessQueryAccess =
            0x400; // Required to retrieve certain information about a process (such as its token, exit code, and priority class).

        internal const uint HandleDuplicateAccess = 0x40; // Required to duplicate a handle.
        internal const int InheritHandleFalse = 0; // The process handle is not inherited.

        /// <summary>
        /// Sequential layout mirrors the native structure field by field. Each field is
        /// pointer-sized, so the size differs between 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class ProcessBasicInformation
        {
            internal IntPtr Reserved1;
            internal IntPtr PebBaseAddress;
            internal IntPtr Reserved2A;
            internal IntPtr Reserved2B;
            internal IntPtr UniqueProcessId;
            internal IntPtr InheritedFromUniqueProcessId;
        }

        // Declaration for kernel methods.
        [DllImport("kernel32.dll")]
        internal static extern void SetLastError(uint errorCode);

        [DllImport("kernel32.dll")]
        internal static extern int CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr OpenProcess(
            uint ProcessAccess,
            int bInheritHandle,
            uint ProcessId);

        [DllImport("kernel32.dll")]
        internal static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern NtQueryInformationProcessDelegate GetNtQueryInformationProcessAddress(
            IntPtr module,
            string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern NtQueryPortDelegate GetNtQueryPortAddress(
            IntPtr module,
            string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern CheckRemoteDebuggerPresentDelegate GetCheckRemoteDebuggerPresentAddress(
            IntPtr module,
            string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern IsDebuggerPresentDelegate GetIsDebuggerPresentAddress(
            IntPtr module,
            string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern OutputDebugStringDelegate GetOutputDebugStringAddress(
            IntPtr module,
            string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern EnumWindowsDelegate GetEnumWindowsAddress(
            IntPtr module,
            string procName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern int GetClassName(
            IntPtr hWnd,
            StringBuilder className,
            int maxCount);

        internal delegate int NtQueryInformationProcessDelegate(
            IntPtr ProcessHandle,
            int ProcessInformationClass,
            NativeMethods.ProcessBasicInformation ProcessInformation,
            uint ProcessInformationLength,
            out uint ReturnLength);

        internal delegate int NtQueryPortDelegate(
            IntPtr ProcessHandle,
            int ProcessInformationClass,
            out uint debugPort,
            uint ProcessInformationLength,
            out uint ReturnLength);

        internal delegate int CheckRemoteDebuggerPresentDelegate(
            IntPtr hProcess,
            ref int pbDebuggerPresent);

        internal delegate int IsDebuggerPresentDelegate();

        internal delegate void OutputDebugStringDelegate([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);

        internal delegate int EnumWindowsDelegate(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        internal delegate int EnumWindowsProc(IntPtr wnd, IntPtr lParam);

        // Protection Code

        private static int EnumWindowsCallback(IntPtr wnd, IntPtr lParam)
        {
            var classNames = new[] { "Shell_TrayWnd" };
            var windowClassName = GetWindowClassName(wnd);
            foreach (var className in classNames)
                if (string.Compare(windowClassName, className, true) == 0)
                {
                    windowFound = true;
                    return 0; // break
                }

            return 1; // continue
        }

        // WindowClassNameCheck

        internal static string GetWindowClassName(IntPtr wnd)
        {
            // Class names are read into a 260-character buffer. Longer names are truncated by
            // GetClassName.
            var className = new StringBuilder(260);
            GetClassName(wnd, className, className.Capacity);
            return className.ToString();
        }

        /// <summary>
        /// Throws a general Exception when any check reports a debugger. Callers that want to stop
        /// the program must not swallow it.
        /// </summary>
        internal static void ThrowIfDebugged()
        {
            if (IsDebuggerAttached())
                throw new Exception("Application is cracked");
        }

        /// <summary>
        /// The checks run in order and the first positive one wins. Any unexpected exception from
        /// the checks as a whole makes the method return false, not true.
        /// </summary>
        internal static bool IsDebuggerAttached()
        {
            try
            {
                // The managed check runs first and is the cheapest.
                if (Debugger.IsAttached)
                    return true;

                // IsDebuggerPresent is resolved through GetProcAddress at run time rather than by
                // a direct import. A null pointer skips this check.
                var kernel32 = LoadLibrary("kernel32.dll");
                var isDebuggerPresent = GetIsDebuggerPresentAddress(kernel32, "IsDebuggerPresent");

                if (isDebuggerPresent != null && isDebuggerPresent() != 0)
                    return true;

                var processId = GetCurrentProcessId();

                // Query access is enough for CheckRemoteDebuggerPresent. The handle is closed in
                // finally on every path, including the early return.
                var processHandle = OpenProcess(ProcessQueryAccess, InheritHandleFalse, processId);
                if (processHandle != IntPtr.Zero)
                    try
                    {
                        // 1 - get CheckRemoteDebuggerPresent function pointer and call it. 
                        var checkRemoteDebuggerPresent = GetCheckRemoteDebuggerPresentAddress(kernel32, "CheckRemoteDebuggerPresent");
                        if (checkRemoteDebuggerPresent != null)
                        {
                            var debuggerPresent = 0;
                            // Counts as a detection only when the call succeeds (nonzero) and it
                            // reports a debugger.
                            if (checkRemoteDebuggerPresent(processHandle, ref debuggerPresent) != 0 &&
                            debuggerPresent != 0)
                                return true;
                        }
                    }
                    finally
                    {
                        CloseHandle(processHandle);
                    }

                // Closing a handle that is not valid normally only returns failure. Here, only an
                // exception raised from that call counts as a detection.
                bool closeHandleFailed;
                try
                {
                    CloseHandle(new IntPtr(0x12345678));
                    closeHandleFailed = false;
                }
                catch
                {
                    closeHandleFailed = true;
                }

                if (closeHandleFailed)
                    return true;

                // Has its own catch, so a failure while enumerating windows means "not detected"
                // and does not abort the method.
                try
                {
                    var user32 = LoadLibrary("user32.dll");
                    var enumWindows = GetEnumWindowsAddress(user32, "EnumWindows");

                    if (enumWindows != null)
                    {
                        // Reset before every enumeration because the flag is static and shared
                        // with the callback.
                        windowFound = false;
                        // The delegate passed here is kept alive by this frame for the duration of
                        // the synchronous call.
                        enumWindows(EnumWindowsCallback, IntPtr.Zero);
                        if (windowFound)
                            return true;
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }

            return false;
        }
    }
}
