/*
 * Watches a running game process from a Windows Forms timer and shuts it down when it detects
 * interference. Begin stores the process id, game directory and manifest, then starts a 1.5 s
 * timer. Each OnTick looks for blocked process names and foreign modules, and every fourth tick
 * also checks thread start addresses and extra files. ForeignModule refreshes the shared modules
 * list that OutsideThread then reads in the same tick, so the order of checks matters. Any hit
 * goes through Cut, which logs, kills the game, warns and exits; if the game has already ended,
 * Stop only exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class CheatWatch
{
    // Programy wstrzykujące w pamięć.
    static readonly string[] Blocked = new string[] {
        "cheatengine-x86_64", "cheatengine-i386", "cheatengine", "extremeinjector",
        "xenos", "xenos64", "s0beit", "mod_sa", "injgen", "processinjector",
        "manualmap", "sampfuncs", "gh_injector", "dllinjector"
    };
    static readonly string[] StockInGame = new string[] {
        "gta_sa.exe", "eax.dll", "ogg.dll", "vorbis.dll", "vorbisfile.dll"
    };
    /// <summary>
    /// Windows Forms timer, so ticks run on the UI thread and never overlap each other.
    /// </summary>
    static Timer timer;
    static Form owner;
    static int pid;
    static string gta;
    static ClientManifest manifest;
    /// <summary>
    /// Manifest paths with forward slashes and no leading or trailing slash, compared without
    /// regard to case.
    /// </summary>
    static Dictionary<string, bool> allowed;
    static int threadHits;
    /// <summary>
    /// Half-open address ranges of the game's modules, rebuilt by each ForeignModule call and read
    /// by OutsideThread.
    /// </summary>
    static List<ModRange> modules = new List<ModRange>();
    static int scanTick;

    /// <summary>
    /// Returns the first running process whose name matches the block rules, or null. It also
    /// returns null if the process list cannot be read, and it skips processes that exit before
    /// their name is read.
    /// </summary>
    public static string FindInjector()
    {
        Process[] all;
        try { all = Process.GetProcesses(); } catch (Exception) { return null; }
        for (int i = 0; i < all.Length; i++)
        {
            string name = "";
            try { name = all[i].ProcessName; } catch (Exception) { continue; }
            if (IsBlockedName(name)) return name;
        }
        return null;
    }

    public static void Begin(Form form, int processId, string gameDir, ClientManifest source)
    {
        owner = form;
        pid = processId;
        gta = gameDir;
        manifest = source;
        threadHits = 0;
        scanTick = 0;
        // Duplicate manifest paths collapse to one key. For example, "\models\x.img" and
        // "models/X.IMG" give the same entry.
        allowed = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        if (source != null && source.files != null)
            for (int i = 0; i < source.files.Count; i++)
            {
                if (source.files[i] == null || String.IsNullOrEmpty(source.files[i].path)) continue;
                allowed[source.files[i].path.Replace('\\', '/').Trim('/')] = true;
            }
        timer = new Timer();
        // With the every-fourth-tick rule in OnTick, the deep checks run about every 6 s.
        timer.Interval = 1500;
        timer.Tick += OnTick;
        timer.Start();
    }

    static void OnTick(object sender, EventArgs e)
    {
        Process game;
        // GetProcessById throws when no process has that id, so an ended game stops the watch
        // quietly instead of counting as a violation.
        try { game = Process.GetProcessById(pid); if (game.HasExited) { Stop(); return; } }
        catch (Exception) { Stop(); return; }

        using (game)
        {
            string bad = FindInjector();
            if (bad != null) { Cut("Odpalony jest program " + bad + ". Gra zostala zamknieta.", game); return; }

            string lib = ForeignModule();
            if (lib != null) { Cut("W grze jest obca biblioteka: " + lib + ". Gra zostala zamknieta.", game); return; }

            scanTick++;
            // Reszta co ~6 s.
            if (scanTick % 4 != 0) return;

            // A clean scan resets the counter, so Cut needs two deep scans in a row, about 6 s
            // apart, each finding a thread outside every module.
            threadHits = OutsideThread(modules) ? threadHits + 1 : 0;
            if (threadHits >= 2) { Cut("W grze dziala obcy kod. Gra zostala zamknieta.", game); return; }

            string extra = Vibe90Launcher.ForeignDuringPlay(gta, manifest);
            if (extra != null) { Cut("W folderze gry jest obcy plik: " + extra + ". Gra zostala zamknieta.", game); return; }
        }
    }

    static void Cut(string text, Process game)
    {
        // Stopping the timer first keeps further ticks from firing while the modal message box
        // pumps messages.
        if (timer != null) timer.Stop();
        // Each step has its own try, so a failed log write or kill does not block the warning or
        // the exit.
        try { Note(text); } catch (Exception) {}
        try { if (game != null && !game.HasExited) game.Kill(); } catch (Exception) {}
        try
        {
            // The form is shown again in case it was hidden, so the warning has a visible owner.
            if (owner != null) { owner.ShowInTaskbar = true; owner.Show(); }
            MessageBox.Show(owner, text, "ixbeno", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        catch (Exception) {}
        Application.Exit();
    }

    static void Stop()
    {
        if (timer != null) timer.Stop();
        Application.Exit();
    }

    static void Note(string text)
    {
        if (String.IsNullOrEmpty(gta)) return;
        string dir = Path.Combine(gta, "ixbeno");
        Directory.CreateDirectory(dir);
        // Appends one line per event, such as "14:03:22 text", to a log in a subfolder of the game
        // directory. If the game directory is empty, nothing is written.
        File.AppendAllText(Path.Combine(dir, "watch.log"), DateTime.Now.ToString("HH:mm:ss") + " " + text + "\r\n");
    }

    /// <summary>
    /// ProcessName has no ".exe" extension. Two names match as substrings, so
    /// "CheatEngine-x86_64-SSE4" is caught, while every other listed name must match exactly after
    /// lowercasing.
    /// </summary>
    static bool IsBlockedName(string name)
    {
        if (String.IsNullOrEmpty(name)) return false;
        string low = name.ToLowerInvariant();
        if (low.IndexOf("cheatengine") >= 0 || low.IndexOf("s0beit") >= 0) return true;
        for (int i = 0; i < Blocked.Length; i++) if (low == Blocked[i]) return true;
        return false;
    }

    // Biblioteka spoza folderu gry i spoza systemu.
    static string ForeignModule()
    {
        // Asking for both flags lists both the 32-bit and the 64-bit modules of the game.
        IntPtr snap = CreateToolhelp32Snapshot(SnapModule | SnapModule32, (uint)pid);
        if (snap == new IntPtr(-1)) return null;
        modules.Clear();
        ModuleRow row = new ModuleRow();
        // The snapshot API requires dwSize to be set before the first call.
        row.dwSize = (uint)Marshal.SizeOf(typeof(ModuleRow));
        string found = null;
        if (Module32First(snap, ref row))
            do
            {
                // Every module's range is recorded, even after a foreign one is found, so
                // OutsideThread still gets the full list. Only the first foreign module is
                // reported.
                ModRange range = new ModRange();
                range.Base = row.modBaseAddr.ToInt64();
                range.End = range.Base + row.modBaseSize;
                modules.Add(range);
                if (found == null && !AllowedModule(row.szExePath, row.szModule))
                    found = String.IsNullOrEmpty(row.szModule) ? row.szExePath : row.szModule;
            } while (Module32Next(snap, ref row));
        CloseHandle(snap);
        return found;
    }

    static bool AllowedModule(string path, string moduleName)
    {
        // A module whose path is empty or cannot be resolved counts as allowed.
        if (String.IsNullOrEmpty(path)) return true;
        string full; try { full = Path.GetFullPath(path); } catch (Exception) { return true; }
        string low = full.ToLowerInvariant();
        string win = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        if (!String.IsNullOrEmpty(win) && low.StartsWith(win.ToLowerInvariant())) return true;
        // Sterowniki karty, nakładki, komunikatory, antywirusy i nagrywarki.
        if (low.IndexOf("nvidia") >= 0 || low.IndexOf("nvcontainer") >= 0 || low.IndexOf("\\amd\\") >= 0
            || low.IndexOf("\\ati technologies\\") >= 0 || low.IndexOf("\\intel\\") >= 0
            || low.IndexOf("discord") >= 0 || low.IndexOf("\\steam\\") >= 0 || low.IndexOf("\\valve\\") >= 0
            || low.IndexOf("rivatuner") >= 0 || low.IndexOf("rtss") >= 0 || low.IndexOf("afterburner") >= 0
            || low.IndexOf("avast") >= 0 || low.IndexOf("kaspersky") >= 0 || low.IndexOf("eset") >= 0
            || low.IndexOf("bitdefender") >= 0 || low.IndexOf("malwarebytes") >= 0
            || low.IndexOf("\\microsoft\\") >= 0 || low.IndexOf("windowsapps") >= 0
            || low.IndexOf("medal") >= 0 || low.IndexOf("obs-studio") >= 0 || low.IndexOf("streamlabs") >= 0) return true;
        if (String.IsNullOrEmpty(gta)) return false;
        // The trailing backslash makes "C:\Games\GTA" reject "C:\Games\GTA2\x.dll", which a bare
        // prefix test would accept.
        string root; try { root = Path.GetFullPath(gta).TrimEnd('\\') + "\\"; } catch (Exception) { return false; }
        if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return false;
        return true;
    }

    /// <summary>
    /// End is exclusive: it is Base plus the module size.
    /// </summary>
    struct ModRange { public long Base; public long End; }

    struct ThreadRow
    {
        public uint dwSize;
        public uint cntUsage;
        public uint th32ThreadID;
        public uint th32OwnerProcessID;
        public int tpBasePri;
        public int tpDeltaPri;
        public uint dwFlags;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern IntPtr CreateToolhelp32Snapshot(uint flags, uint processId);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    static extern bool Module32First(IntPtr snap, ref ModuleRow row);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    static extern bool Module32Next(IntPtr snap, ref ModuleRow row);
    /// <summary>
    /// Mirrors the native module entry. The 256- and 260-character buffers match the fixed-size
    /// name and path fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct ModuleRow
    {
        public uint dwSize;
        public uint th32ModuleID;
        public uint th32ProcessID;
        public uint GlblcntUsage;
        public uint ProccntUsage;
        public IntPtr modBaseAddr;
        public uint modBaseSize;
        public IntPtr hModule;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szModule;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szExePath;
    }
    const uint SnapModule = 0x00000008;
    const uint SnapModule32 = 0x00000010;
    const uint SnapThread = 0x00000004;
    const uint ThreadQuery = 0x0040;
    const int ThreadStartAddress = 9;
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    static extern bool Thread32First(IntPtr snap, ref ThreadRow row);
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    static extern bool Thread32Next(IntPtr snap, ref ThreadRow row);
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern IntPtr OpenThread(uint access, bool inherit, uint threadId);
    [DllImport("ntdll.dll")]
    static extern int NtQueryInformationThread(IntPtr thread, int infoClass, out IntPtr start, int size, out int returned);
    [DllImport("kernel32.dll")]
    static extern bool CloseHandle(IntPtr handle);

    // Wątek gry, którego adres startowy nie leży w żadnym z podanych zakresów modułów.
    static bool OutsideThread(List<ModRange> ranges)
    {
        // A thread snapshot covers every process, so the process id passed here is ignored and
        // owners are filtered below.
        IntPtr snap = CreateToolhelp32Snapshot(SnapThread, 0);
        if (snap == new IntPtr(-1)) return false;
        ThreadRow row = new ThreadRow();
        row.dwSize = (uint)Marshal.SizeOf(typeof(ThreadRow));
        bool bad = false;
        if (Thread32First(snap, ref row))
            do
            {
                if (row.th32OwnerProcessID != (uint)pid) continue;
                IntPtr handle = OpenThread(ThreadQuery, false, row.th32ThreadID);
                if (handle == IntPtr.Zero) continue;
                IntPtr start; int got;
                // The start address is read into a pointer-sized value. The handle is closed
                // before the status is checked, so a failed query does not leak it.
                int st = NtQueryInformationThread(handle, ThreadStartAddress, out start, IntPtr.Size, out got);
                CloseHandle(handle);
                // A nonzero status means the query failed; such threads are skipped, as are
                // threads whose start address is zero.
                if (st != 0) continue;
                long addr = start.ToInt64();
                if (addr == 0) continue;
                bool inside = false;
                for (int i = 0; i < ranges.Count; i++)
                    if (addr >= ranges[i].Base && addr < ranges[i].End) { inside = true; break; }
                // One thread starting outside every recorded module makes the whole scan positive,
                // so the loop stops there.
                if (!inside) { bad = true; break; }
            } while (Thread32Next(snap, ref row));
        CloseHandle(snap);
        return bad;
    }
}
