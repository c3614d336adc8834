// Helpers: waiting, a recording observer, a communicator stand-in on a free port, and an add-in
// session (the Outlook host stand-in as a child process with its own HOME).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Communicator;
using TelriRia;
using Xunit.Sdk;

static class Wait
{
    /// <summary>
    /// Polls the condition every 50 ms. Once it has stayed false past the limit (20 s by default),
    /// it throws an xUnit failure whose message names what was awaited.
    /// </summary>
    public static void For(Func<bool> condition, string what, int ms = 20000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (condition() == false)
        {
            if (watch.ElapsedMilliseconds > ms)
            {
                throw new XunitException("Timed out waiting for " + what);
            }
            Thread.Sleep(50);
        }
    }

    public static string Root
    {
        // This is four levels above the test assembly's directory, so
        // <root>/tests/bin/Debug/<framework>/ gives <root>, where the stubs and their builds are
        // found.
        get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..")); }
    }

    public static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "alrilin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Overwrites application_setting.ini under configHome/TelriRia/MELMEFEN, prefixing the
    /// [outlook_presence] section header to the body. It returns that directory so AddInSession can
    /// find the add-in's log beside it.
    /// </summary>
    public static string WriteSettings(string configHome, string body)
    {
        string dir = Path.Combine(configHome, "TelriRia", "MELMEFEN");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "application_setting.ini"), "[outlook_presence]\n" + body);
        return dir;
    }
}

/// <summary>
/// Turns each observer callback into one string. The wrapper calls it from its own threads while
/// tests read, so every access locks the list, and Events hands out a copy.
/// </summary>
class RecordingObserver : MELMEFENApiObserverWrapper
{
    private readonly List<string> m_events = new List<string>();

    public List<string> Events
    {
        get { lock (m_events) return m_events.ToList(); }
    }

    public void WaitFor(string e)
    {
        Wait.For(() => Events.Contains(e), e);
    }

    private void add(string e)
    {
        lock (m_events) m_events.Add(e);
    }

    public override void connectionStateChange(int connState) { add("state " + connState); }
    public override void signedOut(bool isFromLync) { add("signedOut " + isFromLync); }
    public override void sessionCapabilities(int caps) { add("caps " + caps); }
    public override void contactRemoved(int contactId) { add("removed " + contactId); }
    public override void contactProperties(int contactId, Dictionary<string, string> props, int caps)
    {
        // Properties are sorted by key so the string does not depend on dictionary order. For
        // example: "contact 1 ContactCapabilities=…,ContactID=1,Email=…,Jid=… caps".
        add("contact " + contactId + " " + string.Join(",", props.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)) + " " + caps);
    }
}

public sealed class CommunicatorRun : IDisposable
{
    public readonly int Port;
    public readonly CommunicatorServer Server;
    private readonly StringWriter m_output = new StringWriter();
    private readonly string m_dir = Wait.TempDir();

    public CommunicatorRun(int port, string contacts)
    {
        Port = port;
        string file = Path.Combine(m_dir, "contacts.txt");
        File.WriteAllText(file, contacts);
        Server = new CommunicatorServer(port, file, m_output);
        Server.Start();
    }

    public static string SampleContacts
    {
        get { return File.ReadAllText(Path.Combine(Wait.Root, "stubs", "Communicator", "contacts.txt")); }
    }

    public static int FreePort()
    {
        // Port 0 on loopback makes the system assign an unused port; the listener is stopped again
        // so the caller can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public string[] Lines
    {
        // Splits on '\n' and trims '\r', so CRLF output still compares equal to the expected
        // lines.
        get { lock (m_output) return m_output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray(); }
    }

    public void WaitForLine(string line)
    {
        Wait.For(() => Lines.Contains(line), "communicator line: " + line + "\nseen:\n" + string.Join("\n", Lines));
    }

    public void Dispose()
    {
        // The server is stopped before its contacts directory is deleted.
        Server.Stop();
        Directory.Delete(m_dir, true);
    }
}

/// <summary>
/// The add-in started by the Outlook host stand-in in a child process, connected to a
/// communicator stand-in in this process (or to the Skype for Business stand-in when lyncClient
/// is given, with source = s4b in its settings).
/// </summary>
public sealed class AddInSession : IDisposable
{
    public readonly string Home = Wait.TempDir();
    public readonly CommunicatorRun Communicator;
    private readonly Process m_host;
    private readonly StringBuilder m_output = new StringBuilder();
    private readonly string m_logFile;

    public AddInSession(string contacts = null, string settings = "", string lyncClient = null, string lyncName = null)
    {
        contacts = contacts ?? CommunicatorRun.SampleContacts;
        Communicator = new CommunicatorRun(CommunicatorRun.FreePort(), contacts);
        // The extra settings are appended after the address, so "source = s4b" ends up in the same
        // section.
        string configDir = Wait.WriteSettings(Path.Combine(Home, ".config"), "websocket_address = ws://localhost:" + Communicator.Port + "/\n" + settings);
        m_logFile = Path.Combine(configDir, "OutlookPluginDLL.log");
        File.WriteAllText(Path.Combine(Home, "lync.txt"), lyncClient ?? "");
        if (lyncName != null)
        {
            string keyDir = Path.Combine(Home, ".mono", "registry", "CurrentUser", "software", "microsoft", "office", "16.0", "lync");
            Directory.CreateDirectory(keyDir);
            File.WriteAllText(Path.Combine(keyDir, "values.xml"), "<values>\n<value name=\"LyncName\"\ntype=\"string\">" + lyncName + "</value>\n</values>");
        }
        string hostDir = Path.Combine(Wait.Root, "stubs", "OutlookHost", "bin", "Debug", "net48");
        ProcessStartInfo start = new ProcessStartInfo("mono", "OutlookHost.exe mailbox.txt")
        {
            WorkingDirectory = hostDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        start.EnvironmentVariables["HOME"] = Home;
        // XDG_CONFIG_HOME, which ConnectorTests set in this process, is removed for the child. The
        // add-in then uses HOME/.config, the XDG default, where the settings were written.
        start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
        // MONO_IOMAP=all lets Mono resolve Windows-style paths without regard to case or
        // separators.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        if (lyncClient != null)
        {
            start.EnvironmentVariables["LYNC_STANDIN_FILE"] = Path.Combine(Home, "lync.txt");
        }
        m_host = Process.Start(start);
        // Each output line is appended under a lock because it arrives on a reader thread while
        // Output reads.
        m_host.OutputDataReceived += (sender, e) => { lock (m_output) m_output.AppendLine(e.Data); };
        m_host.BeginOutputReadLine();
        // Startup is complete once the add-in has logged the last contact's email, taken from
        // field 1 of the final contact line. With an s4b client, the wait is instead for its
        // client state log line.
        string lastEmail = contacts.Trim().Split('\n').Last().Split('|')[1];
        WaitForLog(lyncClient != null ? "Client state" : "Email = " + lastEmail);
    }

    public string Log
    {
        get
        {
            if (File.Exists(m_logFile) == false) return "";
            // The add-in keeps the log open for writing, so it is opened with FileShare.ReadWrite.
            // A missing file reads as empty.
            using (StreamReader reader = new StreamReader(new FileStream(m_logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }

    public string Output
    {
        get { lock (m_output) return m_output.ToString(); }
    }

    public void WaitForLog(string text)
    {
        Wait.For(() => Log.Contains(text), "log text: " + text + "\nhost output:\n" + Output);
    }

    /// <summary>
    /// Types the commands into the host and returns what it printed for them.
    /// </summary>
    public string Run(params string[] commands)
    {
        // Only output after this point is returned. The trailing "?" makes the host print its
        // command help, and the wait for "Commands:" tells when every earlier command has run. The
        // host echoes redirected input, so the result also holds "> command" lines.
        int start = Output.Length;
        foreach (string command in commands.Concat(new[] { "?" }))
        {
            m_host.StandardInput.WriteLine(command);
        }
        m_host.StandardInput.Flush();
        Wait.For(() => Output.Substring(start).Contains("Commands:"), "the host to run " + string.Join("; ", commands));
        return Output.Substring(start);
    }

    public void Quit()
    {
        m_host.StandardInput.WriteLine("quit");
        m_host.StandardInput.Flush();
        m_host.WaitForExit(20000);
    }

    /// <summary>
    /// The host is asked to quit and killed only if it has not exited. Its HOME is deleted after it
    /// has ended.
    /// </summary>
    public void Dispose()
    {
        if (m_host.HasExited == false)
        {
            Quit();
        }
        if (m_host.HasExited == false)
        {
            m_host.Kill();
        }
        Communicator.Dispose();
        Directory.Delete(Home, true);
    }
}
