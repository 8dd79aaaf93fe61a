using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Folders, processes, the stand-in server and the form, as the tests use them.
static class Support
{
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string Exe = Path.Combine(Bin, "Vibe90Launcher.exe");

    public static string Temp()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ixbeno-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static void Write(string root, string rel, string text)
    {
        string full = Path.Combine(root, rel);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, text);
    }

    // A folder holding gta_sa.exe, the stand-in for the game.
    public static string Game()
    {
        string dir = Temp();
        Write(dir, "gta_sa.exe", "game");
        return dir;
    }

    // A client folder: the stand-in samp.dll and one data file.
    public static string Client()
    {
        string dir = Temp();
        File.Copy(Path.Combine(Bin, "samp.dll"), Path.Combine(dir, "samp.dll"));
        Write(dir, "data/ixbeno.dat", "ixbeno client data");
        return dir;
    }

    public static string Manifest(string client)
    {
        var files = Directory.GetFiles(client, "*", SearchOption.AllDirectories).Select(f => new
        {
            path = f.Substring(client.Length + 1).Replace('\\', '/'),
            size = new FileInfo(f).Length,
            sha256 = BitConverter.ToString(SHA256.Create().ComputeHash(File.ReadAllBytes(f))).Replace("-", "").ToLowerInvariant(),
            critical = true
        });
        return new JavaScriptSerializer().Serialize(new { version = "1.0", files = files });
    }

    // The built exe in a folder of its own.
    public static string App()
    {
        string dir = Temp();
        File.Copy(Exe, Path.Combine(dir, "Vibe90Launcher.exe"));
        return Path.Combine(dir, "Vibe90Launcher.exe");
    }

    public static int Run(string exe, string args, out string output, string game = null, string display = null)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        if (game != null) Home(info.EnvironmentVariables, game);
        if (display != null) info.EnvironmentVariables["DISPLAY"] = display;
        using (Process p = Process.Start(info))
        {
            output = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(120000)) p.Kill();
            return p.ExitCode;
        }
    }

    // A fresh home whose saved settings name the game folder.
    public static string Home(System.Collections.Specialized.StringDictionary env, string game)
    {
        string home = Temp();
        Write(home, ".config/Ixbeno/settings.json", new JavaScriptSerializer().Serialize(new { nick = "", gta = game }));
        if (env != null)
        {
            env["HOME"] = home;
            env["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
        }
        else
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
        }
        return home;
    }
}

// The stand-in ixbeno.example server (stubs/ixbeno_server.py) serving a client folder.
sealed class Server : IDisposable
{
    public readonly string Client = Support.Client();
    readonly Process process;
    readonly StringBuilder log = new StringBuilder();

    public Server(string launcher = null, string build = null)
    {
        string root = Support.Bin;
        while (!File.Exists(Path.Combine(root, "stubs", "ixbeno_server.py"))) root = Path.GetDirectoryName(root);
        string args = "\"" + Path.Combine(root, "stubs", "ixbeno_server.py") + "\" --client \"" + Client
            + "\" --version 1.0 --server 127.0.0.1:7777 --password tajne";
        if (launcher != null) args += " --launcher \"" + launcher + "\" --build " + build;
        ProcessStartInfo info = new ProcessStartInfo("python3", "-u " + args);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        for (int i = 0; i < 300 && Log.IndexOf("serving") < 0; i++) Thread.Sleep(100);
        Assert.Contains("serving", Log);
    }

    public string Log { get { lock (log) return log.ToString(); } }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}

// The launcher's form, created as Main creates it and run until a condition holds.
static class Window
{
    public static Form Run(bool dropForeign, Func<Form, bool> done)
    {
        Type type = Assembly.LoadFrom(Support.Exe).GetType("Vibe90Launcher");
        Form form = (Form)Activator.CreateInstance(type, BindingFlags.NonPublic | BindingFlags.Instance, null,
            new object[] { dropForeign }, null);
        DateTime end = DateTime.Now.AddSeconds(90);
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Interval = 200;
        timer.Tick += delegate
        {
            if (DateTime.Now > end || done(form))
            {
                timer.Stop();
                form.Close();
            }
        };
        timer.Start();
        Application.Run(form);
        return form;
    }

    public static T Get<T>(Form form, string field)
    {
        return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    public static string Status(Form form)
    {
        return Get<Label>(form, "statusLabel").Text;
    }

    public static void Call(Form form, string method)
    {
        form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
    }
}
