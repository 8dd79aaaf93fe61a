using System.IO;
using Xunit;

public class HeadlessTests
{
    [Fact]
    public void CheckReportsACleanFolderAndEachProblem()
    {
        string client = Support.Client();
        string exe = Support.App();
        string output;
        Assert.Equal(2, Support.Run(exe, "--check \"" + client + "\"", out output));

        File.WriteAllText(Path.Combine(Path.GetDirectoryName(exe), "manifest.json"), Support.Manifest(client));
        string game = Support.Client();
        Support.Write(game, "gta_sa.exe", "game");
        Assert.Equal(0, Support.Run(exe, "--check \"" + game + "\"", out output));
        Assert.Contains("ok 2 missing 0 mismatch 0 obce 0", output);

        Support.Write(game, "data/ixbeno.dat", "ixbeno client DATA");
        Support.Write(game, "cleo/x.cs", "cheat");
        File.Delete(Path.Combine(game, "samp.dll"));
        Assert.Equal(1, Support.Run(exe, "--check \"" + game + "\"", out output));
        Assert.Contains("brak  samp.dll", output);
        Assert.Contains("suma  data/ixbeno.dat", output);
        Assert.Contains("obce  cleo/x.cs", output);
        Assert.Contains("ok 0 missing 1 mismatch 1 obce 1", output);
    }

    [Fact]
    public void ReplaceCopiesItselfOnlyOverAnIxbenoExe()
    {
        string dir = Support.Temp();
        string ixbeno = Path.Combine(dir, "Ixbeno.exe");
        string other = Path.Combine(dir, "Other.exe");
        File.WriteAllText(ixbeno, "old");
        File.WriteAllText(other, "old");
        string output;
        // No display: the window that follows the copy cannot open, so the process ends by itself.
        Support.Run(Support.App(), "--replace \"" + ixbeno + "\"", out output, null, ":404");
        Support.Run(Support.App(), "--replace \"" + other + "\"", out output, null, ":404");
        Assert.Equal(File.ReadAllBytes(Support.Exe), File.ReadAllBytes(ixbeno));
        Assert.Equal("old", File.ReadAllText(other));
    }

    [Fact]
    public void ProbeWithoutTheGameExitsFourWithTheError()
    {
        string dir = Support.Temp();
        string output;
        Assert.Equal(4, Support.Run(Support.App(), "--probe \"" + dir + "\"", out output));
        Assert.Contains("uruchomić", File.ReadAllText(Path.Combine(dir, "ixbeno", "probe.txt")));
    }
}
