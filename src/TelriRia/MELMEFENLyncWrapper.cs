/*
 * The "s4b" wrapper: uses the Skype for Business (Lync 2013) client SDK. The client's state gives
 * isClientRunning and isConnected; while signed in the session can chat, call and video-call, and
 * the client's contacts are reported with the same property keys the communicator uses (ContactID,
 * Email, Jid, ContactCapabilities), so the add-in finds them by address. Signed out, the session
 * capabilities are 0 and the observer is told of the sign-out. A conversation is started with the
 * participants in the modality of the communication type; a number becomes a tel: address.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MELMEFENLogger;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace TelriRia
{
    public class MELMEFENLyncWrapper : MELMEFENConnectorWrapper
    {
        /// <summary>
        /// [chat], [voip_call] and [video_call] in the communicator's capability bits.
        /// </summary>
        private const int m_nSignedInCapabilities = 1 | 4 | 8;

        private MELMEFENApiObserverWrapper m_observer;
        private string m_componentGuid;
        private bool m_bFromGatewayProcess;
        /// <summary>
        /// Null while GetClient has not succeeded or after clearConnection. isClientRunning and
        /// isConnected both test it.
        /// </summary>
        private LyncClient m_lyncClient = null;
        /// <summary>
        /// The code sets this only in reportClientState: m_nSignedInCapabilities while signed in, 0
        /// in every other state.
        /// </summary>
        private int m_nSessionCapabilities = 0;

        public MELMEFENLyncWrapper(string componentGuid, MELMEFENApiObserverWrapper observer, bool fromGatewayProcess)
        {
            m_componentGuid = componentGuid;
            m_observer = observer;
            m_bFromGatewayProcess = fromGatewayProcess;
        }

        /// <summary>
        /// GetClient throws when no client can be reached. The failure is only logged and the
        /// observer hears nothing. On success the current state is reported at once, and every
        /// later change arrives through StateChanged.
        /// </summary>
        public override void initializeConnection()
        {
            try
            {
                m_lyncClient = LyncClient.GetClient();
                m_lyncClient.StateChanged += lyncClient_StateChanged;
                reportClientState(m_lyncClient.State);
            }
            catch (Exception ex)
            {
                m_lyncClient = null;
                Log.getLoggerInstance().logMsg(BTBCOLLogLevel.BTBCOL_ERROR, GetType().Name, MethodBase.GetCurrentMethod().Name, "Skype for Business client not available: " + ex.Message);
            }
        }

        private void lyncClient_StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            reportClientState(e.NewState);
        }

        /// <summary>
        /// Any state other than SignedIn counts as signed out, including states on the way in. The
        /// observer then gets capabilities 0 and signedOut(true), and no contacts are reported.
        /// </summary>
        private void reportClientState(ClientState state)
        {
            Log.getLoggerInstance().logMsg(BTBCOLLogLevel.BTBCOL_INFO, GetType().Name, MethodBase.GetCurrentMethod().Name, "Client state " + state.ToString());
            if (state != ClientState.SignedIn)
            {
                m_nSessionCapabilities = 0;
                m_observer.sessionCapabilities(0);
                m_observer.signedOut(true);
                return;
            }
            m_nSessionCapabilities = m_nSignedInCapabilities;
            m_observer.sessionCapabilities(m_nSessionCapabilities);
            // Ids are handed out afresh on each sign-in, counting from 1 in the order contacts are
            // first met across the groups. For example, a contact in groups one and two followed
            // by a second contact in group two gives ids 1 and 2. Each URI is reported once,
            // whatever its letter case. The same contact can get another id after the list
            // changes.
            Dictionary<string, int> uriToId = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (Group group in m_lyncClient.ContactManager.Groups)
            {
                foreach (Contact contact in group)
                {
                    if (uriToId.ContainsKey(contact.Uri))
                    {
                        continue;
                    }
                    int nId = uriToId.Count + 1;
                    uriToId[contact.Uri] = nId;
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props["ContactID"] = nId.ToString();
                    props["Email"] = (contact.GetContactInformation(ContactInformationType.PrimaryEmailAddress) as string) ?? "";
                    // The Jid is the URI with a leading sip: removed. A URI without that prefix is
                    // passed on whole.
                    props["Jid"] = contact.Uri.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) ? contact.Uri.Substring(4) : contact.Uri;
                    // Each contact carries the session capabilities rather than its own, so every
                    // signed-in contact reports chat, voice and video.
                    props["ContactCapabilities"] = m_nSessionCapabilities.ToString();
                    m_observer.contactProperties(nId, props, m_nSessionCapabilities);
                }
            }
        }

        /// <summary>
        /// Participants are comma-separated. Empty items, such as the one between two adjacent
        /// commas, are skipped. When not signed in, the request is only logged and no conversation
        /// is created.
        /// </summary>
        public override void startCommunication(CommunicationType type, string participants)
        {
            if (isConnected() == false)
            {
                Log.getLoggerInstance().logMsg(BTBCOLLogLevel.BTBCOL_ERROR, GetType().Name, MethodBase.GetCurrentMethod().Name, "Not signed in, dropped " + type.ToString() + " " + participants);
                return;
            }
            Conversation conversation = m_lyncClient.ConversationManager.AddConversation();
            foreach (string strItem in participants.Split(','))
            {
                string strParticipant = strItem.Trim();
                if (strParticipant.Length == 0)
                {
                    continue;
                }
                // An item without @ is taken as a number, so 1234 becomes tel:1234. An item with @
                // gets sip: unless it already starts with it in any letter case.
                if (strParticipant.IndexOf('@') < 0)
                {
                    strParticipant = "tel:" + strParticipant;
                }
                else if (strParticipant.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) == false)
                {
                    strParticipant = "sip:" + strParticipant;
                }
                conversation.AddParticipant(m_lyncClient.ContactManager.GetContactByUri(strParticipant));
            }
            // The two IM types connect the instant-message modality, and the two video types start
            // the video channel of the audio/video modality. Every other type, CtVoIPCall,
            // CtXsiCall, CtVoIP_ID, CtXsiCallFromPhone and CtXsiCallFromPhoneList, connects
            // audio/video as a voice call.
            switch (type)
            {
                case CommunicationType.CtIm_ID:
                case CommunicationType.CtIm_IDList:
                    conversation.Modalities[ModalityTypes.InstantMessage].BeginConnect(null, null);
                    break;
                case CommunicationType.CtVideoCall:
                case CommunicationType.CtVideoCallList:
                    ((AVModality)conversation.Modalities[ModalityTypes.AudioVideo]).VideoChannel.BeginStart(null, null);
                    break;
                default:
                    conversation.Modalities[ModalityTypes.AudioVideo].BeginConnect(null, null);
                    break;
            }
        }

        /// <summary>
        /// True as soon as GetClient succeeded, even while the client is signed out.
        /// </summary>
        public override bool isClientRunning()
        {
            return m_lyncClient != null;
        }

        public override bool isConnected()
        {
            return (m_lyncClient != null) && (m_lyncClient.State == ClientState.SignedIn);
        }

        /// <summary>
        /// After unsubscribing, later client state changes no longer reach the observer. The
        /// observer is not told of the disconnect, and m_nSessionCapabilities keeps its last value.
        /// </summary>
        public override void clearConnection()
        {
            if (m_lyncClient != null)
            {
                m_lyncClient.StateChanged -= lyncClient_StateChanged;
                m_lyncClient = null;
            }
        }

        public override int getCommunicatorSessionCapabilities()
        {
            return m_nSessionCapabilities;
        }
    }
}
