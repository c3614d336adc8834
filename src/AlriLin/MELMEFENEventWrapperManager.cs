/*
 * Keeps an in-memory directory of the contacts the communicator reports. Each contact is stored as
 * its property dictionary under its id, with two case-insensitive indexes from email address and
 * from Jid to that id. Event callbacks add, remove and clear entries, and menu code queries by an
 * address string to get capabilities, a numeric id or the stored address. Lookups try the email
 * index first and the Jid index second. A session capability value of 0, or a sign-out, empties
 * all three dictionaries together.
 */
using System;
using System.Collections.Generic;
using TelriRia;

namespace AlriLin
{
    public class MELMEFENEventWrapperManager
    {
        private int m_nSessionCapabilities;
        /// <summary>
        /// This class never sets the flag. When it is true, getCommunicationCapabilities returns
        /// the session-wide value instead of per-contact data.
        /// </summary>
        public bool m_IsUsingLyncWrapper;
        /// <summary>
        /// Maps contact id to its full property dictionary. The two index maps below point into it
        /// and are kept in step by the add, remove and clear methods.
        /// </summary>
        private Dictionary<Int64, Dictionary<string, string>> m_ContactCollection = new Dictionary<Int64, Dictionary<string, string>>();
        private Dictionary<String, Int64> m_jidToID = new Dictionary<String, Int64>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<String, Int64> m_EmailIdToContactID = new Dictionary<String, Int64>(StringComparer.OrdinalIgnoreCase);

        public int sessionCapabilities
        {
            get { return m_nSessionCapabilities; }
            set { m_nSessionCapabilities = value; }
        }

        /// <summary>
        /// Re-adding an existing id replaces its stored properties. A non-empty Email or Jid is
        /// pointed at this id, overwriting any other contact that had the same address; empty
        /// values are not indexed. For example, contact 7 with Email "a@x" and Jid "" can be found
        /// by "A@X" but has no Jid entry. Re-adding first drops the id's old index entries.
        /// </summary>
        public void AddContactFromCommunicator(int contactId, Dictionary<string, string> props, int communicationCapabilities)
        {            
            if (m_ContactCollection.ContainsKey(contactId))
            {
                RemoveContact(contactId);
            }
            m_ContactCollection.Add(contactId, props);

            if (props["Email"] != "")
            {
                if (m_EmailIdToContactID.ContainsKey(props["Email"]))
                {
                    m_EmailIdToContactID.Remove(props["Email"]);
                }
                m_EmailIdToContactID[props["Email"]] = contactId;
            }
            if (props["Jid"] != "")
            {
                if (m_jidToID.ContainsKey(props["Jid"]))
                {
                    m_jidToID.Remove(props["Jid"]);
                }
                m_jidToID[props["Jid"]] = contactId;
            }
        }
        /// <summary>
        /// Uses the stored properties to find which index entries to remove, so they are read
        /// before the contact itself is dropped; an entry that another contact has taken over stays.
        /// An unknown id does nothing.
        /// </summary>
        public void RemoveContact(int contactId)
        {
            if (m_ContactCollection.ContainsKey(contactId) == true)
            {
                Dictionary<string, string> props = m_ContactCollection[contactId];
                if ((m_jidToID.ContainsKey(props["Jid"]) == true) && (m_jidToID[props["Jid"]] == contactId))
                {
                    m_jidToID.Remove(props["Jid"]);
                }
                if ((m_EmailIdToContactID.ContainsKey(props["Email"]) == true) && (m_EmailIdToContactID[props["Email"]] == contactId))
                {
                    m_EmailIdToContactID.Remove(props["Email"]);
                }
                m_ContactCollection.Remove(contactId);
            }
        }
        /// <summary>
        /// A value of 0 is treated as no session and wipes every contact. Any other value only
        /// replaces the stored number.
        /// </summary>
        public void gotSessionCapabilities(int caps)
        {
            m_nSessionCapabilities = caps;
            if (m_nSessionCapabilities == 0)
            {
                m_ContactCollection.Clear();
                m_EmailIdToContactID.Clear();
                m_jidToID.Clear();
            }
        }
        public void signOut()
        {
            m_ContactCollection.Clear();
            m_EmailIdToContactID.Clear();
            m_jidToID.Clear();
            m_nSessionCapabilities = 0;
        }

        /// <summary>
        /// Returns the capability code for an address. With m_IsUsingLyncWrapper true, every
        /// address gets the session-wide value, whether known or not. Otherwise the contact's
        /// "ContactCapabilities" string is converted by the helper, and an address found in neither
        /// index gives 0.
        /// </summary>
        public int getCommunicationCapabilities(string strEmail)
        {
            int result = 0;
            if (m_IsUsingLyncWrapper == true)
            {
                result = m_nSessionCapabilities;
            }
            else if (m_EmailIdToContactID.ContainsKey(strEmail))
            {
                MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Contact found by email dictionary : " + strEmail);
                result = TelriRiaHelper.communicationCapabilitiesFromString(m_ContactCollection[m_EmailIdToContactID[strEmail]]["ContactCapabilities"]);
            }
            else if (m_jidToID.ContainsKey(strEmail))
            {
                MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Contact found by jid dictionary : " + strEmail);
                result = TelriRiaHelper.communicationCapabilitiesFromString(m_ContactCollection[m_jidToID[strEmail]]["ContactCapabilities"]);
            }
            return result;
        }

        /// <summary>
        /// Returns the contact's "ContactID" property parsed as an int. It returns -1 when the
        /// address is unknown or that property is empty. The parsed value comes from the stored
        /// property, not from the dictionary key the contact is filed under.
        /// </summary>
        public int getContactId(string strEmail)
        {
            int result = -1;
            if (m_EmailIdToContactID.ContainsKey(strEmail))
            {
                MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Contact found by email dictionary : " + strEmail);
                Dictionary<string, string> cont = m_ContactCollection[m_EmailIdToContactID[strEmail]];
                if (Ext.IsNullOrEmpty(cont["ContactID"]) == false)
                {
                    result = Convert.ToInt32(cont["ContactID"]);
                }
            }
            else if (m_jidToID.ContainsKey(strEmail))
            {
                MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Contact found by jid dictionary : " + strEmail);
                Dictionary<string, string> cont = m_ContactCollection[m_jidToID[strEmail]];
                if (Ext.IsNullOrEmpty(cont["ContactID"]) == false)
                {
                    result = Convert.ToInt32(cont["ContactID"]);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the address as stored for the contact, keeping its original casing even though
        /// the lookup ignores case. That is the Email property when found through the email index,
        /// the Jid property when found through the Jid index, and "" otherwise. For example, a
        /// lookup of "A@X" for a contact stored with Email "a@x" returns "a@x".
        /// </summary>
        public string getContactIdForLync(string strEmail)
        {
            string result = "";
            if (m_EmailIdToContactID.ContainsKey(strEmail))
            {
                MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Contact found by email dictionary : " + strEmail);
                Dictionary<string, string> cont = m_ContactCollection[m_EmailIdToContactID[strEmail]];
                if(Ext.IsNullOrEmpty(cont["Email"]) == false)
                {
                    result = cont["Email"];
                }
            }
            else if (m_jidToID.ContainsKey(strEmail))
            {
                MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Contact found by jid dictionary : " + strEmail);
                Dictionary<string, string> cont = m_ContactCollection[m_jidToID[strEmail]];
                if(Ext.IsNullOrEmpty(cont["Jid"]) == false)
                {
                    result = cont["Jid"];
                }
            }
            return result;
        }
        /// <summary>
        /// Builds a readable tag list for a capability code, with one bracketed tag for each flag
        /// that IsBitSet reports, always in this fixed order. For example, if only the tests for 1
        /// and 4 pass, the result is "[chat][voip_call]"; if none pass, it is "".
        /// refreshSubMenuEnableState searches this text for tags such as "[voip_call]", so renaming
        /// a tag changes which submenu items are enabled.
        /// </summary>
        public string decodeCommunicationCapabilitiesCode(int iCode)
        {
            string strMsg = "";

            if (TelriRiaHelper.IsBitSet(iCode, 1) == true)
            {
                strMsg += "[chat]";
            }
            if (TelriRiaHelper.IsBitSet(iCode, 2) == true)
            {
                strMsg += "[file_transfer]";
            }
            if (TelriRiaHelper.IsBitSet(iCode, 4) == true)
            {
                strMsg += "[voip_call]";
            }
            if (TelriRiaHelper.IsBitSet(iCode, 8) == true)
            {
                strMsg += "[video_call]";
            }
            if (TelriRiaHelper.IsBitSet(iCode, 16) == true)
            {
                strMsg += "[sms]";
            }
            if (TelriRiaHelper.IsBitSet(iCode, 32) == true)
            {
                strMsg += "[share]";
            }
            if (TelriRiaHelper.IsBitSet(iCode, 64) == true)
            {
                strMsg += "[group_chat]";
            }
            if (TelriRiaHelper.IsBitSet(iCode, 128) == true)
            {
                strMsg += "[cap_contacts]";
            }
            if (TelriRiaHelper.IsBitSet(iCode, 256) == true)
            {
                strMsg += "[xsi_call]";
            }

            return strMsg;
        }
    }
}
