/*
 * Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): plain classes with only
 * the members the add-in calls. stubs/OutlookHost builds the mailbox and raises the events through
 * the internal members, as Outlook would on a user's action. There is no Exchange address book
 * here: GetRecipientFromID finds nothing and a property accessor holds no MAPI properties.
 */
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderDrafts = 16,
        olFolderJunk = 23
    }

    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeRemoteUserAddressEntry = 5,
        olSmtpAddressEntry = 30
    }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();
    public delegate void MAPIFolderEvents_12_BeforeItemMoveEventHandler(object Item, MAPIFolder MoveTo, ref bool Cancel);

    public class Application
    {
        internal Explorer m_explorer;

        public NameSpace Session { get; internal set; }

        public Explorer ActiveExplorer()
        {
            return m_explorer;
        }
    }

    public class NameSpace
    {
        internal Dictionary<OlDefaultFolders, MAPIFolder> m_defaultFolders = new Dictionary<OlDefaultFolders, MAPIFolder>();

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return m_defaultFolders[FolderType];
        }

        /// <summary>
        /// Null for every ID, where Outlook returns the Recipient for a valid entry ID and raises
        /// an error for an invalid one.
        /// </summary>
        public Recipient GetRecipientFromID(string EntryID)
        {
            return null;
        }
    }

    public class Panes
    {
    }

    public class Explorer
    {
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;

        public NameSpace Session { get; internal set; }
        public MAPIFolder CurrentFolder { get; private set; }
        public Selection Selection { get; private set; }
        public Panes Panes { get; internal set; }

        internal void SwitchFolder(MAPIFolder folder)
        {
            CurrentFolder = folder;
            Selection = new Selection(new List<object>());
            if (FolderSwitch != null)
            {
                FolderSwitch();
            }
        }

        internal void Select(List<object> items)
        {
            Selection = new Selection(items);
            if (SelectionChange != null)
            {
                SelectionChange();
            }
        }
    }

    /// <summary>
    /// Enumeration and Count only; Outlook's Selection also has a one-based Item indexer.
    /// </summary>
    public class Selection : IEnumerable
    {
        private readonly List<object> m_items;

        internal Selection(List<object> items)
        {
            m_items = items;
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }

    public class MAPIFolder
    {
        public event MAPIFolderEvents_12_BeforeItemMoveEventHandler BeforeItemMove;

        public string Name { get; internal set; }
        public string EntryID { get; internal set; }
        public string DefaultMessageClass { get; internal set; }
        public Items Items { get; internal set; }

        /// <summary>
        /// Moves the item as Outlook does: BeforeItemMove, which may cancel, then out of this
        /// folder's items and into the target's.
        /// </summary>
        internal bool Move(object item, MAPIFolder moveTo)
        {
            bool bCancel = false;
            if (BeforeItemMove != null)
            {
                BeforeItemMove(item, moveTo, ref bCancel);
            }
            if (bCancel == false)
            {
                Items.Remove(item);
                moveTo.Items.Add(item);
            }
            return bCancel == false;
        }
    }

    public class Items
    {
        internal List<object> m_items = new List<object>();

        public event ItemsEvents_ItemAddEventHandler ItemAdd;
        public event ItemsEvents_ItemChangeEventHandler ItemChange;
        public event ItemsEvents_ItemRemoveEventHandler ItemRemove;

        public int Count
        {
            get { return m_items.Count; }
        }

        /// <summary>
        /// One-based, as in Outlook.
        /// </summary>
        public object this[object Index]
        {
            get { return m_items[(int)Index - 1]; }
        }

        internal void Add(object item)
        {
            m_items.Add(item);
            if (ItemAdd != null)
            {
                ItemAdd(item);
            }
        }

        internal void Change(object item)
        {
            if (ItemChange != null)
            {
                ItemChange(item);
            }
        }

        internal void Remove(object item)
        {
            m_items.Remove(item);
            if (ItemRemove != null)
            {
                ItemRemove();
            }
        }
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress { get; internal set; }
    }

    public class AddressEntry
    {
        internal ExchangeUser m_exchangeUser;

        public OlAddressEntryUserType AddressEntryUserType { get; internal set; }

        public ExchangeUser GetExchangeUser()
        {
            return m_exchangeUser;
        }
    }

    public class Recipient
    {
        public AddressEntry AddressEntry { get; internal set; }

        /// <summary>
        /// True whenever an AddressEntry was set, with no address book lookup; Outlook's Resolve
        /// matches the recipient's name against the address books.
        /// </summary>
        public bool Resolve()
        {
            return AddressEntry != null;
        }
    }

    public class PropertyAccessor
    {
        /// <summary>
        /// Null for every schema name, where Outlook returns the property's value and raises an
        /// error when the property is not found.
        /// </summary>
        public object GetProperty(string SchemaName)
        {
            return null;
        }

        /// <summary>
        /// Ignores the value and returns an empty string, where Outlook turns a byte array into its
        /// hexadecimal text.
        /// </summary>
        public string BinaryToString(object Value)
        {
            return "";
        }
    }

    public class MailItem
    {
        public string Subject { get; internal set; }
        public string SenderName { get; internal set; }
        public string SenderEmailAddress { get; internal set; }
        public string SenderEmailType { get; internal set; }
        public AddressEntry Sender { get; internal set; }
    }

    public class ContactItem
    {
        public ContactItem()
        {
            PropertyAccessor = new PropertyAccessor();
        }

        public Application Application { get; internal set; }
        public PropertyAccessor PropertyAccessor { get; private set; }
        public string FullName { get; set; }
        public string Email1Address { get; set; }
        public string Email1AddressType { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public string IMAddress { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
    }
}
