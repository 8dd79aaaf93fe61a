using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

internal static class GameStart
{
    public static int LastPid;

    // Start gry wstrzymany, samp.dll wczytany zdalnym LoadLibraryA, potem wznowienie.
    public static string Launch(string gta, string args, bool probe)
    {
        try
        {
            StartupInfo si = new StartupInfo();
            si.cb = Marshal.SizeOf(typeof(StartupInfo));
            ProcessInfo pi;
            string line = "\"" + Path.Combine(gta, "gta_sa.exe") + "\" " + args;
            if (!CreateProcess(null, new StringBuilder(line), IntPtr.Zero, IntPtr.Zero, false, CreateSuspended,
                IntPtr.Zero, gta, ref si, out pi))
                return "Nie mogę uruchomić gta_sa.exe (błąd " + Marshal.GetLastWin32Error() + ").";
            byte[] dll = Encoding.Default.GetBytes(Path.Combine(gta, "samp.dll") + "\0");
            uint loaded = 0;
            IntPtr mem = VirtualAllocEx(pi.hProcess, IntPtr.Zero, (uint)dll.Length, MemCommitReserve, PageReadWrite);
            IntPtr written;
            if (mem != IntPtr.Zero && WriteProcessMemory(pi.hProcess, mem, dll, (uint)dll.Length, out written))
            {
                IntPtr load = GetProcAddress(GetModuleHandle("kernel32.dll"), "LoadLibraryA");
                IntPtr thread = CreateRemoteThread(pi.hProcess, IntPtr.Zero, 0, load, mem, 0, IntPtr.Zero);
                if (thread != IntPtr.Zero)
                {
                    WaitForSingleObject(thread, Infinite);
                    GetExitCodeThread(thread, out loaded);
                    CloseHandle(thread);
                }
            }
            if (loaded == 0)
            {
                TerminateProcess(pi.hProcess, 1);
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
                return "Nie udało się wczytać samp.dll. Gra została zamknięta.";
            }
            ResumeThread(pi.hThread);
            LastPid = pi.dwProcessId;
            CloseHandle(pi.hThread);
            CloseHandle(pi.hProcess);
            if (probe)
            {
                string dir = Path.Combine(gta, "ixbeno");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "probe.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " start pid " + LastPid + "\r\n");
            }
            return null;
        }
        catch (Exception ex)
        {
            return "Nie udało się uruchomić gry: " + ex.Message;
        }
    }

    const uint CreateSuspended = 0x00000004;
    const uint MemCommitReserve = 0x00001000 | 0x00002000;
    const uint PageReadWrite = 0x04;
    const uint Infinite = 0xFFFFFFFF;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct StartupInfo
    {
        public int cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
        public short wShowWindow, cbReserved2;
        public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct ProcessInfo
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int dwProcessId;
        public int dwThreadId;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern bool CreateProcess(string app, StringBuilder commandLine, IntPtr processAttributes, IntPtr threadAttributes,
        bool inherit, uint flags, IntPtr environment, string currentDirectory, ref StartupInfo startup, out ProcessInfo info);
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern IntPtr VirtualAllocEx(IntPtr process, IntPtr address, uint size, uint type, uint protect);
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool WriteProcessMemory(IntPtr process, IntPtr address, byte[] buffer, uint size, out IntPtr written);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    static extern IntPtr GetModuleHandle(string name);
    [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
    static extern IntPtr GetProcAddress(IntPtr module, string name);
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern IntPtr CreateRemoteThread(IntPtr process, IntPtr attributes, uint stack, IntPtr start, IntPtr parameter,
        uint flags, IntPtr threadId);
    [DllImport("kernel32.dll")]
    static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);
    [DllImport("kernel32.dll")]
    static extern bool GetExitCodeThread(IntPtr thread, out uint code);
    [DllImport("kernel32.dll")]
    static extern bool TerminateProcess(IntPtr process, uint code);
    [DllImport("kernel32.dll")]
    static extern uint ResumeThread(IntPtr thread);
    [DllImport("kernel32.dll")]
    static extern bool CloseHandle(IntPtr handle);
}
