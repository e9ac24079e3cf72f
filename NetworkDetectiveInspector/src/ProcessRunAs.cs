/*
 * Starts a process under other credentials through the Windows CreateProcessWithLogonW call and
 * returns a Process for it. Null means nothing was started: the system is not Windows, the call
 * reported failure, or something threw. The native thread and process handles are closed after the
 * Process is looked up by id, so the returned object relies on its own handle.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// Starts a process as another Windows user (CreateProcessWithLogonW). Returns null when it
    /// cannot: wrong credentials, or no Windows logon API on this system; the caller then starts
    /// the process itself.
    /// </summary>
    public static class ProcessRunAs
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct StartupInfo
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct ProcessInformation
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CreateProcessWithLogonW(string user, string domain, string password, int logonFlags, string appName,
            string commandLine, int creationFlags, IntPtr environment, string currentDirectory, ref StartupInfo startupInfo, out ProcessInformation processInfo);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// With this logon flag the new process runs as the current user on this machine and uses
        /// the given credentials only for network access.
        /// </summary>
        const int LOGON_NETCREDENTIALS_ONLY = 2;
        const int CREATE_NO_WINDOW = 0x08000000;

        public static Process StartProcess(string user, string domain, string pwd, string exe, string commandLine, string workDir)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return null;
            }
            try
            {
                StartupInfo si = new StartupInfo();
                // The API requires cb to hold the structure's size. The other fields stay zero or
                // null, which means the default desktop and window settings.
                si.cb = Marshal.SizeOf(si);
                ProcessInformation pi;
                if (!CreateProcessWithLogonW(user, domain, pwd, LOGON_NETCREDENTIALS_ONLY, exe, commandLine, CREATE_NO_WINDOW, IntPtr.Zero, workDir, ref si, out pi))
                {
                    return null;
                }
                // The process is looked up by id while the native handles are still open. Closing
                // those handles afterwards does not end the process.
                Process p = Process.GetProcessById(pi.dwProcessId);
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
                return p;
            }
            catch
            {
                return null;
            }
        }
    }
}
