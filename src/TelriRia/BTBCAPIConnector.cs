/*
 * Picks one of two wrapper implementations when a connector is built and forwards each
 * communication request to it. The constructor reads the presence source from a per-user INI file
 * under the roaming application data folder, and the product's integration flag supplies the
 * default when that key is missing. Plain voice calls are first remapped to the type set by
 * setDefaultDialServiceType. Events come back through the MELMEFENApiObserverWrapper subclass
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using ReadWriteIniFile; 

namespace TelriRia
{
    /// <summary>
    /// Base observer whose virtual methods all do nothing, so a subclass overrides only the events
    /// it needs.
    /// </summary>
    public class MELMEFENApiObserverWrapper
    {
        public virtual void connectionStateChange(int connState) { }
        public virtual void disconnectReason(int disConnReason) { }
        public virtual void signedOut(bool isFromLync) { }
        public virtual void sessionCapabilities(int caps) { }
        public virtual void contactProperties(int contactId, Dictionary<string, string> props, int communicationCapabilities) { }
        public virtual void contactPresence(int contactID, int prasenState) { }
        public virtual void contactRemoved(int contactId) { }
        public virtual void applicationSettings(Dictionary<string, string> props) {}
    }


	public class MelmefenAPIConnector
	{


		MELMEFENConnectorWrapper m_MELMEFENApi = null;
        /// <summary>
        /// Records which branch the constructor took and is exposed read-only through
        /// usingLyncWrapper.
        /// </summary>
        private bool m_IsUsingLyncWrapper;

		String m_defaultDialService = "";
        public MelmefenAPIConnector(String componentGuid, bool bIsFromGatewayProcess, MELMEFENApiObserverWrapper tmp, bool isOutlookVersion2010)
		{
            string organisation_name = Globals.ApplicationGlobals.getCompanyName();
            string application_name = Globals.ApplicationGlobals.getProductName();
            var systemPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string UserPath_setting_file_name = systemPath + @"\" + organisation_name + @"\" + application_name + @"\" + "application_setting.ini";
            // The default applies only when the file or key is absent. For example, with the
            // integration flag true and no file, the result is s4b.
            string integrate_with_lync = IniFileHelper.ReadValue("outlook_presence", "source", UserPath_setting_file_name, Globals.ApplicationGlobals.getLyncIntegration() == true ? "s4b" : "communicator");
            //if this is outlook2010, we cannot use UCMA/lync api to create lync client.  have to force using gateway
            if ((integrate_with_lync == "s4b") && (isOutlookVersion2010 == false))
            {
                m_IsUsingLyncWrapper = true;
				m_MELMEFENApi = new MELMEFENLyncWrapper(componentGuid, tmp, bIsFromGatewayProcess);
            }
            else
            {
                m_IsUsingLyncWrapper = false;
				m_MELMEFENApi = new TelriRiaWrapper(componentGuid, tmp, bIsFromGatewayProcess, false);
			}
		}

        public Boolean usingLyncWrapper
        {
            get
            {
                return m_IsUsingLyncWrapper;
            }
        }

		public void Init() {
			m_MELMEFENApi.initializeConnection();
		}

		public void startCommunication(CommunicationType type, String participants) {

			// Only voice calls consult the default dial service. Any other type is sent as
			// requested.
			if (type == CommunicationType.CtVoIPCall) {
				type = getDefaultDialServiceType(type);
			}
			m_MELMEFENApi.startCommunication(type, participants);
		}

		public Boolean clientRunningStatus() {
			return m_MELMEFENApi.isClientRunning();
		}

		public Boolean isConnected() {
			return m_MELMEFENApi.isConnected();
		}

		public void cleanUpConnection() {
			m_MELMEFENApi.clearConnection();
		}

		public void setDefaultDialServiceType(String defaultDialService) {
			m_defaultDialService = defaultDialService;
		}

		private CommunicationType getDefaultDialServiceType(CommunicationType type) {
			// An unset or unrecognised name leaves the type unchanged, and the match is
			// case-sensitive. For example, with VideoCall set, a CtVoIPCall request becomes
			// CtVideoCall.
			switch (m_defaultDialService) {

				case "Call":
					type = CommunicationType.CtVoIPCall;
					break;

				case "VideoCall":
					type = CommunicationType.CtVideoCall;
					break;

				case "XsiCall":
					type = CommunicationType.CtXsiCall;
					break;
			}

			return type;
		}

		public int getCommunicatorSessionCapabilities() {
			return m_MELMEFENApi.getCommunicatorSessionCapabilities();
		}
	}

	/// <summary>
	/// Contract shared by both wrappers. Every public connector call except
	/// setDefaultDialServiceType and usingLyncWrapper goes to one of these members.
	/// </summary>
	public abstract class MELMEFENConnectorWrapper
	{
		public abstract void startCommunication(CommunicationType type, String participants);

		public abstract Boolean isConnected();

		public abstract Boolean isClientRunning();

		public abstract void clearConnection();

		public abstract void initializeConnection();

		public abstract int getCommunicatorSessionCapabilities();
	}
}
