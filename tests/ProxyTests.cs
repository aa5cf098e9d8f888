/*
 * Runs Host.exe under mono in a fresh temporary folder and checks its exit code, its output and
 * the proxy file left beside it. Each test except the first starts with a run that names no
 * methods, so the proxy is created before the test changes anything. The tests then set the
 * last-write times of the template and the proxy to fixed values, which decides whether the next
 * run loads the proxy, compiles it again, fails, or loads it with no template present.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class ProxyTests
{
    const string Proxy = "df61339591124e68853b5fe463c80bea_Proxy.dll";
    const string Template = "ProxyDllTemplate.tpl";
    /// <summary>
    /// Fixed times, Older before Newer, so the template-versus-proxy comparison does not depend on
    /// when the files were copied.
    /// </summary>
    static readonly DateTime Older = new DateTime(2001, 1, 1), Newer = new DateTime(2002, 1, 1);

    // A new folder with Host.exe, the subassembly and the template, as the host program lays them out.
    static string Folder()
    {
        // A GUID name gives each test its own folder, so no test sees a proxy that another test
        // compiled.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        foreach (string file in new[] { "Host.exe", "Kabeltrog_Ausfuehrungsart_2_V2020.dll", Template })
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
        return folder;
    }

    static (int, string) Host(string folder, string methods)
    {
        var start = new ProcessStartInfo("mono", "Host.exe " + methods)
        {
            WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (Process host = Process.Start(start))
        {
            // Standard output comes first, then standard error, so expected text that matches the
            // whole string also proves nothing was written to standard error.
            string output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
            host.WaitForExit();
            return (host.ExitCode, output);
        }
    }

    /// <summary>
    /// Each invoked method prints one such line, so concatenating these lines in call order gives
    /// the expected output.
    /// </summary>
    static string Line(string method) =>
        "Kabeltrog_Ausfuehrungsart_2_V2020." + method + " xaml=df61339591124e68853b5fe463c80bea version=13.0.613.0" + Environment.NewLine;

    [Fact]
    public void FirstRunCompilesTheProxyAndEachCallReachesItsOwnMethod()
    {
        string folder = Folder();
        Assert.Equal((0, Line("GetLogicalNames") + Line("GetInputParameters") + Line("GetOutputParameters") + Line("Draw")),
            Host(folder, "GetLogicalNames GetInputParameters GetOutputParameters Draw"));
        Assert.True(File.Exists(Path.Combine(folder, Proxy)));
    }

    [Fact]
    public void AProxyNotOlderThanTheTemplateIsLoadedWithoutCompiling()
    {
        string folder = Folder();
        // An empty method list only loads the subassembly type, which is enough to create the
        // proxy.
        Host(folder, "");
        File.SetLastWriteTime(Path.Combine(folder, Template), Older);
        File.SetLastWriteTime(Path.Combine(folder, Proxy), Newer);
        Assert.Equal((0, Line("Draw")), Host(folder, "Draw"));
        // The unchanged write time shows the proxy was not written again.
        Assert.Equal(Newer, File.GetLastWriteTime(Path.Combine(folder, Proxy)));
    }

    [Fact]
    public void ANewerTemplateIsCompiledAgain()
    {
        string folder = Folder();
        Host(folder, "");
        string template = Path.Combine(folder, Template);
        // Changed template text makes a recompiled proxy visible in the output.
        File.WriteAllText(template, File.ReadAllText(template).Replace("xaml=", "changed xaml="));
        File.SetLastWriteTime(Path.Combine(folder, Proxy), Older);
        File.SetLastWriteTime(template, Newer);
        Assert.Equal((0, Line("Draw").Replace("xaml=", "changed xaml=")), Host(folder, "Draw"));
    }

    [Fact]
    public void ANewerTemplateThatDoesNotCompileFailsTheTypeAndLeavesNoProxy()
    {
        string folder = Folder();
        Host(folder, "");
        File.WriteAllText(Path.Combine(folder, Template), "not C#");
        File.SetLastWriteTime(Path.Combine(folder, Proxy), Older);
        File.SetLastWriteTime(Path.Combine(folder, Template), Newer);
        (int exitCode, string output) = Host(folder, "Draw");
        Assert.NotEqual(0, exitCode);
        Assert.Contains("TypeInitializationException", output);
        Assert.Contains("System.ApplicationException: Failed to compile assembly from source!", output);
        // A failed compile leaves no proxy file behind.
        Assert.False(File.Exists(Path.Combine(folder, Proxy)));
    }

    [Fact]
    public void AProxyWithNoTemplateIsLoadedAsItIs()
    {
        string folder = Folder();
        Host(folder, "");
        // With the template removed, the existing proxy is loaded without any compile step.
        File.Delete(Path.Combine(folder, Template));
        Assert.Equal((0, Line("Draw")), Host(folder, "Draw"));
    }
}
