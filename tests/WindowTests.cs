using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class WindowTests : IDisposable
{
    // Offers the launcher's own build: no update is due.
    readonly Server server = new Server(Support.Exe, "2026.10.07.1102");

    public void Dispose()
    {
        server.Dispose();
    }

    static bool Entered(Form form)
    {
        return Window.Status(form) == "Klient 1.0 jest zainstalowany. Wejdź do miasta.";
    }

    [Fact]
    public void StartInstallsTheClientFromTheServer()
    {
        string game = Support.Game();
        Support.Home(null, game);
        Form form = Window.Run(false, Entered);
        Assert.True(Entered(form), Window.Status(form) + Window.Get<TextBox>(form, "logBox").Text);
        Assert.True(Window.Get<Control>(form, "playButton").Visible);
        Assert.Equal(File.ReadAllBytes(Path.Combine(server.Client, "samp.dll")), File.ReadAllBytes(Path.Combine(game, "samp.dll")));
        Assert.Equal("ixbeno client data", File.ReadAllText(Path.Combine(game, "data", "ixbeno.dat")));
        foreach (string made in new[] { "Ixbeno.exe", "ixbeno/manifest.json", "vibe.sig", "ixbeno/binds.json" })
            Assert.True(File.Exists(Path.Combine(game, made)), made);
        Assert.Matches("GET /client/launcher-latest.json HTTP/1.[01]\" 200", server.Log);
        Assert.DoesNotContain("Vibe90Setup", server.Log);
    }

    [Fact]
    public void ForeignFilesAreDroppedAndTheGameFilesStay()
    {
        string game = Support.Game();
        Support.Write(game, "cleo/x.cs", "cheat");
        Support.Write(game, "moonloader/a.lua", "cheat");
        Support.Write(game, "data/handling.cfg", "stock");
        Support.Write(game, "models/gta3.img", "stock");
        Support.Home(null, game);
        Form form = Window.Run(true, Entered);
        Assert.True(Entered(form), Window.Status(form) + Window.Get<TextBox>(form, "logBox").Text);
        Assert.False(File.Exists(Path.Combine(game, "cleo", "x.cs")));
        Assert.False(Directory.Exists(Path.Combine(game, "moonloader")));
        foreach (string kept in new[] { "gta_sa.exe", "data/handling.cfg", "models/gta3.img" })
            Assert.True(File.Exists(Path.Combine(game, kept)), kept);
    }

    [Fact]
    public void PlayChecksTheNickThenStampsSavesAndStartsTheGame()
    {
        string game = Support.Game();
        string home = Support.Home(null, game);
        string shortNick = null, played = null;
        bool stampBefore = true;
        Window.Run(false, form =>
        {
            if (!Entered(form)) return false;
            TextBox nick = Window.Get<TextBox>(form, "nickBox");
            nick.Text = "ab";
            Window.Call(form, "Play");
            shortNick = Window.Status(form);
            stampBefore = File.Exists(Path.Combine(game, "cef", "assets", "launcher.json"));
            nick.Text = "Jan_Kowal";
            Window.Call(form, "Play");
            played = Window.Status(form);
            return true;
        });
        Assert.StartsWith("Nick: 3–20 znaków", shortNick);
        Assert.False(stampBefore);
        string[] stamp = File.ReadAllText(Path.Combine(game, "cef", "assets", "launcher.json")).Split(' ');
        Assert.Equal(3, stamp.Length);
        Assert.Equal("2026.10.07.1102", stamp[0]);
        Assert.True(Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - long.Parse(stamp[1])) < 120);
        Assert.Contains("\"nick\":\"Jan_Kowal\"", File.ReadAllText(Path.Combine(home, ".config", "Ixbeno", "settings.json")));
        Assert.StartsWith("Nie udało się uruchomić gry: ", played);
    }

    [Fact]
    public void PlayWithAChangedFileOffersTheCheckThatRepairsIt()
    {
        string game = Support.Game();
        Support.Home(null, game);
        string refused = null;
        bool offered = false;
        Form form = Window.Run(false, f =>
        {
            if (!Entered(f)) return false;
            if (refused != null) return true;
            Support.Write(game, "data/ixbeno.dat", "changed");
            Window.Get<TextBox>(f, "nickBox").Text = "Jan_Kowal";
            Window.Call(f, "Play");
            refused = Window.Status(f);
            Button repair = Window.Get<Button>(f, "repairButton");
            offered = repair.Visible && repair.Text == "SPRAWDŹ";
            repair.PerformClick();
            return false;
        });
        Assert.Equal("Pliki klienta są niekompletne. Kliknij SPRAWDŹ.", refused);
        Assert.True(offered);
        Assert.True(Entered(form), Window.Status(form));
        Assert.Equal("ixbeno client data", File.ReadAllText(Path.Combine(game, "data", "ixbeno.dat")));
    }

    [Fact]
    public void CheatWatchFindsAnInjectorAndForeignFiles()
    {
        string dir = Support.Temp();
        File.Copy("/bin/sleep", Path.Combine(dir, "xenos64"));
        Process.Start("chmod", "+x \"" + Path.Combine(dir, "xenos64") + "\"").WaitForExit();
        string game = Support.Game();
        Support.Home(null, game);
        string refused = null, foreign = null, clean = null;
        using (Process injector = Process.Start(Path.Combine(dir, "xenos64"), "60"))
        {
            Window.Run(false, form =>
            {
                if (!Entered(form)) return false;
                Window.Get<TextBox>(form, "nickBox").Text = "Jan_Kowal";
                Window.Call(form, "Play");
                refused = Window.Status(form);
                object manifest = Window.Get<object>(form, "manifest");
                var during = form.GetType().GetMethod("ForeignDuringPlay");
                clean = (string)during.Invoke(null, new[] { game, manifest });
                Support.Write(game, "cleo/x.cs", "cheat");
                foreign = (string)during.Invoke(null, new[] { game, manifest });
                return true;
            });
            injector.Kill();
        }
        Assert.Equal("Zamknij program: xenos64. Z nim gra nie wystartuje.", refused);
        Assert.Null(clean);
        Assert.Equal("cleo/x.cs", foreign);
    }
}
