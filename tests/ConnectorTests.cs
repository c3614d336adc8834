// The connector layer (src/TelriRia) through its real classes: wrapper choice from the settings
// file (read by IniFileHelper through the Win32 stand-in), the default dial service, the WebSocket
// wrapper against the communicator stand-in and the s4b wrapper against the SDK stand-in.
using System;
using System.IO;
using System.Threading;
using TelriRia;
using Xunit;

/// <summary>
/// Each test points XDG_CONFIG_HOME at a fresh temporary directory, so the settings file written by
/// Wait.WriteSettings is the one the connector reads. Dispose clears the variable again; it is
/// process-wide.
/// </summary>
public class ConnectorTests : IDisposable
{
    private readonly string m_configHome = Wait.TempDir();

    public ConnectorTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_configHome);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
    }

    private static bool usesLync(bool outlook2010)
    {
        // Builds a connector only to read which wrapper it chose. The last argument is the
        // outlook2010 flag.
        return new MelmefenAPIConnector("guid", false, new RecordingObserver(), outlook2010).usingLyncWrapper;
    }

    [Fact]
    public void ConnectorPicksTheWrapperFromThePresenceSource()
    {
        // With no settings file the WebSocket wrapper is used. "source = s4b" selects the s4b
        // wrapper, except when outlook2010 is true. "source = communicator" selects WebSocket
        // again.
        Assert.False(usesLync(false));
        Wait.WriteSettings(m_configHome, "source = s4b\n");
        Assert.True(usesLync(false));
        Assert.False(usesLync(true));
        Wait.WriteSettings(m_configHome, "source = communicator\n");
        Assert.False(usesLync(false));
    }

    /// <summary>
    /// Voice calls to numbers follow the default dial service. 100 goes out as CtVoIPCall. After
    /// "VideoCall", 101 becomes CtVideoCall while the chat request keeps CtIm_ID. After "XsiCall",
    /// 102 becomes CtXsiCall. After lower-case "videocall", 103 is expected as plain CtVoIPCall.
    /// </summary>
    [Fact]
    public void VoiceCallsFollowTheDefaultDialService()
    {
        using (CommunicatorRun communicator = new CommunicatorRun(CommunicatorRun.FreePort(), CommunicatorRun.SampleContacts))
        {
            Wait.WriteSettings(m_configHome, "websocket_address = ws://localhost:" + communicator.Port + "/\n");
            MelmefenAPIConnector connector = new MelmefenAPIConnector("guid", false, new RecordingObserver(), false);
            connector.Init();
            // Init connects asynchronously, so isConnected is polled as the wait condition.
            Wait.For(connector.isConnected, "connection");
            connector.startCommunication(CommunicationType.CtVoIPCall, "100");
            connector.setDefaultDialServiceType("VideoCall");
            connector.startCommunication(CommunicationType.CtVoIPCall, "101");
            connector.startCommunication(CommunicationType.CtIm_ID, "1");
            connector.setDefaultDialServiceType("XsiCall");
            connector.startCommunication(CommunicationType.CtVoIPCall, "102");
            connector.setDefaultDialServiceType("videocall");
            connector.startCommunication(CommunicationType.CtVoIPCall, "103");
            // All requests travel in order over the one connection, so once 103 is logged the
            // earlier lines are checked without waiting.
            communicator.WaitForLine("Request startCommunication CtVoIPCall: 103");
            Assert.Contains("Request startCommunication CtVoIPCall: 100", communicator.Lines);
            Assert.Contains("Request startCommunication CtVideoCall: 101", communicator.Lines);
            Assert.Contains("Request startCommunication CtIm_ID: 1 (alice@example.com)", communicator.Lines);
            Assert.Contains("Request startCommunication CtXsiCall: 102", communicator.Lines);
            connector.cleanUpConnection();
        }
    }

    [Fact]
    public void WebSocketWrapperKeepsTryingThenPassesEventsBothWays()
    {
        int port = CommunicatorRun.FreePort();
        Wait.WriteSettings(m_configHome, "websocket_address = ws://localhost:" + port + "/\n");
        RecordingObserver observer = new RecordingObserver();
        TelriRiaWrapper wrapper = new TelriRiaWrapper("guid", observer, false, false);
        wrapper.initializeConnection();
        Thread.Sleep(300);
        Assert.False(wrapper.isConnected());
        using (CommunicatorRun communicator = new CommunicatorRun(port, CommunicatorRun.SampleContacts))
        {
            // Observer strings list properties sorted by key. Contact 3's empty Jid leaves nothing
            // after "Jid=".
            observer.WaitFor("contact 3 ContactCapabilities=13,ContactID=3,Email=carol@example.com,Jid= 13");
            Assert.Contains("caps 271", observer.Events);
            Assert.Contains("contact 1 ContactCapabilities=271,ContactID=1,Email=alice@example.com,Jid=alice@im.example.com 271", observer.Events);
            Assert.True(wrapper.isClientRunning());
            Assert.Equal(271, wrapper.getCommunicatorSessionCapabilities());

            wrapper.startCommunication(CommunicationType.CtIm_IDList, "1,2");
            communicator.WaitForLine("Request startCommunication CtIm_IDList: 1 (alice@example.com), 2 (bob@example.com)");
            communicator.Server.Execute("remove 2");
            observer.WaitFor("removed 2");
            communicator.Server.Execute("caps 5");
            observer.WaitFor("caps 5");
            Assert.Equal(5, wrapper.getCommunicatorSessionCapabilities());
            communicator.Server.Execute("signout");
            // "signedOut False" means the sign-out came from the communicator, not from the s4b
            // client.
            observer.WaitFor("signedOut False");
        }
        // Leaving the using block stops the server; the wrapper then reports connection state 0.
        observer.WaitFor("state 0");
        Assert.False(wrapper.isConnected());
        wrapper.clearConnection();
    }

    /// <summary>
    /// The s4b wrapper reads client state from the file named by LYNC_STANDIN_FILE. With no file
    /// the client is not running. Once the file says SignedIn, a second initializeConnection
    /// reports the capabilities and the one contact, whose Jid equals its email.
    /// </summary>
    [Fact]
    public void LyncWrapperFollowsTheClientState()
    {
        string file = Path.Combine(Wait.TempDir(), "lync.txt");
        Environment.SetEnvironmentVariable("LYNC_STANDIN_FILE", file);
        RecordingObserver observer = new RecordingObserver();
        MELMEFENLyncWrapper wrapper = new MELMEFENLyncWrapper("guid", observer, false);
        wrapper.initializeConnection();
        Assert.False(wrapper.isClientRunning());

        File.WriteAllText(file, "state=SignedIn\nsip:alice@example.com|alice@example.com|Alice Example\n");
        wrapper.initializeConnection();
        Assert.Equal(new[] { "caps 13", "contact 1 ContactCapabilities=13,ContactID=1,Email=alice@example.com,Jid=alice@example.com 13" }, observer.Events);
        Assert.True(wrapper.isConnected());

        // The wrapper prints conversations to standard output, so Console.Out is swapped for a
        // StringWriter and restored in finally even if a call throws.
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            wrapper.startCommunication(CommunicationType.CtIm_ID, "alice@example.com");
            wrapper.startCommunication(CommunicationType.CtVideoCall, "alice@example.com");
            wrapper.startCommunication(CommunicationType.CtVoIPCall, "+1 555 0101");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal("S4B conversation: InstantMessage with sip:alice@example.com\nS4B conversation: Video with sip:alice@example.com\nS4B conversation: AudioVideo with tel:+1 555 0101\n", printed.ToString());

        // The switch to SignedOut is noticed without another initializeConnection. The observer
        // sees a sign-out from the client and capabilities dropping to 0.
        File.WriteAllText(file, "state=SignedOut\n");
        observer.WaitFor("signedOut True");
        Assert.Contains("caps 0", observer.Events);
        Assert.False(wrapper.isConnected());
        Assert.Equal(0, wrapper.getCommunicatorSessionCapabilities());
        wrapper.clearConnection();
        Environment.SetEnvironmentVariable("LYNC_STANDIN_FILE", null);
    }
}
