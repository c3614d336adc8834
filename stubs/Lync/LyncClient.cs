/*
 * Stand-in for the Skype for Business (Lync 2013) client SDK, Microsoft.Lync.Model: only the types
 * and members MELMEFENLyncWrapper calls. The "client" is a text file named by the environment
 * variable LYNC_STANDIN_FILE: a line "state=SignedIn" (or another ClientState name) and one line
 * per contact, "uri|email" (a "|name" after it is for the reader). No file means no client
 * running. The file is watched, so rewriting it while running changes the state and raises
 * StateChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model
{
    /// <summary>
    /// Fewer states than the SDK's ClientState, which also has values such as Uninitialized and
    /// ShuttingDown; a file naming one of those makes Enum.Parse in load throw.
    /// </summary>
    public enum ClientState
    {
        Invalid,
        SignedOut,
        SigningIn,
        SignedIn,
        SigningOut
    }

    public enum ContactInformationType
    {
        PrimaryEmailAddress
    }

    public class ClientNotFoundException : Exception
    {
        public ClientNotFoundException(string message) : base(message) { }
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        public ClientState OldState { get; internal set; }
        public ClientState NewState { get; internal set; }
    }

    public class Contact
    {
        internal Dictionary<ContactInformationType, object> m_information = new Dictionary<ContactInformationType, object>();

        internal Contact(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }

        public object GetContactInformation(ContactInformationType type)
        {
            object value;
            return m_information.TryGetValue(type, out value) ? value : null;
        }
    }

    public class Group : IEnumerable<Contact>
    {
        internal List<Contact> m_contacts = new List<Contact>();

        public IEnumerator<Contact> GetEnumerator()
        {
            return m_contacts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ContactManager
    {
        internal List<Group> m_groups = new List<Group>();

        public IList<Group> Groups
        {
            get { return m_groups; }
        }

        /// <summary>
        /// A listed contact, or a new one for any other address (a tel: number, say).
        /// </summary>
        public Contact GetContactByUri(string uri)
        {
            foreach (Group group in m_groups)
            {
                foreach (Contact contact in group)
                {
                    if (string.Equals(contact.Uri, uri, StringComparison.OrdinalIgnoreCase))
                    {
                        return contact;
                    }
                }
            }
            return new Contact(uri);
        }
    }

    public class LyncClient
    {
        private static LyncClient m_client;
        private readonly string m_strFile;
        private FileSystemWatcher m_watcher;

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;

        public ClientState State { get; private set; }
        public ContactManager ContactManager { get; private set; }
        public ConversationManager ConversationManager { get; private set; }

        private LyncClient(string strFile)
        {
            m_strFile = strFile;
            ConversationManager = new ConversationManager();
            load();
            m_watcher = new FileSystemWatcher(Path.GetDirectoryName(Path.GetFullPath(strFile)), Path.GetFileName(strFile));
            m_watcher.Changed += (sender, e) => reload();
            m_watcher.EnableRaisingEvents = true;
        }

        public static LyncClient GetClient()
        {
            string strFile = Environment.GetEnvironmentVariable("LYNC_STANDIN_FILE");
            if (string.IsNullOrEmpty(strFile) || File.Exists(strFile) == false)
            {
                throw new ClientNotFoundException("The client is not running");
            }
            if (m_client == null || m_client.m_strFile != strFile)
            {
                m_client = new LyncClient(strFile);
            }
            return m_client;
        }

        private void load()
        {
            ClientState state = ClientState.Invalid;
            Group group = new Group();
            foreach (string strLine in File.ReadAllLines(m_strFile))
            {
                if (strLine.StartsWith("state="))
                {
                    state = (ClientState)Enum.Parse(typeof(ClientState), strLine.Substring(6).Trim());
                    continue;
                }
                string[] fields = strLine.Split('|');
                if (fields.Length < 2)
                {
                    continue;
                }
                Contact contact = new Contact(fields[0].Trim());
                contact.m_information[ContactInformationType.PrimaryEmailAddress] = fields[1].Trim();
                group.m_contacts.Add(contact);
            }
            // A new ContactManager is made on each load, so one fetched before the file is
            // rewritten keeps the old contacts; the SDK's client keeps the same ContactManager
            // while it runs.
            ContactManager = new ContactManager();
            ContactManager.m_groups.Add(group);
            State = state;
        }

        private void reload()
        {
            ClientState oldState = State;
            try
            {
                load();
            }
            catch (IOException)
            {
                return;
            }
            if (oldState != State && StateChanged != null)
            {
                StateChanged(this, new ClientStateChangedEventArgs { OldState = oldState, NewState = State });
            }
        }
    }
}
