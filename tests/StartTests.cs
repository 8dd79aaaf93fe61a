using System.CodeDom.Compiler;
using System.IO;
using System.Windows.Forms;
using Microsoft.CSharp;
using Xunit;

public class StartTests
{
    [Fact]
    public void WithoutServerOrManifestItSaysSoAndRefusesAFolderWithoutTheGame()
    {
        Support.Home(null, Support.Temp());
        string offline = null, typed = null;
        Window.Run(false, f =>
        {
            if (!Window.Status(f).StartsWith("Nie mogę połączyć się z ixbeno.example")) return false;
            offline = Window.Get<Button>(f, "repairButton").Visible ? Window.Get<Button>(f, "repairButton").Text : null;
            Window.Get<TextBox>(f, "pathBox").Text = Support.Temp();
            Window.Call(f, "CommitPath");
            typed = Window.Status(f);
            return true;
        });
        Assert.Equal("SPRAWDŹ", offline);
        Assert.Equal("W tym folderze nie ma gta_sa.exe.", typed);
    }

    [Fact]
    public void ANewerLauncherIsDownloadedCheckedAndStartedWithReplace()
    {
        string dir = Support.Temp();
        string setup = Path.Combine(dir, "setup.exe");
        string record = Path.Combine(dir, "args.txt");
        CompilerParameters options = new CompilerParameters();
        options.GenerateExecutable = true;
        options.OutputAssembly = setup;
        CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options,
            "class Setup { static void Main(string[] a) { System.IO.File.WriteAllText(@\"" + record
            + "\", string.Join(\"|\", a)); } }");
        Assert.Empty(built.Errors);
        string exe = Support.App();
        string output;
        using (Server server = new Server(setup, "2026.12.01.0900"))
        {
            Assert.Equal(0, Support.Run(exe, "", out output, Support.Game()));
            for (int i = 0; i < 100 && !File.Exists(record); i++) System.Threading.Thread.Sleep(100);
            Assert.Contains("GET /client/Vibe90Setup-202612010900.exe", server.Log);
        }
        Assert.Equal("--replace|" + exe, File.ReadAllText(record));
    }
}
