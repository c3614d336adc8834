/*
 * Receives events from the communicator connection as overrides of an observer base class and
 * forwards contact and session data into the MELMEFENEventWrapperManager given to the constructor.
 * Most callbacks only log. Contact properties, contact removal, session capabilities and sign-out
 * change the manager's state. Two of them also ask the add-in to reinitialize, depending on the
 * manager's m_IsUsingLyncWrapper flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TelriRia;
using System.Windows.Forms;

namespace AlriLin
{
    partial class MELMEFENEventsWrapper : MELMEFENApiObserverWrapper
    {
        /// <summary>
        /// Contact store that these callbacks update. It is set once in the constructor and read
        /// for its m_IsUsingLyncWrapper flag.
        /// </summary>
        private MELMEFENEventWrapperManager m_refCntMgr;
        private ThisAddIn m_thisAddinRef;

        public MELMEFENEventsWrapper(MELMEFENEventWrapperManager refCntMgr, ThisAddIn thisAddinRef)
        {
            m_refCntMgr = refCntMgr;
            m_thisAddinRef = thisAddinRef;
        }
        public override void connectionStateChange(int connState)
        {
            MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, MethodInfo.GetCurrentMethod().Name, "Connection state changed to: " + connState);
            return;
        }

        public override void contactPresence(int contactID, int prasenState)
        {
            MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, MethodInfo.GetCurrentMethod().Name, "ContactID: " + contactID + "  Presence state: " + prasenState);
        }

        /// <summary>
        /// Logs every property as "key = value" on its own line, then stores or replaces the
        /// contact in the manager. A contact id of 0 triggers reinitialization only when
        /// m_IsUsingLyncWrapper is false. Any exception, such as a missing Email or Jid key in
        /// props, is caught and logged, so it does not leave the callback.
        /// </summary>
        public override void contactProperties(int contactId, Dictionary<string, string> props, int communicationCapabilities)
        {
            string str = string.Empty;
            try
            {
                // For example, props with Email=a@x and Jid=a@im add the lines "\nEmail = a@x" and
                // "\nJid = a@im" to the log text.
                foreach (var item in props)
                {
                    str = str + "\n" + item.Key + " = " + item.Value;
                }
                MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, MethodInfo.GetCurrentMethod().Name, "Contact with properties " + str + " \n communicationCapabilities " + communicationCapabilities);

                m_refCntMgr.AddContactFromCommunicator(contactId, props, communicationCapabilities);
                if(m_refCntMgr.m_IsUsingLyncWrapper == false && contactId == 0)
                {
                    m_thisAddinRef.reInitializationNeeded();
                }
            }
            catch (Exception ex)
            {
                MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_ERROR, GetType().Name, MethodInfo.GetCurrentMethod().Name, "Exception while adding the contact " + ex.ToString());
            }
        }
        public override void applicationSettings(Dictionary<string, string> props)
        {
            MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, MethodInfo.GetCurrentMethod().Name, "");

        }
        /// <summary>
        /// The manager drops the contact together with its email and Jid index entries; an unknown
        /// id is ignored.
        /// </summary>
        public override void contactRemoved(int contactId)
        {
            MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, MethodInfo.GetCurrentMethod().Name, "Contact Removed, ID: " + contactId);
            m_refCntMgr.RemoveContact(contactId);
        }

  
        public override void disconnectReason(int disConnReason)
        {
            MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, MethodInfo.GetCurrentMethod().Name, "Disconnect reason: " + disConnReason);
        }

        /// <summary>
        /// When m_IsUsingLyncWrapper is true, the add-in is asked to reinitialize before the new
        /// value is stored. The manager then records the value and, when caps is 0, discards all
        /// known contacts.
        /// </summary>
        public override void sessionCapabilities(int caps)
        {
            MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, MethodInfo.GetCurrentMethod().Name, "Received session capabilities : " + caps);
            if (m_refCntMgr != null && m_refCntMgr.m_IsUsingLyncWrapper == true)
            {
                m_thisAddinRef.reInitializationNeeded();
            }
            m_refCntMgr.gotSessionCapabilities(caps);
        }

        /// <summary>
        /// The isFromLync argument is not consulted. Every sign-out clears all contacts and resets
        /// the session capabilities to 0.
        /// </summary>
        public override void signedOut(bool isFromLync)
        {
            MELMEFENLogger.Log.getLoggerInstance().logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, MethodInfo.GetCurrentMethod().Name, "User Sign-out");
            m_refCntMgr.signOut();
        }
    }
}
