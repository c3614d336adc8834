// The add-in's contact directory (MELMEFENEventWrapperManager): its lookup, replace, remove and
// wipe rules and the capability tags the menus search.
using System.Collections.Generic;
using AlriLin;
using Xunit;

public class ManagerTests
{
    /// <summary>
    /// Builds properties in the shape the communicator delivers, with capabilities as a string. The
    /// numeric capabilities are passed to the manager separately.
    /// </summary>
    private static Dictionary<string, string> contact(string id, string email, string jid, string caps)
    {
        return new Dictionary<string, string> { { "ContactID", id }, { "Email", email }, { "Jid", jid }, { "ContactCapabilities", caps } };
    }

    [Fact]
    public void ContactsAreFoundByEmailThenJidWithoutRegardToCase()
    {
        MELMEFENEventWrapperManager manager = new MELMEFENEventWrapperManager();
        manager.AddContactFromCommunicator(7, contact("7", "a@x", "a@im", "13"), 13);
        // Contact 8's Jid equals contact 7's email, yet that address finds 7, so email matches win
        // over Jid matches.
        manager.AddContactFromCommunicator(8, contact("8", "b@x", "a@x", "1"), 1);
        Assert.Equal(7, manager.getContactId("A@X"));
        // Matching ignores case, but the Lync form returns the address as stored.
        Assert.Equal("a@x", manager.getContactIdForLync("A@X"));
        Assert.Equal(7, manager.getContactId("A@IM"));
        Assert.Equal("a@im", manager.getContactIdForLync("A@im"));
        Assert.Equal(13, manager.getCommunicationCapabilities("a@im"));
        // An unknown address gives -1, an empty string and capabilities 0.
        Assert.Equal(-1, manager.getContactId("c@x"));
        Assert.Equal("", manager.getContactIdForLync("c@x"));
        Assert.Equal(0, manager.getCommunicationCapabilities("c@x"));
    }

    [Fact]
    public void ReAddingReplacesAndRemovingDropsTheAddresses()
    {
        MELMEFENEventWrapperManager manager = new MELMEFENEventWrapperManager();
        manager.AddContactFromCommunicator(7, contact("7", "a@x", "", "13"), 13);
        // Re-adding ID 7 replaces its entry. Capabilities come from the numeric argument (0 here),
        // not from the unparsable string.
        manager.AddContactFromCommunicator(7, contact("7", "a@x", "", "not a number"), 0);
        Assert.Equal(0, manager.getCommunicationCapabilities("a@x"));
        // A second ID claiming the same email takes the address over. Its ContactID property is
        // empty, so the ID lookup gives -1 even though the entry reports capabilities 1 and was
        // added as 9.
        manager.AddContactFromCommunicator(9, contact("", "a@x", "", "1"), 1);
        Assert.Equal(-1, manager.getContactId("a@x"));
        Assert.Equal(1, manager.getCommunicationCapabilities("a@x"));
        manager.RemoveContact(9);
        // Removing an unknown ID throws nothing. Removing 9 frees the address, so capabilities
        // fall back to 0.
        manager.RemoveContact(42);
        Assert.Equal(0, manager.getCommunicationCapabilities("a@x"));

        // A contact re-added with new addresses is no longer found by its old ones.
        manager.AddContactFromCommunicator(5, contact("5", "old@x", "old@im", "13"), 13);
        // The second add replaces contact 5's entry, so the old addresses no longer find it.
        manager.AddContactFromCommunicator(5, contact("5", "new@x", "new@im", "13"), 13);
        Assert.Equal(-1, manager.getContactId("old@x"));
        Assert.Equal(5, manager.getContactId("new@im"));
        manager.RemoveContact(5);
        Assert.Equal(0, manager.getCommunicationCapabilities("old@im"));
    }

    [Fact]
    public void ZeroCapabilitiesAndSignOutForgetEveryContact()
    {
        MELMEFENEventWrapperManager manager = new MELMEFENEventWrapperManager();
        manager.AddContactFromCommunicator(7, contact("7", "a@x", "a@im", "13"), 13);
        // Non-zero session capabilities leave the contacts in place; only 0 wipes them.
        manager.gotSessionCapabilities(5);
        Assert.Equal(7, manager.getContactId("a@im"));
        manager.gotSessionCapabilities(0);
        Assert.Equal(-1, manager.getContactId("a@im"));

        manager.AddContactFromCommunicator(7, contact("7", "a@x", "a@im", "13"), 13);
        manager.gotSessionCapabilities(5);
        manager.m_IsUsingLyncWrapper = true;
        // In s4b mode an unknown address falls back to the session capabilities, here 5, instead
        // of 0.
        Assert.Equal(5, manager.getCommunicationCapabilities("unknown@x"));
        // signOut resets the session capabilities to 0 and also forgets every contact.
        manager.signOut();
        Assert.Equal(0, manager.sessionCapabilities);
        Assert.Equal(-1, manager.getContactId("a@x"));
    }

    [Fact]
    public void CapabilityTagsComeInAFixedOrder()
    {
        MELMEFENEventWrapperManager manager = new MELMEFENEventWrapperManager();
        // Zero decodes to an empty string. Tags are bracketed and keep one fixed order, as the
        // all-tags value 511 shows.
        Assert.Equal("", manager.decodeCommunicationCapabilitiesCode(0));
        Assert.Equal("[chat][voip_call]", manager.decodeCommunicationCapabilitiesCode(5));
        Assert.Equal("[chat][file_transfer][voip_call][video_call][sms][share][group_chat][cap_contacts][xsi_call]", manager.decodeCommunicationCapabilitiesCode(511));
    }
}
