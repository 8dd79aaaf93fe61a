using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;
using Timer = System.Windows.Forms.Timer;

sealed class Vibe90Launcher : Form
{
    private const string LauncherBuild = "2026.10.07.1102";
    static readonly Color Ink = Color.FromArgb(9, 10, 13);
    static readonly Color Gold = Color.FromArgb(229, 169, 60);
    static readonly Color Paper = Color.FromArgb(229, 231, 235);
    static readonly Color Muted = Color.FromArgb(176, 168, 154);
    static readonly Color Panel = Color.FromArgb(18, 19, 24);
    static readonly Color OkGreen = Color.FromArgb(0, 255, 102);
    static readonly Color Bad = Color.FromArgb(255, 92, 82);

    readonly TextBox pathBox;
    readonly TextBox nickBox;
    readonly Label folderLabel;
    readonly Label nickLabel;
    readonly Label statusLabel;
    readonly Label detailLabel;
    readonly Label versionLabel;
    readonly Button browseButton;
    readonly SheenButton playButton;
    readonly Button closeButton;
    readonly Button checkButton;
    readonly Button repairButton;
    readonly GoldBar progress;
    readonly GoldRule rule;
    readonly StageRail rail;
    readonly Timer motion;
    readonly TextBox logBox;
    readonly Font displayFont;
    readonly Font bodyFont;
    readonly Font bodyBold;

    ClientManifest manifest;
    ClientManifest remoteManifest;
    string gtaDir;
    bool synced;
    bool foreignOffer;
    int busy;
    bool drag;
    bool elevateClean;
    Point dragAt;

    const string PublicManifestUrl = "https://ixbeno.example/client/manifest.json";
    const string LauncherLatestUrl = "https://ixbeno.example/client/launcher-latest.json";

    Vibe90Launcher(bool dropForeign)
    {
        displayFont = Display(42);
        bodyFont = Body(10, FontStyle.Regular);
        bodyBold = Body(11, FontStyle.Bold);

        Text = "ixbeno.example";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(1100, 700);
        BackColor = Ink;
        ForeColor = Paper;
        Font = bodyFont;
        DoubleBuffered = true;
        elevateClean = dropForeign;

        rail = new StageRail(displayFont, bodyFont, bodyBold);
        rail.Dock = DockStyle.Left;
        Controls.Add(rail);

        closeButton = MakeButton("×", false);
        closeButton.SetBounds(1044, 18, 40, 34);
        closeButton.Font = Display(16);
        closeButton.Click += delegate { Close(); };
        Controls.Add(closeButton);

        statusLabel = new Label();
        statusLabel.SetBounds(424, 52, 600, 96);
        statusLabel.ForeColor = Paper;
        statusLabel.BackColor = Ink;
        statusLabel.Font = Body(22, FontStyle.Bold);
        statusLabel.Text = "Szukam San Andreas...";
        Controls.Add(statusLabel);

        rule = new GoldRule();
        rule.SetBounds(424, 156, 600, 4);
        Controls.Add(rule);

        detailLabel = new Label();
        detailLabel.SetBounds(424, 172, 620, 24);
        detailLabel.ForeColor = Muted;
        detailLabel.BackColor = Ink;
        detailLabel.Font = bodyFont;
        detailLabel.AutoEllipsis = true;
        detailLabel.Text = "";
        Controls.Add(detailLabel);

        progress = new GoldBar();
        progress.SetBounds(424, 206, 620, 8);
        Controls.Add(progress);

        folderLabel = MakeLabel("FOLDER GRY", 424, 248);
        Controls.Add(folderLabel);

        pathBox = new TextBox();
        pathBox.SetBounds(424, 276, 456, 36);
        StyleField(pathBox);
        pathBox.Leave += delegate { CommitPath(); };
        Controls.Add(pathBox);

        browseButton = MakeButton("WSKAŻ", false);
        browseButton.SetBounds(892, 274, 152, 40);
        browseButton.Click += delegate { Browse(); };
        Controls.Add(browseButton);

        nickLabel = MakeLabel("NICK POSTACI", 424, 248);
        Controls.Add(nickLabel);

        nickBox = new TextBox();
        nickBox.SetBounds(424, 276, 420, 40);
        nickBox.MaxLength = 20;
        StyleField(nickBox);
        nickBox.Font = Body(16, FontStyle.Regular);
        nickBox.KeyDown += delegate(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                Play();
            }
        };
        Controls.Add(nickBox);

        playButton = new SheenButton();
        playButton.Text = "WEJDŹ";
        playButton.SetBounds(424, 352, 620, 92);
        playButton.Font = Display(28);
        playButton.Click += delegate { Play(); };
        Controls.Add(playButton);

        checkButton = MakeButton("SPRAWDŹ", false);
        checkButton.SetBounds(424, 508, 180, 42);
        checkButton.Visible = false;
        checkButton.Click += delegate { RunJob(false); };
        Controls.Add(checkButton);

        repairButton = MakeButton("NAPRAW", false);
        repairButton.SetBounds(424, 560, 220, 44);
        repairButton.Click += delegate
        {
            if (foreignOffer)
            {
                ConfirmRemoveForeign();
            }
            else
            {
                BeginAuto();
            }
        };
        Controls.Add(repairButton);

        logBox = new TextBox();
        logBox.SetBounds(424, 332, 620, 210);
        logBox.Multiline = true;
        logBox.ReadOnly = true;
        logBox.ScrollBars = ScrollBars.Vertical;
        logBox.BorderStyle = BorderStyle.FixedSingle;
        logBox.BackColor = Panel;
        logBox.ForeColor = Paper;
        logBox.Font = Body(9, FontStyle.Regular);
        Controls.Add(logBox);

        versionLabel = new Label();
        versionLabel.SetBounds(424, 656, 620, 28);
        versionLabel.ForeColor = Muted;
        versionLabel.BackColor = Ink;
        versionLabel.Font = Body(9.0f, FontStyle.Regular);
        versionLabel.Text = "Klient ixbeno  ·  " + LauncherBuild;
        Controls.Add(versionLabel);

        motion = new Timer();
        motion.Interval = 33;
        motion.Tick += delegate
        {
            if (rail != null && rail.Visible)
            {
                rail.Advance();
            }
            if (playButton != null && playButton.Visible)
            {
                playButton.Advance();
            }
            if (progress != null && progress.Visible)
            {
                progress.Advance();
            }
            if (rule != null && rule.Visible)
            {
                rule.Advance();
            }
        };
        motion.Start();
        FormClosed += delegate { motion.Stop(); };
        AcceptButton = playButton;

        ShowEnter(false);
        ShowFolder(false);
        ShowRepair(false);
        Load += delegate { Boot(); };
    }

    private void SetPhase(int next)
    {
        if (rail != null)
        {
            rail.SetPhase(next);
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Ink);
        using (Pen cut = new Pen(Gold))
        {
            g.DrawLine(cut, 380, 0, 380, Height);
        }
        using (Pen frame = new Pen(Color.FromArgb(56, Gold)))
        {
            g.DrawRectangle(frame, 0, 0, Width - 1, Height - 1);
        }
        using (Pen inner = new Pen(Color.FromArgb(42, Gold)))
        {
            g.DrawRectangle(inner, 408, 36, 668, 600);
        }
        using (SolidBrush glow = new SolidBrush(Color.FromArgb(48, 168, 64, 16)))
        {
            g.FillEllipse(glow, Width - 460, -160, 560, 320);
        }
        using (SolidBrush glow2 = new SolidBrush(Color.FromArgb(22, Gold)))
        {
            g.FillEllipse(glow2, Width - 280, -110, 360, 220);
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left && e.Y < 56)
        {
            drag = true;
            dragAt = e.Location;
        }
        base.OnMouseDown(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (drag)
        {
            Location = new Point(Location.X + e.X - dragAt.X, Location.Y + e.Y - dragAt.Y);
        }
        base.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        drag = false;
        base.OnMouseUp(e);
    }

    void ShowFolder(bool on)
    {
        folderLabel.Visible = on;
        pathBox.Visible = on;
        browseButton.Visible = on;
        if (on)
        {
            progress.Visible = false;
            detailLabel.Visible = false;
            SetPhase(0);
        }
    }

    void ShowEnter(bool on)
    {
        nickLabel.Visible = on;
        nickBox.Visible = on;
        playButton.Visible = on;
        if (on)
        {
            progress.Visible = true;
            detailLabel.Visible = true;
            SetPhase(2);
        }
    }

    void ShowRepair(bool on)
    {
        checkButton.Visible = false;
        repairButton.Visible = on;
        logBox.Visible = on;
        if (on)
        {
            nickLabel.Visible = false;
            nickBox.Visible = false;
            playButton.Visible = false;
            progress.Visible = true;
            SetPhase(3);
        }
    }

    void Boot()
    {
        EnableTls();

        string exeDir = AppDomain.CurrentDomain.BaseDirectory;
        ClientManifest local = EmbeddedManifest();
        if (local == null)
        {
            local = TryLoadLocalManifest(exeDir);
        }
        if (local != null)
        {
            manifest = local;
            ContinueBoot(exeDir);
        }
        else
        {
            SetStatus("Łączę z ixbeno.example...", true);
        }

        Thread boot = new Thread(delegate()
        {
            if (TrySelfUpdate())
            {
                return;
            }
            string error = "";
            ClientManifest remote = FetchPublicManifest(out error);
            Ui(delegate()
            {
                if (remote != null)
                {
                    manifest = remote;
                    ContinueBoot(exeDir);
                }
                else if (manifest == null)
                {
                    SetStatus("Nie mogę połączyć się z ixbeno.example. Sprawdź internet i uruchom instalator jeszcze raz.", false);
                    if (!string.IsNullOrEmpty(error))
                    {
                        Log(error);
                    }
                    ShowRepair(true);
                    repairButton.Text = "SPRAWDŹ";
                }
            });
        });
        boot.IsBackground = true;
        boot.Start();
    }

    private void ContinueBoot(string exeDir)
    {
        Settings previous = ReadSettings(exeDir);

        string savedNick = previous.nick;
        if (string.IsNullOrEmpty(savedNick))
        {
            savedNick = SampNick();
        }
        if (!string.IsNullOrEmpty(savedNick))
        {
            nickBox.Text = savedNick;
        }

        string banner = "Klient ixbeno  ·  " + LauncherBuild;
        if (manifest != null && !string.IsNullOrEmpty(manifest.version))
        {
            banner = banner + "  ·  klient " + manifest.version;
        }
        versionLabel.Text = banner;

        string found = FindGta(exeDir, previous);
        if (found != null)
        {
            pathBox.Text = found;
            ApplyGta(found, false);
        }
        else
        {
            ShowFolder(true);
            SetStatus("Wskaż folder GTA San Andreas. Instalator wgra tam klienta.", false);
        }
    }

    void BeginAuto()
    {
        if (Interlocked.CompareExchange(ref busy, 1, 0) != 0)
        {
            return;
        }
        if (string.IsNullOrEmpty(gtaDir) || !LooksLikeGta(gtaDir))
        {
            Interlocked.Exchange(ref busy, 0);
            ShowFolder(true);
            SetStatus("Wskaż folder GTA San Andreas. Instalator wgra tam klienta.", false);
            return;
        }

        foreignOffer = false;
        ShowFolder(false);
        ShowEnter(false);
        ShowRepair(false);
        progress.Visible = true;
        detailLabel.Visible = true;
        detailLabel.Text = "";
        SetPhase(1);
        SetStatus("Sprawdzam pliki klienta...", true);
        progress.Value = 0;
        Thread auto = new Thread(AutoBody);
        auto.IsBackground = true;
        auto.Start();
    }

    private void AutoBody()
    {
        try
        {
            ClientManifest source = FetchRemote();
            if (source == null)
            {
                JobResult blind = new JobResult();
                blind.failed = 1;
                blind.lines.Add("blad  brak polaczenia z ixbeno.example");
                Ui(delegate() { FinishAuto(null, blind, false, false); });
                return;
            }

            JobResult check = Verify(gtaDir, source);
            bool updated = check.missing + check.mismatch > 0;
            if (updated)
            {
                Ui(delegate() { SetStatus("Instaluję klienta " + source.version + "...", true); });
                check = Repair(gtaDir, source);
            }

            Ui(delegate() { FinishAuto(source, check, updated, true); });
        }
        catch (Exception ex)
        {
            Ui(delegate()
            {
                SetStatus("Nie udało się sprawdzić klienta.", false);
                synced = false;
                Log(ex.Message);
                ShowRepair(true);
                repairButton.Text = "SPRAWDŹ";
                EndJob();
            });
        }
    }

    void FinishAuto(ClientManifest source, JobResult outcome, bool didUpdate, bool remoteSeen)
    {
        synced = false;
        foreignOffer = false;
        progress.Value = progress.Maximum > 0 ? progress.Maximum : 0;
        int problems = outcome.missing + outcome.mismatch + outcome.failed + outcome.foreign;

        if (source != null && outcome.failed == 0 && !string.IsNullOrEmpty(gtaDir))
        {
            manifest = source;
            try { InstallSelf(gtaDir); } catch (Exception ex) { Log(ex.Message); }
        }

        string nativeError;
        bool native = IsSampDll(gtaDir, out nativeError);

        if (remoteSeen && source != null && outcome.foreign > 0)
        {
            foreach (string row in outcome.lines)
            {
                if (row.StartsWith("blad"))
                {
                    Log(row);
                }
            }
            EndJob();
            if (elevateClean)
            {
                elevateClean = false;
                foreignTargets = outcome.foreignPaths;
                foreignOffer = foreignTargets != null && foreignTargets.Count > 0;
                if (foreignOffer)
                {
                    DeleteForeignAndRecheck();
                    return;
                }
            }
            RefuseLaunch(outcome.foreignPaths, outcome.foreignPaths, true);
            return;
        }

        if (!remoteSeen || source == null)
        {
            SetStatus("Brak połączenia z ixbeno.example. Instalacja jest wstrzymana.", false);
            ShowRepair(true);
            repairButton.Text = "SPRAWDŹ";
        }
        else if (problems == 0 && native)
        {
            if (source.server == null || string.IsNullOrEmpty(source.server.password))
            {
                SetStatus("Serwer nie podał hasła wejścia. Wejście zablokowane.", false);
                ShowRepair(true);
                repairButton.Text = "SPRAWDŹ";
            }
            else
            {
                synced = true;
                foreignOffer = false;
                manifest = source;
                SetStatus("Klient " + source.version + " jest zainstalowany. Wejdź do miasta.", true);
                detailLabel.Text = gtaDir;
                ShowEnter(true);
                nickBox.Focus();
            }
        }
        else
        {
            SetStatus(native ? "Aktualizacja nie doszła do końca. Wejście zablokowane." : nativeError, false);
            foreach (string row in outcome.lines)
            {
                if (row.StartsWith("blad"))
                {
                    Log(row);
                }
            }
            ShowFolder(true);
            ShowRepair(true);
            repairButton.Text = "SPRAWDŹ";
        }
        EndJob();
    }

    bool TrySelfUpdate()
    {
        try
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            LauncherRelease release = json.Deserialize<LauncherRelease>(HttpGet(LauncherLatestUrl, 8000));
            if (release == null || string.IsNullOrEmpty(release.build) || string.IsNullOrEmpty(release.sha256))
            {
                return false;
            }
            if (string.Compare(release.build, LauncherBuild, StringComparison.Ordinal) <= 0)
            {
                return false;
            }
            if (!SafeSetupName(release.file))
            {
                return false;
            }

            Ui(delegate() { SetStatus("Pobieram nowy launcher " + release.build + "...", true); });

            string dir = Path.Combine(Path.GetTempPath(), "ixbeno-update");
            Directory.CreateDirectory(dir);
            string setup = Path.Combine(dir, release.file);
            string temp = setup + ".part";
            if (!Download("https://ixbeno.example/client/" + release.file, temp))
            {
                return false;
            }
            FileInfo got = new FileInfo(temp);
            if (release.size > 0 && got.Length != release.size)
            {
                File.Delete(temp);
                return false;
            }
            if (!Sha256(temp).Equals(release.sha256, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(temp);
                return false;
            }
            if (File.Exists(setup)) { File.Delete(setup); }
            File.Move(temp, setup);

            string target = Application.ExecutablePath;
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = setup;
            info.Arguments = "--replace \"" + target.Replace("\"", "") + "\"";
            info.UseShellExecute = true;
            Process.Start(info);
            Ui(delegate() { Application.Exit(); });
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    static bool SafeSetupName(string name)
    {
        if (string.IsNullOrEmpty(name) || name.Length > 64)
        {
            return false;
        }
        if (!name.StartsWith("Vibe90Setup-", StringComparison.Ordinal))
        {
            return false;
        }
        if (!name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        for (int i = "Vibe90Setup-".Length; i < name.Length - 4; i++)
        {
            char c = name[i];
            if (!(c >= '0' && c <= '9') && !(c >= 'a' && c <= 'z') && !(c >= 'A' && c <= 'Z'))
            {
                return false;
            }
        }
        return true;
    }

    static void TryReplaceSelf(string target)
    {
        if (string.IsNullOrEmpty(target))
        {
            return;
        }
        string name = Path.GetFileName(target);
        if (name.IndexOf("Ixbeno", StringComparison.OrdinalIgnoreCase) < 0)
        {
            return;
        }
        string self = Application.ExecutablePath;
        if (SamePath(self, target))
        {
            return;
        }
        for (int wait = 0; wait < 25; wait++)
        {
            try
            {
                File.Copy(self, target, true);
                return;
            }
            catch (Exception)
            {
                Thread.Sleep(200);
            }
        }
    }

    static void EnableTls()
    {
        try
        {
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls |
                SecurityProtocolType.Tls11 |
                SecurityProtocolType.Tls12;
        }
        catch (Exception)
        {
        }
        ServicePointManager.Expect100Continue = false;
    }

    static ClientManifest ParseManifest(string body)
    {
        if (string.IsNullOrEmpty(body) || body.Trim().Length == 0)
        {
            return null;
        }
        JavaScriptSerializer json = new JavaScriptSerializer();
        json.MaxJsonLength = int.MaxValue;
        ClientManifest loaded = json.Deserialize<ClientManifest>(body);
        if (loaded == null || loaded.files == null || loaded.files.Count == 0 || string.IsNullOrEmpty(loaded.version))
        {
            return null;
        }
        if (string.IsNullOrEmpty(loaded.baseUrl) || loaded.baseUrl.Trim().Length == 0)
        {
            loaded.baseUrl = "https://ixbeno.example/client";
        }
        return loaded;
    }

    static ClientManifest EmbeddedManifest()
    {
        try
        {
            Assembly self = Assembly.GetExecutingAssembly();
            Stream stream = self.GetManifestResourceStream("Ixbeno.manifest");
            if (stream == null)
            {
                return null;
            }
            using (stream)
            using (StreamReader reader = new StreamReader(stream))
            {
                return ParseManifest(reader.ReadToEnd());
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    ClientManifest FetchPublicManifest(out string error)
    {
        error = "";
        try
        {
            return ParseManifest(HttpGet(PublicManifestUrl, 8000));
        }
        catch (Exception ex)
        {
            error = ex.GetType().Name + ": " + ex.Message;
            return null;
        }
    }

    ClientManifest FetchRemote()
    {
        if (manifest == null || string.IsNullOrEmpty(manifest.baseUrl) || manifest.baseUrl.Trim().Length == 0)
        {
            string err;
            ClientManifest live = FetchPublicManifest(out err);
            if (live != null)
            {
                return live;
            }
            return EmbeddedManifest();
        }

        try
        {
            string url = manifest.baseUrl.TrimEnd('/') + "/manifest.json";
            ClientManifest loaded = ParseManifest(HttpGet(url, 8000));
            if (loaded != null)
            {
                return loaded;
            }
        }
        catch (Exception)
        {
        }
        ClientManifest embedded = EmbeddedManifest();
        return embedded != null ? embedded : manifest;
    }

    void CommitPath()
    {
        string path = pathBox.Text.Trim();
        if (path.Length == 0)
        {
            return;
        }
        if (!LooksLikeGta(path))
        {
            SetStatus("W tym folderze nie ma gta_sa.exe.", false);
            return;
        }
        if (!string.IsNullOrEmpty(gtaDir) && SamePath(path, gtaDir))
        {
            return;
        }
        ApplyGta(path, true);
    }

    void Browse()
    {
        FolderBrowserDialog dialog = new FolderBrowserDialog();
        dialog.Description = "Wskaż folder GTA San Andreas";
        dialog.ShowNewFolderButton = false;
        if (!string.IsNullOrEmpty(gtaDir) && Directory.Exists(gtaDir))
        {
            dialog.SelectedPath = gtaDir;
        }
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }
        pathBox.Text = dialog.SelectedPath;
        ApplyGta(dialog.SelectedPath, true);
    }

    private void ApplyGta(string dir, bool save)
    {
        gtaDir = Path.GetFullPath(dir);
        pathBox.Text = gtaDir;
        if (save) { SaveSettings(); }
        Log(gtaDir);
        BeginAuto();
    }

    void Play()
    {
        if (Interlocked.CompareExchange(ref busy, 0, 0) != 0)
        {
            return;
        }
        if (!synced)
        {
            SetStatus("Aktualizacja z ixbeno.example jest wymagana. Bez niej nie wejdziesz na serwer.", false);
            return;
        }
        CommitPath();
        if (string.IsNullOrEmpty(gtaDir) || !LooksLikeGta(gtaDir))
        {
            SetStatus("Najpierw wskaż folder GTA San Andreas.", false);
            return;
        }
        string nick = nickBox.Text.Trim();
        if (!ValidNick(nick))
        {
            SetStatus("Nick: 3–20 znaków, litery, cyfry i _ [ ] ( ) $ @ . =", false);
            nickBox.Focus();
            return;
        }
        string detail;
        if (!IsSampDll(gtaDir, out detail))
        {
            SetStatus(detail, false);
            return;
        }

        int problems = CountCriticalProblems(gtaDir, manifest, true);
        List<string> blocked = new List<string>();
        List<string> removable = new List<string>();
        CollectForeign(gtaDir, manifest, blocked, removable);
        if (problems > 0 || blocked.Count > 0)
        {
            synced = false;
            if (blocked.Count > 0)
            {
                RefuseLaunch(blocked, removable, true);
            }
            else
            {
                SetStatus("Pliki klienta są niekompletne. Kliknij SPRAWDŹ.", false);
                ShowRepair(true);
                repairButton.Text = "SPRAWDŹ";
            }
            return;
        }
        if (Process.GetProcessesByName("gta_sa").Length > 0)
        {
            SetStatus("Gra już jest włączona.", false);
            return;
        }
        string injector = CheatWatch.FindInjector();
        if (injector != null)
        {
            SetStatus("Zamknij program: " + injector + ". Z nim gra nie wystartuje.", false);
            return;
        }
        ServerInfo server = manifest.server;
        if (server == null || string.IsNullOrEmpty(server.host) || server.port <= 0)
        {
            SetStatus("Brak adresu serwera.", false);
            return;
        }
        if (string.IsNullOrEmpty(server.password))
        {
            SetStatus("Serwer nie podał hasła wejścia. Wejście zablokowane.", false);
            return;
        }

        try
        {
            InstallSelf(gtaDir);
            BrandFiles(gtaDir);
            WriteLaunchStamp(gtaDir);
            SaveSettings();
            string args = "-c -n " + nick + " -h " + server.host + " -p " + server.port;
            args = args + " -z " + server.password;

            SetStatus("Uruchamiam grę...", true);
            statusLabel.Refresh();
            string started = GameStart.Launch(gtaDir, args, false);
            if (started != null)
            {
                SetStatus(started, false);
                Log(started);
                return;
            }
            Log("Start: " + nick + " → " + server.host + ":" + server.port);
            Hide();
            ShowInTaskbar = false;
            CheatWatch.Begin(this, GameStart.LastPid, gtaDir, manifest);
        }
        catch (Exception ex)
        {
            SetStatus("Nie udało się uruchomić gry.", false);
            Log(ex.Message);
        }
    }

    void RunJob(bool repair)
    {
        if (Interlocked.CompareExchange(ref busy, 1, 0) != 0)
        {
            return;
        }
        CommitPath();
        if (string.IsNullOrEmpty(gtaDir) || !LooksLikeGta(gtaDir))
        {
            Interlocked.Exchange(ref busy, 0);
            SetStatus("Najpierw wskaż folder GTA San Andreas.", false);
            return;
        }

        ClientManifest source = manifest;
        if (repair && remoteManifest != null && remoteManifest.version != manifest.version)
        {
            source = remoteManifest;
        }
        playButton.Enabled = false;
        checkButton.Enabled = false;
        repairButton.Enabled = false;
        progress.Value = 0;
        SetStatus(repair ? "Aktualizuję pliki klienta..." : "Sprawdzam pliki...", true);

        Thread job = new Thread(delegate()
        {
            try
            {
                JobResult result = repair ? Repair(gtaDir, source) : Verify(gtaDir, source);
                Ui(delegate() { FinishJob(repair, source, result); });
            }
            catch (Exception ex)
            {
                Ui(delegate()
                {
                    SetStatus("Operacja przerwana.", false);
                    Log(ex.Message);
                    EndJob();
                });
            }
        });
        job.IsBackground = true;
        job.Start();
    }

    void FinishJob(bool repair, ClientManifest source, JobResult result)
    {
        progress.Value = progress.Maximum > 0 ? progress.Maximum : 0;
        foreach (string row in result.lines)
        {
            Log(row);
        }

        if (repair && result.failed == 0)
        {
            manifest = source;
            remoteManifest = null;
            repairButton.Text = "NAPRAW";
            try
            {
                InstallSelf(gtaDir);
                WriteManifest(Path.Combine(gtaDir, "ixbeno", "manifest.json"), source);
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        int left = result.missing + result.mismatch + result.failed + result.foreign;
        string nativeError = "";
        synced = false;
        if (result.foreign > 0)
        {
            EndJob();
            RefuseLaunch(result.foreignPaths, result.foreignPaths, false);
            return;
        }
        if (left == 0 && IsSampDll(gtaDir, out nativeError))
        {
            SetStatus("Pliki sa na miejscu. Potwierdzam je z ixbeno.example...", true);
            EndJob();
            BeginAuto();
            return;
        }
        if (left == 0)
        {
            SetStatus(nativeError, false);
        }
        else if (repair)
        {
            SetStatus("Klient Ixbeno jest niekompletny.", false);
        }
        else
        {
            SetStatus("Klient Ixbeno jest niekompletny. Kliknij NAPRAW.", false);
        }
        EndJob();
    }

    void EndJob()
    {
        playButton.Enabled = true;
        checkButton.Enabled = true;
        repairButton.Enabled = true;
        Interlocked.Exchange(ref busy, 0);
    }

    JobResult Verify(string gta, ClientManifest source)
    {
        JobResult result = new JobResult();
        List<ClientFile> files = source.files ?? new List<ClientFile>();
        Ui(delegate()
        {
            progress.Maximum = Math.Max(1, files.Count);
            progress.Value = 0;
        });
        for (int i = 0; i < files.Count; i++)
        {
            ClientFile entry = files[i];
            string full = ToFull(gta, entry.path);
            string problem = Describe(full, entry, true);
            if (problem == null)
            {
                result.ok++;
            }
            else if (problem == "brak")
            {
                result.missing++;
                result.lines.Add("brak  " + entry.path);
            }
            else
            {
                result.mismatch++;
                result.lines.Add("inny  " + entry.path);
            }
            int step = i + 1;
            if (step == files.Count || step % 8 == 0)
            {
                string shown = entry.path;
                Ui(delegate()
                {
                    progress.Value = Math.Min(progress.Maximum, step);
                    detailLabel.Text = shown;
                });
            }
        }
        AttachForeign(gta, source, result);
        return result;
    }

    JobResult Repair(string gta, ClientManifest source)
    {
        JobResult result = new JobResult();
        List<ClientFile> files = source.files ?? new List<ClientFile>();
        string payload = FindPayload(AppDomain.CurrentDomain.BaseDirectory);
        Ui(delegate()
        {
            progress.Maximum = Math.Max(1, files.Count);
            progress.Value = 0;
        });
        for (int i = 0; i < files.Count; i++)
        {
            ClientFile entry = files[i];
            string full = ToFull(gta, entry.path);
            string problem = Describe(full, entry, true);
            if (problem == null)
            {
                result.ok++;
            }
            else if (Restore(gta, entry, payload, source.baseUrl))
            {
                result.updated++;
                result.lines.Add("ok    " + entry.path);
            }
            else
            {
                result.failed++;
                result.lines.Add("blad  " + entry.path);
            }

            int step = i + 1;
            string shown = entry.path;
            Ui(delegate()
            {
                progress.Value = Math.Min(progress.Maximum, step);
                if (problem != null)
                {
                    detailLabel.Text = shown;
                }
            });
        }
        AttachForeign(gta, source, result);
        return result;
    }

    static bool Restore(string gta, ClientFile file, string payload, string baseUrl)
    {
        string dest = ToFull(gta, file.path);
        string temp = dest + ".part";
        if (!InsideRoot(gta, dest))
        {
            return false;
        }
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(dest));

            if (!string.IsNullOrEmpty(payload))
            {
                string copy = ToFull(payload, file.path);
                if (File.Exists(copy) && Describe(copy, file, true) == null)
                {
                    File.Copy(copy, temp, true);
                    return CommitTemp(temp, dest, file);
                }
            }

            if (!string.IsNullOrEmpty(baseUrl))
            {
                string source = baseUrl.TrimEnd('/') + "/" + file.path.Replace('\\', '/');
                if (Download(source, temp) && Describe(temp, file, true) == null)
                {
                    return CommitTemp(temp, dest, file);
                }
            }
        }
        catch (Exception)
        {
        }

        try
        {
            if (File.Exists(temp))
            {
                File.Delete(temp);
            }
        }
        catch (Exception)
        {
        }
        return false;
    }

    static bool InsideRoot(string root, string full)
    {
        try
        {
            return IsInside(Path.GetFullPath(root), Path.GetFullPath(full));
        }
        catch (Exception)
        {
            return false;
        }
    }

    static bool CommitTemp(string temp, string dest, ClientFile file)
    {
        if (Describe(temp, file, true) != null)
        {
            return false;
        }
        if (File.Exists(dest))
        {
            File.Delete(dest);
        }
        File.Move(temp, dest);
        return true;
    }

    static bool Download(string url, string dest)
    {
        EnableTls();
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Timeout = 20000;
        request.ReadWriteTimeout = 120000;
        request.UserAgent = "Vibe90Launcher/1";
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return false;
            }
            using (Stream stream = response.GetResponseStream())
            using (FileStream file = File.Create(dest))
            {
                byte[] buffer = new byte[65536];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, read);
                }
            }
        }
        return true;
    }

    void InstallSelf(string gta)
    {
        string self = Application.ExecutablePath;
        string clean = Path.Combine(gta, "Ixbeno.exe");
        Directory.CreateDirectory(Path.Combine(gta, "ixbeno"));
        if (!SamePath(self, clean))
        {
            File.Copy(self, clean, true);
        }
        if (manifest != null)
        {
            WriteManifest(Path.Combine(gta, "ixbeno", "manifest.json"), manifest);
        }
        CreateDesktopShortcut(clean, gta);

        string payload = FindPayload(AppDomain.CurrentDomain.BaseDirectory);
        if (payload != null)
        {
            string target = Path.Combine(gta, "ixbeno", "payload");
            if (!SamePath(payload, target))
            {
                CopyTree(payload, target);
            }
        }
        BrandFiles(gta);
    }

    static void CreateDesktopShortcut(string exe, string workDir)
    {
        try
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (string.IsNullOrEmpty(desktop))
            {
                return;
            }
            string lnk = Path.Combine(desktop, "ixbeno.lnk");
            Type shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType == null)
            {
                return;
            }
            object shell = Activator.CreateInstance(shellType);
            object link = shellType.InvokeMember(
                "CreateShortcut",
                BindingFlags.InvokeMethod,
                null,
                shell,
                new object[] { lnk });
            Type linkType = link.GetType();
            linkType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { exe });
            linkType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { workDir });
            linkType.InvokeMember("Description", BindingFlags.SetProperty, null, link, new object[] { "ixbeno.example" });
            linkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
        }
        catch (Exception)
        {
        }
    }

    static void WriteLaunchStamp(string gta)
    {
        string assets = Path.Combine(gta, "cef", "assets");
        Directory.CreateDirectory(assets);
        int ut = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        string body = LauncherBuild + " " + ut.ToString();
        string file = body + " " + LaunchMix(body).ToString();
        File.WriteAllText(Path.Combine(assets, "launcher.json"), file, new UTF8Encoding(false));
    }

    static int LaunchMix(string body)
    {
        int n = 94469776;
        for (int i = 0; i < body.Length; i++)
        {
            n = n * 33 + (int)body[i];
        }
        return n & int.MaxValue;
    }

    static void BrandFiles(string gta)
    {
        string dll = Path.Combine(gta, "samp.dll");
        if (File.Exists(dll))
        {
            PatchMark(dll);
        }

        MoveBrand(gta, "samp.saa", "vibe.saa");
        MoveBrand(gta, "sampgui.png", "vibegui.png");
        MoveBrand(gta, "sampaux3.ttf", "vibeaux3.ttf");
        File.WriteAllText(Path.Combine(gta, "vibe.sig"), "IXBENO");
        string state = Path.Combine(gta, "ixbeno");
        Directory.CreateDirectory(state);
        string binds = Path.Combine(state, "binds.json");
        if (!File.Exists(binds))
        {
            File.WriteAllText(binds,
                "{\"binds\":[" +
                "{\"vk\":113,\"command\":\"/karta\"}," +
                "{\"vk\":114,\"command\":\"/anims\"}," +
                "{\"vk\":115,\"command\":\"/bind\"}]}");
        }
        string cef = Path.Combine(gta, "cef", "assets");
        if (Directory.Exists(cef))
        {
            File.Copy(binds, Path.Combine(cef, "binds.json"), true);
        }
    }

    static void MoveBrand(string gta, string fromName, string toName)
    {
        string from = Path.Combine(gta, fromName);
        string to = Path.Combine(gta, toName);
        if (!File.Exists(from))
        {
            return;
        }
        if (File.Exists(to))
        {
            File.Delete(from);
        }
        else
        {
            File.Move(from, to);
        }
    }

    static void PatchMark(string dll)
    {
        byte[] bytes = File.ReadAllBytes(dll);
        bool changed = false;
        if (ReplaceAscii(bytes, "samp.saa", "vibe.saa"))
        {
            changed = true;
        }
        if (ReplaceAscii(bytes, "sampgui.png", "vibegui.png"))
        {
            changed = true;
        }
        if (ReplaceAscii(bytes, "sampaux3.ttf", "vibeaux3.ttf"))
        {
            changed = true;
        }
        if (changed)
        {
            File.WriteAllBytes(dll, bytes);
        }
    }

    static bool ReplaceAscii(byte[] bytes, string from, string to)
    {
        byte[] a = Encoding.ASCII.GetBytes(from);
        byte[] b = Encoding.ASCII.GetBytes(to);
        bool done = false;
        for (int i = 0; i + a.Length < bytes.Length; i++)
        {
            if (bytes[i + a.Length] != 0)
            {
                continue;
            }
            if (i > 0 && bytes[i - 1] != 0)
            {
                continue;
            }
            bool same = true;
            for (int x = 0; x < a.Length; x++)
            {
                if (bytes[i + x] != a[x])
                {
                    same = false;
                    break;
                }
            }
            if (!same)
            {
                continue;
            }
            for (int x = 0; x < b.Length; x++)
            {
                bytes[i + x] = b[x];
            }
            done = true;
        }
        return done;
    }

    void SaveSettings()
    {
        Settings settings = new Settings();
        settings.nick = nickBox.Text.Trim();
        settings.gta = gtaDir;
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string dir = Path.Combine(appData, "Ixbeno");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "settings.json"), new JavaScriptSerializer().Serialize(settings));
        if (!string.IsNullOrEmpty(gtaDir))
        {
            Directory.CreateDirectory(Path.Combine(gtaDir, "ixbeno"));
            File.WriteAllText(Path.Combine(gtaDir, "ixbeno", "settings.json"), new JavaScriptSerializer().Serialize(settings));
        }
    }

    void SetStatus(string text, bool good)
    {
        statusLabel.Text = text;
        bool busy = text.IndexOf("Sprawdzam") >= 0 || text.IndexOf("Pobieram") >= 0 || text.IndexOf("Naprawiam") >= 0 ||
            text.IndexOf("Szukam") >= 0 || text.IndexOf("Uruchamiam") >= 0 || text.IndexOf("Aktualizuj") >= 0 ||
            text.IndexOf("Instal") >= 0 || text.IndexOf("Przygotow") >= 0 || text.IndexOf("Usuwam") >= 0 ||
            text.IndexOf("Łącz") >= 0;
        statusLabel.ForeColor = busy ? Gold : good ? OkGreen : Bad;
    }

    void Log(string line)
    {
        if (logBox.Text.Length > 0)
        {
            logBox.AppendText(Environment.NewLine);
        }
        logBox.AppendText(line);
    }

    void Ui(MethodInvoker action)
    {
        if (IsDisposed)
        {
            return;
        }
        if (InvokeRequired)
        {
            BeginInvoke(action);
        }
        else
        {
            action();
        }
    }

    void AttachForeign(string gta, ClientManifest source, JobResult result)
    {
        Ui(delegate()
        {
            detailLabel.Text = "Szukam obcych plików...";
        });
        List<string> blocked = new List<string>();
        List<string> removable = new List<string>();
        CollectForeign(gta, source, blocked, removable);
        for (int i = 0; i < removable.Count; i++)
        {
            result.foreign++;
            result.foreignPaths.Add(removable[i]);
            result.lines.Add("obce  " + DisplayForeign(removable[i]));
        }
    }

    List<string> foreignTargets = new List<string>();
    List<string> deletingForeign = new List<string>();

    void RefuseLaunch(List<string> blocked, List<string> deletable, bool echo)
    {
        synced = false;
        foreignTargets = new List<string>();
        if (deletable != null)
        {
            for (int i = 0; i < deletable.Count; i++)
            {
                foreignTargets.Add(deletable[i]);
            }
        }
        foreignOffer = foreignTargets.Count > 0;
        detailLabel.Text = PreviewForeign(blocked);
        detailLabel.Visible = true;
        if (echo && blocked != null)
        {
            for (int i = 0; i < blocked.Count; i++)
            {
                bool remove = Listed(foreignTargets, blocked[i]);
                Log((remove ? "obce  " : "inny  ") + DisplayForeign(blocked[i]));
            }
        }
        ShowFolder(false);
        ShowEnter(false);
        ShowRepair(true);
        repairButton.Text = foreignOffer ? "USUŃ OBCE" : "SPRAWDŹ";
        SetStatus(foreignOffer
            ? "Obce pliki w folderze gry. Wejście zablokowane."
            : "Pliki klienta nie zgadzają się z ixbeno. Wejście zablokowane.",
            false);

        string text;
        if (foreignOffer)
        {
            text =
                "Launcher nie uruchomi gry. W folderze GTA są pliki spoza klienta ixbeno:" +
                FormatForeignList(foreignTargets) +
                "\n\nUsunąć tylko te pliki? Oryginalne GTA San Andreas, zapisy, galeria i screeny zostają.";
            if (blocked != null && blocked.Count > foreignTargets.Count)
            {
                text = text + "\n\nPotem instalator poprawi pliki klienta, które nie zgadzają się z manifestem.";
            }
        }
        else
        {
            text =
                "Launcher nie uruchomi gry. Te pliki nie zgadzają się z klientem ixbeno:" +
                FormatForeignList(blocked) +
                "\n\nKliknij SPRAWDŹ, żeby wgrać je jeszcze raz. Innych plików nie kasuję.";
        }
        DialogResult answer = MessageBox.Show(this, text,
            "ixbeno.example", foreignOffer ? MessageBoxButtons.YesNo : MessageBoxButtons.OK,
            MessageBoxIcon.Warning);
        if (foreignOffer && answer == DialogResult.Yes)
        {
            DeleteForeignAndRecheck();
        }
    }

    void ConfirmRemoveForeign()
    {
        if (foreignTargets == null || foreignTargets.Count == 0)
        {
            foreignOffer = false;
            BeginAuto();
            return;
        }
        string text =
            "Usunąć tylko te pliki?" +
            FormatForeignList(foreignTargets) +
            "\n\nOryginalne GTA San Andreas, zapisy, galeria i screeny zostają.";
        DialogResult answer = MessageBox.Show(this, text, "ixbeno.example",
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (answer == DialogResult.Yes)
        {
            DeleteForeignAndRecheck();
        }
    }

    void DeleteForeignAndRecheck()
    {
        if (foreignTargets == null || foreignTargets.Count == 0)
        {
            foreignOffer = false;
            BeginAuto();
            return;
        }
        if (Interlocked.CompareExchange(ref busy, 1, 0) != 0)
        {
            return;
        }
        deletingForeign = foreignTargets;
        foreignTargets = new List<string>();
        foreignOffer = false;
        repairButton.Enabled = false;
        SetStatus("Usuwam obce pliki...", true);
        Thread remove = new Thread(DeleteForeignBody);
        remove.IsBackground = true;
        remove.Start();
    }

    void DeleteForeignBody()
    {
        List<string> failed = new List<string>();
        int removed = 0;
        List<string> targets = deletingForeign;
        try
        {
            removed = RemoveListed(gtaDir, targets, failed);
        }
        catch (Exception ex)
        {
            failed.Add("inny\t" + ex.Message);
        }
        bool needAdmin = false;
        bool fileBusy = false;
        Ui(delegate()
        {
            Log("Usunięto obce pliki: " + removed.ToString());
            for (int i = 0; i < failed.Count; i++)
            {
                string why;
                string name;
                SplitRemoveFail(failed[i], out why, out name);
                if (why == "uprawnienia")
                {
                    needAdmin = true;
                }
                if (why == "zajety")
                {
                    fileBusy = true;
                }
                Log("nie usunięto  " + name + "  " + RemoveWhyText(why));
            }
            EndJob();
            if (removed == 0 && failed.Count > 0)
            {
                foreignTargets = targets;
                foreignOffer = true;
                repairButton.Text = "USUŃ OBCE";
                ShowRepair(true);
                if (fileBusy)
                {
                    SetStatus("Plik jest otwarty przez grę. Zamknij GTA i kliknij USUŃ OBCE.", false);
                }
                else if (needAdmin && !RunningAsAdmin())
                {
                    SetStatus("Windows broni plików w Program Files. Potrzebne uprawnienie administratora.", false);
                    DialogResult up = MessageBox.Show(this,
                        "Windows nie pozwala skasować pliku w Program Files.\n\nUruchomić launcher jako administrator i usunąć tylko obce pliki?",
                        "ixbeno.example", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (up == DialogResult.Yes && RelaunchElevated())
                    {
                        Close();
                    }
                }
                else
                {
                    SetStatus("Nie udało się usunąć obcych plików. Szczegóły są w logu.", false);
                }
            }
            else
            {
                BeginAuto();
            }
        });
    }

    static void SplitRemoveFail(string row, out string why, out string name)
    {
        why = "inny";
        name = row ?? "?";
        if (string.IsNullOrEmpty(row))
        {
            return;
        }
        int tab = row.IndexOf('\t');
        if (tab <= 0)
        {
            return;
        }
        why = row.Substring(0, tab);
        name = row.Substring(tab + 1);
    }

    static string RemoveWhyText(string why)
    {
        if (why == "uprawnienia")
        {
            return "brak uprawnień";
        }
        if (why == "zajety")
        {
            return "plik zajęty";
        }
        return "błąd";
    }

    static bool RunningAsAdmin()
    {
        try
        {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            WindowsPrincipal pr = new WindowsPrincipal(id);
            return pr.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch (Exception)
        {
            return false;
        }
    }

    bool RelaunchElevated()
    {
        try
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = Application.ExecutablePath;
            info.UseShellExecute = true;
            info.Verb = "runas";
            info.Arguments = "--drop-foreign";
            Process.Start(info);
            return true;
        }
        catch (Exception ex)
        {
            Log(ex.Message);
            return false;
        }
    }

    static string PreviewForeign(List<string> names)
    {
        if (names == null || names.Count == 0)
        {
            return "";
        }
        string row = "";
        int limit = names.Count < 4 ? names.Count : 4;
        for (int i = 0; i < limit; i++)
        {
            if (row.Length > 0)
            {
                row = row + ", ";
            }
            row = row + DisplayForeign(names[i]);
        }
        return row;
    }

    static string FormatForeignList(List<string> names)
    {
        StringBuilder text = new StringBuilder();
        if (names == null || names.Count == 0)
        {
            return "";
        }
        int shown = names.Count < 16 ? names.Count : 16;
        for (int i = 0; i < shown; i++)
        {
            text.Append("\n- ");
            text.Append(DisplayForeign(names[i]));
        }
        if (names.Count > shown)
        {
            text.Append("\n- i jeszcze " + (names.Count - shown).ToString());
        }
        return text.ToString();
    }

    static string DisplayForeign(string rel)
    {
        string clean = NormRel(rel);
        if (AllowedDirectoryRemoval(clean))
        {
            return clean + "/";
        }
        return clean;
    }

    static readonly string[] ProtectedTops = new string[]
    {
        "data", "models", "audio", "text", "anim", "movies",
        "cef", "samp", "ixbeno", "user_data",
        "gallery", "galleries", "screenshots", "screenshot",
        "save", "saves"
    };
    static readonly string[] ProtectedPrefixes = new string[]
    {
        "data/", "models/", "audio/", "text/", "anim/", "movies/",
        "cef/", "samp/", "ixbeno/", "user_data/",
        "gallery/", "galleries/", "screenshots/", "screenshot/",
        "save/", "saves/"
    };
    static readonly string[] WholeDirs = new string[]
    {
        "modloader", "moonloader", "sf", "sampfuncs"
    };
    static readonly string[] StockDlls = new string[]
    {
        "eax.dll", "ogg.dll", "vorbis.dll", "vorbisfile.dll", "vorbisHooked.dll"
    };
    static readonly string[] TrainerTokens = new string[]
    {
        "trainer", "s0beit", "sampfuncs", "modloader", "moonloader",
        "aimbot", "wallhack", "airbreak", "airbrk", "cheatmenu"
    };

    static void CollectForeign(string gta, ClientManifest source, List<string> blocked, List<string> deletable)
    {
        if (blocked == null || deletable == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(gta) || !Directory.Exists(gta))
        {
            return;
        }
        if (source == null || source.files == null || source.files.Count == 0)
        {
            return;
        }

        Dictionary<string, ClientFile> map = ManifestIndex(source);
        string[] topFiles;
        try
        {
            topFiles = Directory.GetFiles(gta);
        }
        catch (Exception)
        {
            return;
        }
        for (int i = 0; i < topFiles.Length; i++)
        {
            string name = Path.GetFileName(topFiles[i]);
            string ext = Path.GetExtension(name).ToLowerInvariant();
            if (ext != ".asi" && ext != ".dll")
            {
                continue;
            }
            if (ext == ".dll" && NameIn(name, StockDlls) && !map.ContainsKey(name))
            {
                continue;
            }
            Consider(gta, map, name, blocked, deletable);
        }

        string[] topDirs;
        try
        {
            topDirs = Directory.GetDirectories(gta);
        }
        catch (Exception)
        {
            return;
        }
        for (int i = 0; i < topDirs.Length; i++)
        {
            string name = Path.GetFileName(topDirs[i]);
            string low = name.ToLowerInvariant();
            if (NameIn(low, ProtectedTops))
            {
                continue;
            }
            if (IsReparse(topDirs[i]))
            {
                if (NameIn(low, WholeDirs) || low == "cleo" || low == "scripts" || low == "plugins")
                {
                    AddUnique(blocked, name);
                    AddUnique(deletable, name);
                }
                continue;
            }
            if (NameIn(low, WholeDirs))
            {
                if (DirectoryHasEntries(topDirs[i]))
                {
                    AddUnique(blocked, name);
                    AddUnique(deletable, name);
                }
                continue;
            }
            if (low == "cleo" || low == "scripts")
            {
                CollectTree(gta, map, topDirs[i], name, topDirs[i], true, 0, blocked, deletable);
                continue;
            }
            if (low == "plugins")
            {
                CollectTree(gta, map, topDirs[i], name, topDirs[i], false, 0, blocked, deletable);
                continue;
            }
            CollectTrainerTree(gta, map, topDirs[i], name, topDirs[i], 0, blocked, deletable);
        }
    }

    public static string ForeignDuringPlay(string gta, ClientManifest source)
    {
        List<string> blocked = new List<string>();
        List<string> deletable = new List<string>();
        CollectForeign(gta, source, blocked, deletable);
        if (deletable.Count == 0)
        {
            return null;
        }
        return deletable[0];
    }

    static void CollectTree(string gta, Dictionary<string, ClientFile> map, string topFull, string topName,
        string current, bool cs, int depth, List<string> blocked, List<string> deletable)
    {
        if (depth > 8)
        {
            return;
        }
        string[] files;
        try
        {
            files = Directory.GetFiles(current);
        }
        catch (Exception)
        {
            return;
        }
        for (int i = 0; i < files.Length; i++)
        {
            string ext = Path.GetExtension(files[i]).ToLowerInvariant();
            bool script = ext == ".asi" || ext == ".dll" || (cs && ext == ".cs");
            if (!script)
            {
                continue;
            }
            string rel = ChildRel(topFull, topName, files[i]);
            if (rel == null)
            {
                continue;
            }
            Consider(gta, map, rel, blocked, deletable);
        }

        string[] dirs;
        try
        {
            dirs = Directory.GetDirectories(current);
        }
        catch (Exception)
        {
            return;
        }
        for (int i = 0; i < dirs.Length; i++)
        {
            if (IsReparse(dirs[i]))
            {
                continue;
            }
            if (NameIn(Path.GetFileName(dirs[i]), ProtectedTops))
            {
                continue;
            }
            CollectTree(gta, map, topFull, topName, dirs[i], cs, depth + 1, blocked, deletable);
        }
    }

    static void CollectTrainerTree(string gta, Dictionary<string, ClientFile> map, string topFull, string topName,
        string current, int depth, List<string> blocked, List<string> deletable)
    {
        if (depth > 6)
        {
            return;
        }
        string[] files;
        try
        {
            files = Directory.GetFiles(current);
        }
        catch (Exception)
        {
            return;
        }
        for (int i = 0; i < files.Length; i++)
        {
            string ext = Path.GetExtension(files[i]).ToLowerInvariant();
            if (ext != ".asi" && ext != ".dll")
            {
                continue;
            }
            if (!TrainerName(Path.GetFileName(files[i])))
            {
                continue;
            }
            string rel = ChildRel(topFull, topName, files[i]);
            if (rel == null)
            {
                continue;
            }
            Consider(gta, map, rel, blocked, deletable);
        }

        string[] dirs;
        try
        {
            dirs = Directory.GetDirectories(current);
        }
        catch (Exception)
        {
            return;
        }
        for (int i = 0; i < dirs.Length; i++)
        {
            if (IsReparse(dirs[i]))
            {
                continue;
            }
            if (NameIn(Path.GetFileName(dirs[i]), ProtectedTops))
            {
                continue;
            }
            CollectTrainerTree(gta, map, topFull, topName, dirs[i], depth + 1, blocked, deletable);
        }
    }

    static void Consider(string gta, Dictionary<string, ClientFile> map, string rel,
        List<string> blocked, List<string> deletable)
    {
        rel = NormRel(rel);
        if (rel.Length == 0 || ProtectedRelative(rel))
        {
            return;
        }
        if (ExactEntry(gta, map, rel))
        {
            return;
        }
        AddUnique(blocked, rel);
        if (!map.ContainsKey(rel))
        {
            AddUnique(deletable, rel);
        }
    }

    static bool ExactEntry(string gta, Dictionary<string, ClientFile> map, string rel)
    {
        string key = NormRel(rel);
        ClientFile row;
        if (!map.TryGetValue(key, out row))
        {
            return false;
        }
        try
        {
            string full = ToFull(gta, rel);
            return Describe(full, row, true) == null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    static Dictionary<string, ClientFile> ManifestIndex(ClientManifest source)
    {
        Dictionary<string, ClientFile> map = new Dictionary<string, ClientFile>(StringComparer.OrdinalIgnoreCase);
        if (source == null || source.files == null)
        {
            return map;
        }
        for (int i = 0; i < source.files.Count; i++)
        {
            ClientFile row = source.files[i];
            if (row == null || string.IsNullOrEmpty(row.path))
            {
                continue;
            }
            map[NormRel(row.path)] = row;
        }
        return map;
    }

    static int RemoveListed(string gta, List<string> paths, List<string> failed)
    {
        int removed = 0;
        if (string.IsNullOrEmpty(gta) || paths == null || !Directory.Exists(gta))
        {
            return 0;
        }
        string root = Path.GetFullPath(gta);
        for (int i = 0; i < paths.Count; i++)
        {
            string rel = paths[i] == null ? "" : paths[i];
            try
            {
                string why;
                if (TryRemoveOne(root, rel, out why))
                {
                    removed++;
                }
                else if (failed != null)
                {
                    failed.Add((why.Length == 0 ? "inny" : why) + "\t" + (rel.Length == 0 ? "?" : rel));
                }
            }
            catch (Exception)
            {
                if (failed != null)
                {
                    failed.Add("inny\t" + (rel.Length == 0 ? "?" : rel));
                }
            }
        }
        return removed;
    }

    static bool TryRemoveOne(string root, string rel, out string why)
    {
        why = "";
        if (string.IsNullOrEmpty(rel))
        {
            why = "inny";
            return false;
        }
        if (ProtectedRelative(rel))
        {
            why = "inny";
            return false;
        }
        if (NeverDeleteName(rel))
        {
            why = "inny";
            return false;
        }

        string clean = NormRel(rel);
        if (clean.Length == 0 || Path.IsPathRooted(clean))
        {
            return false;
        }
        string full = Path.GetFullPath(Path.Combine(root, clean.Replace('/', Path.DirectorySeparatorChar)));
        if (!IsInside(root, full) || !ChainIsPlain(root, full))
        {
            why = "inny";
            return false;
        }

        try
        {
            if (Directory.Exists(full))
            {
                if (!AllowedDirectoryRemoval(clean))
                {
                    why = "inny";
                    return false;
                }
                if (IsReparse(full))
                {
                    Directory.Delete(full, false);
                    return true;
                }
                if (TreeHasReparse(full))
                {
                    why = "inny";
                    return false;
                }
                Directory.Delete(full, true);
                return true;
            }

            if (File.Exists(full))
            {
                if (!AllowedFileRemoval(clean))
                {
                    why = "inny";
                    return false;
                }
                File.SetAttributes(full, FileAttributes.Normal);
                File.Delete(full);
                return true;
            }
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            why = "uprawnienia";
            return false;
        }
        catch (IOException ex)
        {
            int code = ex.HResult & 0xFFFF;
            if (code == 5)
            {
                why = "uprawnienia";
            }
            else if (code == 32 || code == 33)
            {
                why = "zajety";
            }
            else
            {
                why = "inny";
            }
            return false;
        }
    }

    static bool AllowedFileRemoval(string rel)
    {
        if (ProtectedRelative(rel) || NeverDeleteName(rel))
        {
            return false;
        }
        string clean = NormRel(rel);
        string ext = Path.GetExtension(clean).ToLowerInvariant();
        int slash = clean.IndexOf('/');
        string top = slash < 0 ? "" : clean.Substring(0, slash).ToLowerInvariant();

        if (ext == ".cs")
        {
            return top == "cleo" || top == "scripts";
        }
        if (ext != ".asi" && ext != ".dll")
        {
            return false;
        }
        if (slash < 0)
        {
            return !IsStockDll(clean);
        }
        if (top == "cleo" || top == "scripts" || top == "plugins")
        {
            return true;
        }
        return TrainerName(Path.GetFileName(clean)) && !NameIn(top, ProtectedTops);
    }

    static bool AllowedDirectoryRemoval(string rel)
    {
        string clean = NormRel(rel);
        if (clean.Length == 0 || clean.IndexOf('/') >= 0)
        {
            return false;
        }
        if (NameIn(clean, WholeDirs))
        {
            return true;
        }
        string low = clean.ToLowerInvariant();
        return low == "cleo" || low == "scripts" || low == "plugins";
    }

    static bool ProtectedRelative(string rel)
    {
        string clean = NormRel(rel).ToLowerInvariant();
        if (clean.Length == 0 ||
            clean == "gta_sa.exe" ||
            clean == "stream.ini" ||
            clean == "gta_sa.set")
        {
            return true;
        }
        if (clean.IndexOf('/') < 0 && IsStockDll(clean))
        {
            return true;
        }
        for (int i = 0; i < ProtectedPrefixes.Length; i++)
        {
            if (clean.StartsWith(ProtectedPrefixes[i], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    static bool NeverDeleteName(string rel)
    {
        string clean = NormRel(rel);
        if (clean.IndexOf('/') >= 0)
        {
            return false;
        }
        string name = Path.GetFileName(clean).ToLowerInvariant();
        return name == "gta_sa.exe" || name == "stream.ini" || name == "gta_sa.set" ||
            name == "samp.dll" || name == "bass.dll" || name == "d3dx9_25.dll" ||
            name == "eax.dll" || name == "ogg.dll" || name == "vorbis.dll" ||
            name == "vorbisfile.dll" || name == "vorbishooked.dll";
    }

    static bool IsStockDll(string fileName)
    {
        return NameIn(fileName, StockDlls);
    }

    static bool TrainerName(string fileName)
    {
        string low = fileName.ToLowerInvariant();
        for (int i = 0; i < TrainerTokens.Length; i++)
        {
            if (low.IndexOf(TrainerTokens[i]) >= 0)
            {
                return true;
            }
        }
        return false;
    }

    static bool NameIn(string name, string[] names)
    {
        if (string.IsNullOrEmpty(name) || names == null)
        {
            return false;
        }
        for (int i = 0; i < names.Length; i++)
        {
            if (string.Equals(name, names[i], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    static bool Listed(List<string> items, string rel)
    {
        if (items == null)
        {
            return false;
        }
        for (int i = 0; i < items.Count; i++)
        {
            if (string.Equals(items[i], rel, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    static void AddUnique(List<string> items, string rel)
    {
        if (!Listed(items, rel))
        {
            items.Add(rel);
        }
    }

    static string NormRel(string rel)
    {
        if (string.IsNullOrEmpty(rel))
        {
            return "";
        }
        string clean = rel.Replace('\\', '/').Trim();
        while (clean.StartsWith("/"))
        {
            clean = clean.Substring(1);
        }
        while (clean.EndsWith("/"))
        {
            clean = clean.Substring(0, clean.Length - 1);
        }
        return clean;
    }

    static string ChildRel(string topFull, string topName, string fileFull)
    {
        string top = Path.GetFullPath(topFull);
        string child = Path.GetFullPath(fileFull);
        string prefix = top.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!child.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        string rest = child.Substring(prefix.Length).Replace('\\', '/');
        if (rest.Length == 0)
        {
            return topName;
        }
        return topName + "/" + rest;
    }

    static bool IsInside(string root, string full)
    {
        string prefix = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }

    static bool ChainIsPlain(string root, string full)
    {
        string stop = Path.GetFullPath(root);
        string cur = Path.GetFullPath(full);
        while (!string.IsNullOrEmpty(cur))
        {
            if (string.Equals(cur, stop, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (IsReparse(cur))
            {
                return false;
            }
            string up = Path.GetDirectoryName(cur);
            if (string.IsNullOrEmpty(up) || string.Equals(up, cur, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            cur = up;
        }
        return false;
    }

    static bool TreeHasReparse(string dir)
    {
        try
        {
            string[] subs = Directory.GetDirectories(dir);
            for (int i = 0; i < subs.Length; i++)
            {
                if (IsReparse(subs[i]))
                {
                    return true;
                }
                if (TreeHasReparse(subs[i]))
                {
                    return true;
                }
            }
        }
        catch (Exception)
        {
            return true;
        }
        return false;
    }

    static bool DirectoryHasEntries(string dir)
    {
        try
        {
            string[] all = Directory.GetFileSystemEntries(dir);
            return all.Length > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    static bool IsReparse(string path)
    {
        try
        {
            FileAttributes attr = File.GetAttributes(path);
            return (attr & FileAttributes.ReparsePoint) != 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    static int CountCriticalProblems(string gta, ClientManifest source, bool hash)
    {
        if (source == null || source.files == null)
        {
            return 1;
        }
        int problems = 0;
        foreach (ClientFile entry in source.files)
        {
            if (!entry.critical)
            {
                continue;
            }
            string full = ToFull(gta, entry.path);
            if (Describe(full, entry, hash) != null)
            {
                problems++;
            }
        }
        return problems;
    }

    static string Describe(string full, ClientFile file, bool hash)
    {
        if (!File.Exists(full))
        {
            return "brak";
        }
        FileInfo info = new FileInfo(full);
        if (info.Length != file.size)
        {
            return "rozmiar";
        }
        if (!hash)
        {
            return null;
        }
        string digest = Sha256(full);
        if (!digest.Equals(file.sha256, StringComparison.OrdinalIgnoreCase))
        {
            return "suma";
        }
        return null;
    }

    static string Sha256(string path)
    {
        using (FileStream stream = File.OpenRead(path))
        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(stream);
            StringBuilder text = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
            {
                text.Append(hash[i].ToString("x2"));
            }
            return text.ToString();
        }
    }

    static string ToFull(string root, string rel)
    {
        string full = root;
        string[] parts = rel.Replace('\\', '/').Split('/');
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].Length > 0)
            {
                full = Path.Combine(full, parts[i]);
            }
        }
        return full;
    }

    static void CopyTree(string source, string dest)
    {
        Directory.CreateDirectory(dest);
        foreach (string file in Directory.GetFiles(source))
        {
            string target = Path.Combine(dest, Path.GetFileName(file));
            File.Copy(file, target, true);
        }
        foreach (string dir in Directory.GetDirectories(source))
        {
            CopyTree(dir, Path.Combine(dest, Path.GetFileName(dir)));
        }
    }

    static void WriteManifest(string path, ClientManifest source)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        JavaScriptSerializer json = new JavaScriptSerializer();
        json.MaxJsonLength = int.MaxValue;
        File.WriteAllText(path, json.Serialize(source));
    }

    static ClientManifest ReadManifest(string path)
    {
        JavaScriptSerializer json = new JavaScriptSerializer();
        json.MaxJsonLength = int.MaxValue;
        return json.Deserialize<ClientManifest>(File.ReadAllText(path));
    }

    static ClientManifest TryLoadLocalManifest(string exeDir)
    {
        string snapshot = FindManifest(exeDir);
        if (snapshot == null)
        {
            return null;
        }
        try
        {
            string body = File.ReadAllText(snapshot);
            if (string.IsNullOrEmpty(body) || body.Trim().Length == 0)
            {
                return null;
            }
            JavaScriptSerializer json = new JavaScriptSerializer();
            json.MaxJsonLength = int.MaxValue;
            ClientManifest loaded = json.Deserialize<ClientManifest>(body);
            if (loaded == null || loaded.files == null || loaded.files.Count == 0)
            {
                return null;
            }
            if (string.IsNullOrEmpty(loaded.baseUrl) || loaded.baseUrl.Trim().Length == 0)
            {
                loaded.baseUrl = "https://ixbeno.example/client";
            }
            return loaded;
        }
        catch (Exception)
        {
            return null;
        }
    }

    static bool ManifestFilePresent(string path)
    {
        try
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            FileInfo info = new FileInfo(path);
            return info.Length > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    static string FindManifest(string exeDir)
    {
        string clean = Path.Combine(exeDir, "ixbeno", "manifest.json");
        if (ManifestFilePresent(clean)) { return clean; }
        string flat = Path.Combine(exeDir, "manifest.json");
        if (ManifestFilePresent(flat)) { return flat; }
        return null;
    }

    static string FindPayload(string exeDir)
    {
        string clean = Path.Combine(exeDir, "ixbeno", "payload");
        if (Directory.Exists(clean)) { return clean; }
        string flat = Path.Combine(exeDir, "payload");
        if (Directory.Exists(flat)) { return flat; }
        return null;
    }

    static Settings ReadSettings(string exeDir)
    {
        string[] paths = new string[]
        {
            Path.Combine(exeDir, "ixbeno", "settings.json"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ixbeno", "settings.json")
        };
        JavaScriptSerializer json = new JavaScriptSerializer();
        for (int i = 0; i < paths.Length; i++)
        {
            try
            {
                if (File.Exists(paths[i]))
                {
                    return json.Deserialize<Settings>(File.ReadAllText(paths[i]));
                }
            }
            catch (Exception)
            {
            }
        }
        return new Settings();
    }

    static string FindGta(string exeDir, Settings settings)
    {
        List<string> candidates = new List<string>();
        if (settings != null && !string.IsNullOrEmpty(settings.gta))
        {
            candidates.Add(settings.gta);
        }
        candidates.Add(exeDir);
        candidates.Add(@"C:\Program Files (x86)\gtasa-v1-silentpatch");
        candidates.Add(@"C:\Program Files (x86)\Rockstar Games\GTA San Andreas");
        candidates.Add(@"C:\Program Files\Rockstar Games\GTA San Andreas");
        try
        {
            string[] keys = new string[]
            {
                @"SOFTWARE\WOW6432Node\Rockstar Games\GTA San Andreas",
                @"SOFTWARE\Rockstar Games\GTA San Andreas"
            };
            for (int i = 0; i < keys.Length; i++)
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(keys[i]);
                if (key == null)
                {
                    continue;
                }
                object value = key.GetValue("InstallFolder");
                if (value == null)
                {
                    value = key.GetValue("InstallationPath");
                }
                if (value != null)
                {
                    candidates.Add(value.ToString());
                }
            }
        }
        catch (Exception)
        {
        }
        for (int i = 0; i < candidates.Count; i++)
        {
            if (LooksLikeGta(candidates[i]))
            {
                return Path.GetFullPath(candidates[i]);
            }
        }
        return null;
    }

    static bool LooksLikeGta(string dir)
    {
        return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) && File.Exists(Path.Combine(dir, "gta_sa.exe"));
    }

    static bool IsSampDll(string gta, out string detail)
    {
        detail = "Klient Ixbeno jest niekompletny.";
        string native = Path.Combine(gta, "samp.dll");
        if (!File.Exists(native))
        {
            return false;
        }
        FileVersionInfo info = FileVersionInfo.GetVersionInfo(native);
        if (info.FileMinorPart == 3 && info.FileBuildPart == 8)
        {
            detail = "Klient multiplayer gotowy.";
            return true;
        }
        detail = "Plik multiplayer w folderze gry jest w złej wersji.";
        return false;
    }

    static string SampNick()
    {
        try
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\SAMP");
            if (key == null)
            {
                return "";
            }
            object value = key.GetValue("PlayerName");
            return value == null ? "" : value.ToString();
        }
        catch (Exception)
        {
            return "";
        }
    }

    static bool ValidNick(string nick)
    {
        if (string.IsNullOrEmpty(nick) || nick.Length < 3 || nick.Length > 20)
        {
            return false;
        }
        for (int i = 0; i < nick.Length; i++)
        {
            char c = nick[i];
            bool ok = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') ||
                c == '_' || c == '[' || c == ']' || c == '(' || c == ')' || c == '$' || c == '@' || c == '.' || c == '=';
            if (!ok)
            {
                return false;
            }
        }
        return true;
    }

    static bool SamePath(string left, string right)
    {
        return string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);
    }

    static string HttpGet(string url, int timeoutMs)
    {
        EnableTls();
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Timeout = timeoutMs;
        request.ReadWriteTimeout = timeoutMs;
        request.UserAgent = "Vibe90Launcher/1";
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            return reader.ReadToEnd();
        }
    }

    [STAThread]
    static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "--check")
        {
            string target = args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory;
            Environment.Exit(Headless(target));
        }
        if (args.Length > 0 && args[0] == "--probe")
        {
            string target = args.Length > 1 ? args[1] : @"C:\Program Files (x86)\gtasa-v1-silentpatch";
            Environment.Exit(Probe(target));
        }
        bool cleanup = false;
        string replaceTarget = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--drop-foreign")
            {
                cleanup = true;
            }
            if (args[i] == "--replace" && i + 1 < args.Length)
            {
                replaceTarget = args[++i];
            }
        }
        if (!string.IsNullOrEmpty(replaceTarget))
        {
            TryReplaceSelf(replaceTarget);
        }
        Application.EnableVisualStyles();
        Application.Run(new Vibe90Launcher(cleanup));
    }

    static int Probe(string gta)
    {
        string snapshot = FindManifest(gta);
        if (snapshot == null)
        {
            snapshot = FindManifest(AppDomain.CurrentDomain.BaseDirectory);
        }
        string host = "203.0.113.10";
        int port = 7777;
        string password = "";
        if (snapshot != null)
        {
            try
            {
                ClientManifest loaded = ReadManifest(snapshot);
                if (loaded != null && loaded.server != null)
                {
                    if (!string.IsNullOrEmpty(loaded.server.host)) { host = loaded.server.host; }
                    if (loaded.server.port > 0) { port = loaded.server.port; }
                    if (loaded.server.password != null) { password = loaded.server.password; }
                }
            }
            catch (Exception)
            {
            }
        }
        string args = "-c -n Tester -h " + host + " -p " + port;
        if (!string.IsNullOrEmpty(password))
        {
            args = args + " -z " + password;
        }
        string error = GameStart.Launch(gta, args, true);
        string probeFile = Path.Combine(gta, "ixbeno", "probe.txt");
        if (error != null)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(probeFile));
                File.AppendAllText(probeFile, error + "\r\n");
            }
            catch (Exception)
            {
            }
            return 4;
        }
        return File.Exists(probeFile) ? 0 : 5;
    }

    static int Headless(string gta)
    {
        string snapshot = FindManifest(AppDomain.CurrentDomain.BaseDirectory);
        if (snapshot == null)
        {
            Console.WriteLine("no manifest");
            return 2;
        }
        ClientManifest source = ReadManifest(snapshot);
        if (!LooksLikeGta(gta))
        {
            Console.WriteLine("not a gta folder");
            return 2;
        }
        string native;
        bool ready = IsSampDll(gta, out native);
        Console.WriteLine(native);
        int missing = 0;
        int mismatch = 0;
        int ok = 0;
        foreach (ClientFile entry in source.files)
        {
            string why = Describe(ToFull(gta, entry.path), entry, true);
            if (why == null)
            {
                ok++;
            }
            else if (why == "brak")
            {
                missing++;
                Console.WriteLine("brak  " + entry.path);
            }
            else
            {
                mismatch++;
                Console.WriteLine(why + "  " + entry.path);
            }
        }
        List<string> blocked = new List<string>();
        List<string> removable = new List<string>();
        CollectForeign(gta, source, blocked, removable);
        for (int i = 0; i < removable.Count; i++)
        {
            Console.WriteLine("obce  " + DisplayForeign(removable[i]));
        }
        for (int i = 0; i < blocked.Count; i++)
        {
            if (!Listed(removable, blocked[i]))
            {
                Console.WriteLine("inny  " + DisplayForeign(blocked[i]));
            }
        }
        Console.WriteLine("version " + source.version);
        Console.WriteLine("ok " + ok + " missing " + missing + " mismatch " + mismatch + " obce " + removable.Count);
        return ready && missing == 0 && mismatch == 0 && blocked.Count == 0 ? 0 : 1;
    }

    static Label MakeLabel(string text, int x, int y)
    {
        Label label = new Label();
        label.Text = text;
        label.ForeColor = Gold;
        label.BackColor = Ink;
        label.Font = Body(8.5f, FontStyle.Bold);
        label.AutoSize = true;
        label.Location = new Point(x, y);
        return label;
    }

    static void StyleField(TextBox box)
    {
        box.BorderStyle = BorderStyle.FixedSingle;
        box.BackColor = Panel;
        box.ForeColor = Paper;
        box.Font = Body(12, FontStyle.Regular);
    }

    static Button MakeButton(string text, bool primary)
    {
        InkButton button = new InkButton();
        button.Text = text;
        button.Font = Body(10, FontStyle.Bold);
        if (primary)
        {
            button.BackColor = Gold;
            button.ForeColor = Color.FromArgb(26, 12, 4);
        }
        else
        {
            button.BackColor = Ink;
            button.ForeColor = Gold;
        }
        return button;
    }

    static Font Display(float size)
    {
        try
        {
            return new Font("Impact", size, FontStyle.Regular, GraphicsUnit.Point);
        }
        catch (Exception)
        {
            return new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold);
        }
    }

    static Font Body(float size, FontStyle style)
    {
        try
        {
            return new Font("Segoe UI", size, style, GraphicsUnit.Point);
        }
        catch (Exception)
        {
            return new Font(FontFamily.GenericSansSerif, size, style);
        }
    }
}
