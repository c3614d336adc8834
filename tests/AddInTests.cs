// The add-in as the Outlook host stand-in joins it: startup and connection, the context menu's
// visibility and enabled states, its dynamic menus, and each menu action arriving at the
// communicator stand-in (one session shared by the tests of this class).
using System;
using Xunit;

/// <summary>
/// Contact 0 is appended last, so AddInSession's startup wait, which looks for the last contact's
/// email in the log, also covers it.
/// </summary>
public class WebSocketAddIn : IDisposable
{
    // Contact 0 makes the add-in check whether the presence source changed.
    public readonly AddInSession Session = new AddInSession(CommunicatorRun.SampleContacts + "0|zero@example.com||1\n");

    public void Dispose()
    {
        Session.Dispose();
    }
}

/// <summary>
/// One session serves every test here and their order is not fixed, so each test sets its folder
/// and selection itself instead of relying on an earlier one.
/// </summary>
public class AddInTests : IClassFixture<WebSocketAddIn>
{
    private readonly AddInSession m_addIn;

    public AddInTests(WebSocketAddIn fixture)
    {
        m_addIn = fixture.Session;
    }

    private void clickAndExpect(string selection, string button, string request)
    {
        m_addIn.Run("folder inbox", "select " + selection, "rightclick", "click " + button);
        m_addIn.Communicator.WaitForLine("Request startCommunication " + request);
    }

    [Fact]
    public void StartsConnectsAndShowsTheMenuForAKnownSender()
    {
        Assert.Contains("Outlook Add-In for MELMEFEN", m_addIn.Log);
        Assert.Contains("Connected to communicator at ws://localhost:" + m_addIn.Communicator.Port + "/", m_addIn.Log);
        string menu = m_addIn.Run("folder inbox", "select 1", "rightclick");
        Assert.Contains("IDmailCtxChat: visible=True enabled=True label=\"Chat\"", menu);
        Assert.Contains("IDmailCtxIDDynamicPhoneCallMenu: visible=True enabled=True label=\"Call from phone\"", menu);
        // Entry 0 of the call submenu is the product entry with an empty tag. Number entries carry
        // their label as their tag.
        Assert.Contains("IDmailCtxIDDynamicCallMenuSubMenu-0: enabled=True label=\"Call with MELMEFEN\" tag=\"\"", menu);
        Assert.Contains("IDmailCtxIDDynamicCallMenuSubMenu-2: enabled=True label=\"Mobile: +1 555 0101\" tag=\"Mobile: +1 555 0101\"", menu);
    }

    [Fact]
    public void MenuIsHiddenInExcludedFoldersAndWithoutSelection()
    {
        // The sent folder hides the menu. A bare "select" clears the selection, and the host then
        // shows no item menu at all.
        Assert.Contains("IDmailCtxChat: visible=False", m_addIn.Run("folder sent", "select 1", "rightclick"));
        Assert.Contains("No item context menu", m_addIn.Run("folder inbox", "select", "rightclick"));
    }

    [Fact]
    public void CapabilitiesOfTheSelectedPeopleTurnEntriesOff()
    {
        // Carol can chat, call and video-call, but not call from a phone.
        string menu = m_addIn.Run("folder inbox", "select 1,3", "rightclick");
        Assert.Contains("IDmailCtxIDDynamicPhoneCallMenu: visible=True enabled=False", menu);
        Assert.Contains("IDmailCtxIDDynamicVideoMenu: visible=True enabled=True", menu);
        Assert.Contains("IDmailCtxChat: visible=True enabled=False", m_addIn.Run("select 4", "rightclick"));
    }

    [Fact]
    public void ContactWithoutEmailIsCalledByItsFirstPhoneNumber()
    {
        // The contacts folder uses the IDcontactCtx menu IDs. Contact 3 has no email, so chat is
        // off, and the product entry calls its first phone number as a CtVoIP_ID request.
        string menu = m_addIn.Run("folder contacts", "select 3", "rightclick", "click IDcontactCtxIDDynamicCallMenuSubMenu-0");
        Assert.Contains("Context menu ContextMenuContactItem", menu);
        Assert.Contains("IDcontactCtxChat: visible=True enabled=False", menu);
        Assert.Contains("IDcontactCtxIDDynamicCallMenuSubMenu-1: enabled=True label=\"Mobile: +1 555 0400\"", menu);
        m_addIn.Communicator.WaitForLine("Request startCommunication CtVoIP_ID: +1 555 0400");
    }

    [Fact]
    public void ContactZeroFindsNoRestartNeeded()
    {
        Assert.Contains("Re-initialize not needed", m_addIn.Log);
    }

    [Fact]
    public void ChatSendsTheContactIds()
    {
        clickAndExpect("1", "IDmailCtxChat", "CtIm_ID: 1 (alice@example.com)");
        clickAndExpect("1,2", "IDmailCtxChat", "CtIm_ID: 1 (alice@example.com), 2 (bob@example.com)");
    }

    [Fact]
    public void CallWithProductUsesTheSingleOrListType()
    {
        // With one person the call uses the single type; with two it switches to the list type.
        // For product calls the list type is CtIm_IDList.
        clickAndExpect("1", "IDmailCtxIDDynamicCallMenuSubMenu-0", "CtVoIP_ID: 1 (alice@example.com)");
        clickAndExpect("1,2", "IDmailCtxIDDynamicCallMenuSubMenu-0", "CtIm_IDList: 1 (alice@example.com), 2 (bob@example.com)");
    }

    [Fact]
    public void CallFromPhoneWithProductUsesTheSingleOrListType()
    {
        clickAndExpect("1", "IDmailCtxIDDynamicPhoneCallMenuSubMenu-0", "CtXsiCallFromPhone: 1 (alice@example.com)");
        clickAndExpect("1,2", "IDmailCtxIDDynamicPhoneCallMenuSubMenu-0", "CtXsiCallFromPhoneList: 1 (alice@example.com), 2 (bob@example.com)");
    }

    [Fact]
    public void VideoCallWithProductUsesTheSingleOrListType()
    {
        clickAndExpect("1", "IDmailCtxIDDynamicVideoMenuSubMenu-0", "CtVideoCall: 1 (alice@example.com)");
        clickAndExpect("1,2", "IDmailCtxIDDynamicVideoMenuSubMenu-0", "CtVideoCallList: 1 (alice@example.com), 2 (bob@example.com)");
    }

    [Fact]
    public void CallNumberSendsTheNumberAfterTheLabel()
    {
        // The label is "Mobile: " plus the number, and only the part after the label is sent. For
        // example, SubMenu-2 on item 1 sends "CtVoIPCall: +1 555 0101".
        clickAndExpect("1", "IDmailCtxIDDynamicCallMenuSubMenu-2", "CtVoIPCall: +1 555 0101");
    }

    [Fact]
    public void CallFromPhoneNumberSendsTheNumberAfterTheLabel()
    {
        clickAndExpect("1", "IDmailCtxIDDynamicPhoneCallMenuSubMenu-1", "CtXsiCall: +1 555 0100");
    }

    [Fact]
    public void VideoCallNumberSendsTheNumberAfterTheLabel()
    {
        clickAndExpect("2", "IDmailCtxIDDynamicVideoMenuSubMenu-1", "CtVideoCall: +1 555 0200");
    }
}
