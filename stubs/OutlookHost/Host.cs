/*
 * Stand-in for Outlook as the add-in's host: it does Outlook's part and no more. It sets the
 * version value Outlook's setup writes, builds a mailbox from an input file, creates the add-in as
 * the VSTO runtime does and asks it for its ribbon object. A right-click calls the callbacks the
 * ribbon XML names, by reflection, as Office does, and prints what comes back; a click calls the
 * control's onAction. Commands: folder <name>, select [n,n...], rightclick, click <id>,
 * add contact|..., change <n> <Property>=<value>, move <n> <folder>, quit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace OutlookHost
{
    public class Host : IServiceProvider, IRibbonUI
    {
        private static readonly string[][] m_folderNames =
        {
            new[] { "inbox", "Inbox", "IPM.Note" }, new[] { "contacts", "Contacts", "IPM.Contact" },
            new[] { "deleted", "Deleted Items", "IPM.Note" }, new[] { "drafts", "Drafts", "IPM.Note" },
            new[] { "journal", "Journal", "IPM.Activity" }, new[] { "outbox", "Outbox", "IPM.Note" },
            new[] { "sent", "Sent Items", "IPM.Note" }, new[] { "junk", "Junk Email", "IPM.Note" }
        };
        private static readonly OlDefaultFolders[] m_folderTypes =
        {
            OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderContacts, OlDefaultFolders.olFolderDeletedItems, OlDefaultFolders.olFolderDrafts,
            OlDefaultFolders.olFolderJournal, OlDefaultFolders.olFolderOutbox, OlDefaultFolders.olFolderSentMail, OlDefaultFolders.olFolderJunk
        };
        private readonly TextWriter m_output;
        private readonly Application m_application = new Application();
        private readonly Dictionary<string, MAPIFolder> m_folders = new Dictionary<string, MAPIFolder>();
        private AlriLin.ThisAddIn m_addIn;
        private IRibbonExtensibility m_ribbon;
        private XNamespace m_ns;
        private XElement m_customUI;
        private Dictionary<string, XElement> m_menuButtons = new Dictionary<string, XElement>();

        private class Control : IRibbonControl
        {
            public string Id { get; set; }
            public object Context { get; set; }
            public string Tag { get; set; }
        }

        public Host(TextWriter output)
        {
            m_output = output;
        }

        public void Start(string strMailboxFile)
        {
            Registry.SetValue(@"HKEY_CLASSES_ROOT\Outlook.Application\CurVer", "", "Outlook.Application.16");
            m_application.Session = new NameSpace();
            for (int i = 0; i < m_folderNames.Length; i++)
            {
                MAPIFolder folder = new MAPIFolder { Name = m_folderNames[i][1], DefaultMessageClass = m_folderNames[i][2], EntryID = "00000000" + i, Items = new Items() };
                m_folders[m_folderNames[i][0]] = folder;
                m_application.Session.m_defaultFolders[m_folderTypes[i]] = folder;
            }
            m_application.m_explorer = new Explorer { Session = m_application.Session, Panes = new Panes() };
            m_application.m_explorer.SwitchFolder(m_folders["inbox"]);
            foreach (string strLine in File.ReadAllLines(strMailboxFile).Where(l => l.Trim().Length > 0 && l.StartsWith("#") == false))
            {
                string[] fields = strLine.Split('|');
                if (fields[0] == "mail")
                {
                    m_folders[fields[1]].Items.m_items.Add(makeMail(fields));
                }
                else
                {
                    m_folders["contacts"].Items.m_items.Add(makeContact(fields));
                }
            }

            m_addIn = new AlriLin.ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), this);
            m_addIn.RuntimeStart();
            // The ribbon is requested only after RuntimeStart has run the add-in's initialization;
            // the VSTO runtime calls CreateRibbonExtensibilityObject before raising Startup, so
            // ribbon code that counts on Startup having run works here but not in Outlook.
            m_ribbon = m_addIn.RuntimeRequestRibbon();
            string strCustomUI = m_ribbon == null ? "" : m_ribbon.GetCustomUI("Microsoft.Outlook.Explorer");
            if (string.IsNullOrEmpty(strCustomUI))
            {
                m_output.WriteLine("The add-in gives no ribbon XML");
                return;
            }
            m_customUI = XElement.Parse(strCustomUI);
            m_ns = m_customUI.Name.Namespace;
            m_output.WriteLine("Add-in loaded, ribbon XML with " + m_customUI.Descendants(m_ns + "contextMenu").Count() + " context menus");
            callback((string)m_customUI.Attribute("onLoad"), this);
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Application) ? m_application : null;
        }

        /// <summary>
        /// Both Invalidate and InvalidateControl do nothing, where Office calls the invalidated
        /// controls' callbacks again on their next display; this host calls every callback on each
        /// rightclick anyway.
        /// </summary>
        public void Invalidate()
        {
        }

        public void InvalidateControl(string ControlID)
        {
        }

        private MailItem makeMail(string[] fields)
        {
            MailItem mail = new MailItem { SenderName = fields[2], SenderEmailAddress = fields[3], SenderEmailType = fields[4], Subject = fields[5] };
            mail.Sender = new AddressEntry { AddressEntryUserType = OlAddressEntryUserType.olSmtpAddressEntry };
            if (fields[4] == "EX")
            {
                mail.SenderEmailAddress = "/o=ExchangeLabs/ou=Exchange Administrative Group/cn=Recipients/cn=" + fields[3].Split('@')[0];
                mail.Sender = new AddressEntry { AddressEntryUserType = OlAddressEntryUserType.olExchangeUserAddressEntry, m_exchangeUser = new ExchangeUser { PrimarySmtpAddress = fields[3] } };
            }
            return mail;
        }

        private ContactItem makeContact(string[] fields)
        {
            ContactItem contact = new ContactItem { Application = m_application, FullName = fields[1] };
            contact.Email1Address = fields[2].Length > 0 ? fields[2] : null;
            contact.Email1AddressType = fields[3].Length > 0 ? fields[3] : null;
            contact.IMAddress = fields[4].Length > 0 ? fields[4] : null;
            foreach (string strPhone in fields[5].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] labelAndNumber = strPhone.Split('=');
                typeof(ContactItem).GetProperty(labelAndNumber[0] + "TelephoneNumber").SetValue(contact, labelAndNumber[1]);
            }
            return contact;
        }

        private string describe(object item)
        {
            MailItem mail = item as MailItem;
            if (mail != null)
            {
                return "Mail from " + mail.SenderName + " <" + mail.SenderEmailAddress + ">: " + mail.Subject;
            }
            ContactItem contact = (ContactItem)item;
            return "Contact " + contact.FullName + " <" + contact.Email1Address + ">";
        }

        /// <summary>
        /// Runs one typed command; false once the host has quit.
        /// </summary>
        public bool Execute(string strCommand)
        {
            string[] words = strCommand.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            Explorer explorer = m_application.m_explorer;
            try
            {
                switch (words.Length == 0 ? "" : words[0])
                {
                    case "folder":
                        explorer.SwitchFolder(m_folders[words[1]]);
                        m_output.WriteLine("Folder " + explorer.CurrentFolder.Name);
                        int n = 1;
                        foreach (object item in explorer.CurrentFolder.Items.m_items)
                        {
                            m_output.WriteLine("  " + (n++) + ". " + describe(item));
                        }
                        break;
                    case "select":
                        List<object> selected = words.Length < 2 ? new List<object>() : words[1].Split(',').Select(s => explorer.CurrentFolder.Items[int.Parse(s)]).ToList();
                        explorer.Select(selected);
                        m_output.WriteLine("Selected " + selected.Count + (selected.Count > 0 ? ": " + string.Join("; ", selected.Select(describe)) : ""));
                        break;
                    case "rightclick":
                        rightClick(explorer.Selection);
                        break;
                    case "click":
                        click(words[1], explorer.Selection);
                        break;
                    case "add":
                        m_folders["contacts"].Items.Add(makeContact(strCommand.Trim().Substring(4).Split('|')));
                        m_output.WriteLine("Contact added");
                        break;
                    case "change":
                        ContactItem contact = (ContactItem)m_folders["contacts"].Items[int.Parse(words[1])];
                        string[] propertyAndValue = words[2].Split(new[] { '=' }, 2);
                        typeof(ContactItem).GetProperty(propertyAndValue[0]).SetValue(contact, propertyAndValue[1].Length > 0 ? propertyAndValue[1] : null);
                        m_folders["contacts"].Items.Change(contact);
                        m_output.WriteLine("Contact changed: " + describe(contact));
                        break;
                    case "move":
                        object moved = m_folders["contacts"].Items[int.Parse(words[1])];
                        m_output.WriteLine(m_folders["contacts"].Move(moved, m_folders[words[2]]) ? "Moved to " + m_folders[words[2]].Name : "Move cancelled");
                        break;
                    case "quit":
                        m_addIn.RuntimeShutdown();
                        m_output.WriteLine("Outlook closed");
                        return false;
                    default:
                        m_output.WriteLine("Commands: folder <name>, select [n,n...], rightclick, click <id>, add contact|..., change <n> <Property>=<value>, move <n> <folder>, quit");
                        break;
                }
            }
            catch (System.Exception ex)
            {
                m_output.WriteLine("Error: " + ex.GetBaseException().ToString());
            }
            return true;
        }

        private void rightClick(Selection selection)
        {
            m_menuButtons.Clear();
            if (m_customUI == null || selection.Count == 0)
            {
                m_output.WriteLine("No item context menu");
                return;
            }
            // The menu is chosen by the first selected item's type, whatever the count; Outlook
            // shows ContextMenuMultipleItems when more than one item is selected, so a multi-item
            // selection here reaches a menu Outlook would not show.
            string strMenu = selection.Cast<object>().First() is ContactItem ? "ContextMenuContactItem" : "ContextMenuMailItem";
            m_output.WriteLine("Context menu " + strMenu);
            XElement menu = m_customUI.Descendants(m_ns + "contextMenu").First(m => (string)m.Attribute("idMso") == strMenu);
            foreach (XElement element in menu.Elements())
            {
                Control control = new Control { Id = (string)element.Attribute("id"), Context = selection, Tag = (string)element.Attribute("tag") ?? "" };
                bool bVisible = (bool)callback((string)element.Attribute("getVisible"), control);
                bool bEnabled = (bool)callback((string)element.Attribute("getEnabled"), control);
                callback((string)element.Attribute("getImage"), control);
                m_output.WriteLine("  " + control.Id + ": visible=" + bVisible + " enabled=" + bEnabled + " label=\"" + callback((string)element.Attribute("getLabel"), control) + "\"");
                m_menuButtons[control.Id] = element;
                // Office asks for a dynamic menu's content when the user opens it.
                if (element.Name.LocalName == "dynamicMenu" && bVisible && bEnabled)
                {
                    string strContent = (string)callback((string)element.Attribute("getContent"), control);
                    m_output.WriteLine("    content: " + strContent);
                    foreach (XElement button in XElement.Parse(strContent).Elements())
                    {
                        // For the content's buttons only getImage and getEnabled are called and
                        // the static label is read; Office also honors visible, getVisible and
                        // getLabel on these buttons.
                        Control subControl = new Control { Id = (string)button.Attribute("id"), Context = selection, Tag = (string)button.Attribute("tag") ?? "" };
                        callback((string)button.Attribute("getImage"), subControl);
                        m_output.WriteLine("    " + subControl.Id + ": enabled=" + callback((string)button.Attribute("getEnabled"), subControl) + " label=\"" + ((string)button.Attribute("label")).Trim() + "\" tag=\"" + subControl.Tag + "\"");
                        m_menuButtons[subControl.Id] = button;
                    }
                }
            }
        }

        private void click(string strId, Selection selection)
        {
            XElement element;
            if (m_menuButtons.TryGetValue(strId, out element) == false || element.Attribute("onAction") == null)
            {
                m_output.WriteLine("No button " + strId + " in the last context menu");
                return;
            }
            callback((string)element.Attribute("onAction"), new Control { Id = strId, Context = selection, Tag = (string)element.Attribute("tag") ?? "" });
            m_output.WriteLine("Clicked " + strId);
        }

        private object callback(string strName, object argument)
        {
            // A callback attribute that is absent counts as true, which matches Office's default
            // for getVisible and getEnabled; the menu's static visible, enabled and label
            // attributes are never read, so a control without getLabel is listed with the label
            // True, where Office would show its label attribute.
            if (strName == null)
            {
                return true;
            }
            MethodInfo method = m_ribbon.GetType().GetMethod(strName, new[] { argument is IRibbonUI ? typeof(IRibbonUI) : typeof(IRibbonControl) });
            if (method == null)
            {
                throw new MissingMethodException("The add-in has no callback " + strName);
            }
            return method.Invoke(m_ribbon, new[] { argument });
        }
    }
}
