// The add-in while it runs, each in a session of its own: communicator events, Outlook's contacts
// cache upkeep, and shutdown.
using System.IO;
using Xunit;

public class AddInEventTests
{
    /// <summary>
    /// Checks the chat entry for sender 2 before and after a communicator event. It starts enabled
    /// and must turn disabled once the add-in has logged the event. Sender 1 keeps chat enabled
    /// only when the event removed contact 2 alone.
    /// </summary>
    private static void menuTurnsOffAfter(string command, string logged)
    {
        using (AddInSession addIn = new AddInSession())
        {
            Assert.Contains("IDmailCtxChat: visible=True enabled=True", addIn.Run("select 2", "rightclick"));
            addIn.Communicator.Server.Execute(command);
            addIn.WaitForLog(logged);
            Assert.Contains("IDmailCtxChat: visible=True enabled=False", addIn.Run("select 2", "rightclick"));
            Assert.Contains(command == "remove 2" ? "IDmailCtxChat: visible=True enabled=True" : "IDmailCtxChat: visible=True enabled=False", addIn.Run("select 1", "rightclick"));
        }
    }

    [Fact]
    public void RemovedContactLosesItsEntries()
    {
        menuTurnsOffAfter("remove 2", "Contact Removed, ID: 2");
    }

    [Fact]
    public void ZeroCapabilitiesTurnTheMenuOff()
    {
        menuTurnsOffAfter("caps 0", "Received session capabilities : 0");
    }

    [Fact]
    public void SignOutTurnsTheMenuOff()
    {
        menuTurnsOffAfter("signout", "User Sign-out");
    }

    [Fact]
    public void ContactsFolderChangesReachTheSenderLookup()
    {
        using (AddInSession addIn = new AddInSession())
        {
            Assert.Contains("\"Business: +1 555 0100\"", addIn.Run("select 1", "rightclick"));
            Assert.Contains("\"Business: +1 555 0199\"", addIn.Run("change 1 BusinessTelephoneNumber=+1 555 0199", "select 1", "rightclick"));
            // After contact 1 gains a second email address, inbox item 5 is expected to show
            // contact 1's edited business number, so that address must now lead to the same cached
            // contact.
            Assert.Contains("\"Business: +1 555 0199\"", addIn.Run("change 1 Email2Address=alice.home@example.com", "folder inbox", "select 5", "rightclick"));
            // Moving the contact to deleted items takes it out of the lookup under both addresses,
            // so neither item 1 nor item 5 shows a business entry.
            Assert.DoesNotContain("Business:", addIn.Run("move 1 deleted", "select 1", "rightclick"));
            Assert.DoesNotContain("Business:", addIn.Run("select 5", "rightclick"));
            // The host's add command takes pipe-separated fields. A new contact with the old
            // address brings a phone entry back, now its Car number.
            Assert.Contains("\"Car: +1 555 0900\"", addIn.Run("add contact|Alice Again|alice@example.com|SMTP||Car=+1 555 0900", "select 1", "rightclick"));
        }
    }

    [Fact]
    public void ShutdownResetsTheWindowValueClosesTheConnectionAndWritesTheLog()
    {
        using (AddInSession addIn = new AddInSession())
        {
            addIn.Quit();
            addIn.Communicator.WaitForLine("Client disconnected");
            Assert.Contains("Closing the log file", addIn.Log);
            // Mono keeps the current user's registry as values.xml files under
            // HOME/.mono/registry, so the value the add-in writes on shutdown is read from the
            // session's own HOME.
            string values = File.ReadAllText(Path.Combine(addIn.Home, ".mono", "registry", "CurrentUser", "software", "telriria", "melmefen", "olwnd", "values.xml"));
            Assert.Contains("<value name=\"wnd\"\ntype=\"int\">0</value>", values);
        }
    }
}

public class SkypeForBusinessAddIn : System.IDisposable
{
    public readonly AddInSession Session = new AddInSession(settings: "source = s4b\n", lyncName: "Skype for Business",
        lyncClient: "state=SignedIn\nsip:alice@example.com|alice@example.com|Alice Example\nsip:bob@example.com|bob@example.com|Bob Example\n");

    public void Dispose()
    {
        Session.Dispose();
    }
}

/// <summary>
/// All tests here share one fixture session, so they only select and click and change no state.
/// </summary>
public class SkypeForBusinessTests : IClassFixture<SkypeForBusinessAddIn>
{
    private readonly AddInSession m_addIn;

    public SkypeForBusinessTests(SkypeForBusinessAddIn fixture)
    {
        m_addIn = fixture.Session;
    }

    [Fact]
    public void MenuNamesTheClientAndFollowsItsSessionCapabilities()
    {
        string menu = m_addIn.Run("folder inbox", "select 1", "rightclick");
        Assert.Contains("IDmailCtxIDDynamicCallMenuSubMenu-0: enabled=True label=\"Call with Skype for Business\"", menu);
        Assert.Contains("IDmailCtxIDDynamicPhoneCallMenu: visible=True enabled=False", menu);
        Assert.Contains("IDmailCtxIDDynamicVideoMenuSubMenu-1: enabled=True", menu);
        Assert.Contains("IDmailCtxChat: visible=True enabled=False", m_addIn.Run("select 1,2", "rightclick"));
    }

    [Theory]
    [InlineData("IDmailCtxChat", "InstantMessage with sip:alice@example.com")]
    [InlineData("IDmailCtxIDDynamicCallMenuSubMenu-0", "AudioVideo with sip:alice@example.com")]
    [InlineData("IDmailCtxIDDynamicVideoMenuSubMenu-0", "Video with sip:alice@example.com")]
    [InlineData("IDmailCtxIDDynamicCallMenuSubMenu-2", "AudioVideo with tel:+1 555 0101")]
    public void EachActionStartsItsConversation(string button, string conversation)
    {
        Assert.Contains("S4B conversation: " + conversation, m_addIn.Run("folder inbox", "select 1", "rightclick", "click " + button));
    }
}
