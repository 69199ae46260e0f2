using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;

namespace NativeInterop
{
    /// <summary>
    /// An utility class to determine if a debugger is currently attached.
    /// </summary>
    internal sealed class NativeMethods
    {
        #region Debug-related P/Invoke Declarations

        /// <summary>
        /// Delegate declaration for IsDebuggerPresent.
        /// </summary>
        /// <returns>non-zero if present.</returns>
        internal delegate int IsDebuggerPresentDelegate();

        /// <summary>
        /// Delegate declaration for CheckRemoteDebuggerPresent.
        /// </summary>
        /// <param name="hProcess">process handle</param>
        /// <param name="pbDebuggerPresent">present state</param>
        /// <returns>non-zero if present.</returns>
        internal delegate int CheckRemoteDebuggerPresentDelegate(IntPtr hProcess, ref int pbDebuggerPresent);

        /// <summary>
        /// Delegate declaration for NtQueryInformationProcess.
        /// </summary>
        /// <param name="ProcessHandle">Process handle.</param>
        /// <param name="ProcessInformationClass">Process information class.</param>
        /// <param name="ProcessInformation">Output buffer.</param>
        /// <param name="ProcessInformationLength">Length of the output buffer.</param>
        /// <param name="ReturnLength">Return bytes.</param>
        /// <returns>NTSTATUS code.</returns>
        internal delegate int NtQueryInformationProcessDelegate(
            IntPtr ProcessHandle,
            int ProcessInformationClass,
            ProcessBasicInformation ProcessInformation,
            uint ProcessInformationLength,
            out uint ReturnLength);

        /// <summary>
        /// Delegate declaration for NtQueryInformationProcess.
        /// </summary>
        /// <param name="ProcessHandle">Process handle.</param>
        /// <param name="ProcessInformationClass">Process information class.</param>
        /// <param name="debugPort">Debug port.</param>
        /// <param name="ProcessInformationLength">Length of the output buffer.</param>
        /// <param name="ReturnLength">Return bytes.</param>
        /// <returns>NTSTATUS code.</returns>
        internal delegate int NtQueryInformationProcessPortDelegate(
            IntPtr ProcessHandle,
            int ProcessInformationClass,
            out uint debugPort,
            uint ProcessInformationLength,
            out uint ReturnLength);

        /// <summary>
        /// Delegate declaration for OutputDebugString.
        /// </summary>
        /// <param name="lpOutputString">String to output into debug stream.</param>
        internal delegate void OutputDebugStringDelegate([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);

        /// <summary>
        /// Delegate declaration for EnumWindows.
        /// </summary>
        /// <param name="lpEnumFunc">Callback invoked for each top-level window.</param>
        /// <param name="lParam">Value passed to the callback.</param>
        /// <returns>non-zero on success.</returns>
        internal delegate int EnumWindowsProcDelegate(EnumWindowsCallback lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// Writes at most nMaxCount characters into lpClassName, including the terminating null,
        /// and returns the length copied, or 0 on failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
        internal static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        internal delegate int EnumWindowsCallback(IntPtr wnd, IntPtr lParam);

        [DllImport("kernel32.dll", EntryPoint = "SetLastError", ExactSpelling = true)]
        internal static extern void SetLastError(uint dwErrorCode);

        /// <summary>
        /// SetLastError is set so that Marshal.GetLastWin32Error can report why a load failed. A
        /// failed load returns IntPtr.Zero.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", ExactSpelling = true)]
        internal static extern IntPtr OpenProcess(uint dwDesiredAccess, int bInheritHandle, uint dwProcessId);

        /// <summary>
        /// Each GetProcAddress import is declared with a different delegate return type, so the
        /// marshaller wraps the function pointer as that delegate. It returns null when the export
        /// is not found.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress",
            ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern IsDebuggerPresentDelegate GetIsDebuggerPresent(IntPtr hModule, string entryPoint);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress",
            ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern CheckRemoteDebuggerPresentDelegate GetCheckRemoteDebuggerPresent(IntPtr hModule, string entryPoint);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress",
            ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern OutputDebugStringDelegate GetOutputDebugString(IntPtr hModule, string entryPoint);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress",
            ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern NtQueryInformationProcessDelegate GetNtQueryInformationProcess(IntPtr hModule, string entryPoint);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress",
            ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern NtQueryInformationProcessPortDelegate GetNtQueryInformationProcessPort(IntPtr hModule, string entryPoint);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress",
            ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern EnumWindowsProcDelegate GetEnumWindowsProc(IntPtr hModule, string entryPoint);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", ExactSpelling = true)]
        internal static extern int CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId", ExactSpelling = true)]
        internal static extern uint GetCurrentProcessId();

        /// <summary>
        /// Access right used to open the current process handle for the remote-debugger query.
        /// </summary>
        internal const uint QueryInformationAccess = 1024U;
        internal const uint DuplicateHandleAccess = 64U;
        internal const int NoInheritHandle = 0;

        /// <summary>
        /// Static flag written by the enumeration callback. It is shared across calls, so
        /// concurrent checks can see each other's results.
        /// </summary>
        private static bool windowFound;

        /// <summary>
        /// Check if a window of a known debugger class is present.
        /// </summary>
        /// <param name="wnd">Window handle.</param>
        /// <param name="lParam">Unused.</param>
        /// <returns>0 to stop the enumeration, 1 to continue.</returns>
        private static int CheckWindowPresent(IntPtr wnd, IntPtr lParam)
        {
            // Class names are compared ignoring case. A match sets the flag and returns 0, which
            // stops EnumWindows early.
            string[] targetNames = { ResourceStrings.Get(5126) };
            string className = GetWindowClassName(wnd);
            foreach (string targetName in targetNames)
            {
                if (string.Compare(className, targetName, true) == 0)
                {
                    windowFound = true;
                    return 0;
                }
            }
            return 1;
        }

        internal static string GetWindowClassName(IntPtr hwnd)
        {
            // A 260-character buffer. Longer class names are cut off and then will not match.
            StringBuilder ClassName = new StringBuilder(260);
            GetClassName(hwnd, ClassName, ClassName.Capacity);
            return ClassName.ToString();
        }

        internal static void ThrowIfDebuggerAttached()
        {
            // Turns a positive detection into an exception so callers can stop with a single call.
            if (IsDebuggerDetected()) throw (new Exception(ResourceStrings.Get(5141)));
        }

        /// <summary>
        /// Runs the checks from cheapest to costliest and returns at the first hit. Any exception
        /// from the checks as a whole counts as "not detected", so this method never throws.
        /// </summary>
        internal static bool IsDebuggerDetected()
        {
            try {
                if (Debugger.IsAttached)
                    return true;

                IntPtr kernel32Lib = LoadLibrary(ResourceStrings.Get(5297));

                /*
                 * Kernel32 Debugging API method.
                 */
                IsDebuggerPresentDelegate IsDbgPresent = GetIsDebuggerPresent(kernel32Lib, ResourceStrings.Get(5322));
                // A null delegate means the export was not found, and that check is then skipped
                // instead of counted as a detection.
                if (IsDbgPresent != null && IsDbgPresent() != 0)
                {
                    return true;
                }

                /*
                 * Remote debugger check on the current process.
                 */
                uint dwPID = GetCurrentProcessId();
                // The handle is closed in the finally block, even when the detection returns early
                // from inside the try.
                IntPtr hProcessDbg = OpenProcess(QueryInformationAccess, NoInheritHandle, dwPID);
                if (hProcessDbg != IntPtr.Zero)
                {
                    try {
                        CheckRemoteDebuggerPresentDelegate RemoteDbgPresent = GetCheckRemoteDebuggerPresent(kernel32Lib, ResourceStrings.Get(5357));

                        if (RemoteDbgPresent != null)
                        {
                            int isDebuggerPresent = 0;
                            // The call has to succeed, meaning a non-zero return, before the out
                            // value is trusted. A failed call leaves the value at 0.
                            if (RemoteDbgPresent(hProcessDbg, ref isDebuggerPresent) != 0 && isDebuggerPresent != 0)
                            {
                                return true;
                            }
                        }
                    }
                    finally {
                        CloseHandle(hProcessDbg);
                    }
                }

                /*
                 * For stupid debuggers.
                 */
                bool closeFailed = false;
                try {
                    // Closing a handle that is not valid only returns an error normally, but under
                    // a debugger it can raise an exception. Catching that exception therefore
                    // counts as a detection.
                    CloseHandle(new IntPtr(0x12345678));
                }
                catch {
                    closeFailed = true;
                }
                if (closeFailed)
                    return true;

                /*
                 * Look for windows of known debuggers.
                 */
                try {
                    IntPtr userLib = LoadLibrary(ResourceStrings.Get(5410));
                    EnumWindowsProcDelegate EnumWindowsProc = GetEnumWindowsProc(userLib, ResourceStrings.Get(5431));

                    if (EnumWindowsProc != null)
                    {
                        // The flag is reset before each enumeration so that an earlier hit does
                        // not carry over.
                        windowFound = false;
                        // The method group is turned into a delegate only for the length of this
                        // call, and EnumWindows uses it only until it returns. The return value is
                        // not used; only the flag matters.
                        EnumWindowsProc(CheckWindowPresent, IntPtr.Zero);

                        if (windowFound)
                            return true;
                    }
                }
                catch {
                }
            }
            catch {
            }
            return false;
        }

        #endregion Debug-related P/Invoke Declarations

        #region Debug-related P/Invoke Structures

        /// <summary>
        /// From winternl.h
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal sealed class ProcessBasicInformation
        {
            /// <summary>
            /// Six pointer-sized fields in the order NtQueryInformationProcess fills them. Their
            /// size and order must not change.
            /// </summary>
            internal IntPtr ExitStatus;
            internal IntPtr PebBaseAddress;
            internal IntPtr AffinityMask;
            internal IntPtr BasePriority;
            internal IntPtr UniqueProcessId;
            internal IntPtr InheritedFromUniqueProcessId;
        }

        #endregion Debug-related P/Invoke Structures
    }
}
