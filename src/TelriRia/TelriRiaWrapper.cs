/*
 * The "Websocket wrapper": talks to the desktop communicator over a WebSocket whose address is the
 * "websocket_address" key of application_setting.ini (section outlook_presence), by default on this
 * machine. initializeConnection connects in the background and keeps trying until the communicator
 * answers, and again after the connection drops. Each JSON message the communicator sends names an
 * event in "event" and is handed to the observer's method of that name; startCommunication sends
 * {"request":"startCommunication","type":...,"participants":...}.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using MELMEFENLogger;
using Newtonsoft.Json.Linq;
using ReadWriteIniFile;

namespace TelriRia
{
    public class TelriRiaWrapper : MELMEFENConnectorWrapper
    {
        /// <summary>
        /// Used when the setting file has no websocket_address key. A value that is read is passed
        /// to new Uri as it stands at every attempt.
        /// </summary>
        public const string m_constDefaultAddress = "ws://localhost:18700/";
        /// <summary>
        /// Wait between a failed or dropped connection and the next attempt.
        /// </summary>
        private const int m_nRetryIntervalMs = 1000;

        private MELMEFENApiObserverWrapper m_observer;
        private string m_componentGuid;
        private bool m_bFromGatewayProcess;
        private string m_strAddress;
        /// <summary>
        /// Non-null from initializeConnection until clearConnection, so a second
        /// initializeConnection in between does nothing.
        /// </summary>
        private Thread m_connectionThread = null;
        private ClientWebSocket m_webSocket = null;
        /// <summary>
        /// Written by the connection thread and read by callers on other threads, hence volatile.
        /// </summary>
        private volatile bool m_bConnected = false;
        private volatile bool m_bStopRequested = false;
        /// <summary>
        /// The last value received from the communicator. It is kept when the connection drops.
        /// </summary>
        private int m_nSessionCapabilities = 0;

        /// <summary>
        /// The last argument is not used by this wrapper.
        /// </summary>
        public TelriRiaWrapper(string componentGuid, MELMEFENApiObserverWrapper observer, bool fromGatewayProcess, bool bReserved)
        {
            m_componentGuid = componentGuid;
            m_observer = observer;
            m_bFromGatewayProcess = fromGatewayProcess;
            // The same folder under roaming application data that the log file is written to.
            string strSettingFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + Globals.ApplicationGlobals.getCompanyName() + @"\" + Globals.ApplicationGlobals.getProductName() + @"\" + "application_setting.ini";
            m_strAddress = IniFileHelper.ReadValue("outlook_presence", "websocket_address", strSettingFile, m_constDefaultAddress);
        }

        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive when the host
        /// exits.
        /// </summary>
        public override void initializeConnection()
        {
            if (m_connectionThread != null)
            {
                return;
            }
            m_bStopRequested = false;
            m_connectionThread = new Thread(connectionLoop);
            m_connectionThread.IsBackground = true;
            m_connectionThread.Start();
        }

        /// <summary>
        /// Each pass opens a fresh socket and stays in receiveMessages until the communicator
        /// closes the connection or it fails. If the communicator never answers, each pass only
        /// logs at trace level and sleeps, and the observer is not called.
        /// </summary>
        private void connectionLoop()
        {
            while (m_bStopRequested == false)
            {
                try
                {
                    using (ClientWebSocket webSocket = new ClientWebSocket())
                    {
                        webSocket.ConnectAsync(new Uri(m_strAddress), CancellationToken.None).Wait();
                        // Published only after the connect succeeded, so startCommunication never
                        // sends on a socket that is still connecting.
                        m_webSocket = webSocket;
                        m_bConnected = true;
                        Log.getLoggerInstance().logMsg(BTBCOLLogLevel.BTBCOL_INFO, GetType().Name, MethodBase.GetCurrentMethod().Name, "Connected to communicator at " + m_strAddress);
                        // The wrapper itself reports 1 here and 0 after the loss. A
                        // connectionStateChange message from the communicator is passed on
                        // separately by dispatchMessage.
                        m_observer.connectionStateChange(1);
                        receiveMessages(webSocket);
                    }
                }
                catch (Exception ex)
                {
                    // GetBaseException unwraps the AggregateException that Wait and Result throw
                    // around the socket error.
                    Log.getLoggerInstance().logMsg(BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, MethodBase.GetCurrentMethod().Name, "No connection to " + m_strAddress + " : " + ex.GetBaseException().Message);
                }
                m_webSocket = null;
                // Only a connection that was actually up is reported as lost, so failed attempts
                // do not report 0 again and again.
                if (m_bConnected == true)
                {
                    m_bConnected = false;
                    m_observer.connectionStateChange(0);
                }
                // When a stop was requested the sleep is skipped, so clearConnection's Join
                // returns quickly.
                if (m_bStopRequested == false)
                {
                    Thread.Sleep(m_nRetryIntervalMs);
                }
            }
        }

        /// <summary>
        /// A message longer than the 8192-byte buffer arrives in several results. Its parts are
        /// appended until EndOfMessage, and only then is it dispatched.
        /// </summary>
        private void receiveMessages(ClientWebSocket webSocket)
        {
            byte[] buffer = new byte[8192];
            StringBuilder message = new StringBuilder();
            while (webSocket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // A close from the communicator ends this method. connectionLoop then reports
                    // the loss and tries again after the retry interval.
                    return;
                }
                message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (result.EndOfMessage == true)
                {
                    dispatchMessage(message.ToString());
                    message.Clear();
                }
            }
        }

        /// <summary>
        /// Runs on the connection thread, so every observer method is called on that thread. A
        /// message with a missing field or a field of the wrong type throws and is logged; reading
        /// then goes on with the next message. For example, a contactRemoved event without
        /// contactId fails the int cast and is logged as an error.
        /// </summary>
        private void dispatchMessage(string strMessage)
        {
            try
            {
                JObject msg = JObject.Parse(strMessage);
                switch ((string)msg["event"])
                {
                    case "connectionStateChange":
                        m_observer.connectionStateChange((int)msg["state"]);
                        break;
                    case "disconnectReason":
                        m_observer.disconnectReason((int)msg["reason"]);
                        break;
                    // This wrapper passes false, where the s4b wrapper passes true.
                    case "signedOut":
                        m_observer.signedOut(false);
                        break;
                    case "sessionCapabilities":
                        m_nSessionCapabilities = (int)msg["caps"];
                        m_observer.sessionCapabilities(m_nSessionCapabilities);
                        break;
                    case "contactProperties":
                        m_observer.contactProperties((int)msg["contactId"], msg["props"].ToObject<Dictionary<string, string>>(), (int)msg["caps"]);
                        break;
                    case "contactPresence":
                        m_observer.contactPresence((int)msg["contactId"], (int)msg["presence"]);
                        break;
                    case "contactRemoved":
                        m_observer.contactRemoved((int)msg["contactId"]);
                        break;
                    case "applicationSettings":
                        m_observer.applicationSettings(msg["props"].ToObject<Dictionary<string, string>>());
                        break;
                    // Events not listed here are logged and ignored. A message without an event
                    // key reaches this branch too, because the switch gets null.
                    default:
                        Log.getLoggerInstance().logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, GetType().Name, MethodBase.GetCurrentMethod().Name, "Unknown message " + strMessage);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.getLoggerInstance().logMsg(BTBCOLLogLevel.BTBCOL_ERROR, GetType().Name, MethodBase.GetCurrentMethod().Name, "Cannot handle " + strMessage + " : " + ex.Message);
            }
        }

        /// <summary>
        /// The type is sent by its enum name, for example CtVoIPCall, and the participants string
        /// is sent unchanged, without splitting. The socket is copied to a local first, so the
        /// connection thread clearing m_webSocket cannot turn it null between the check and the
        /// send.
        /// </summary>
        public override void startCommunication(CommunicationType type, string participants)
        {
            JObject request = new JObject();
            request["request"] = "startCommunication";
            request["type"] = type.ToString();
            request["participants"] = participants;
            ClientWebSocket webSocket = m_webSocket;
            if ((webSocket == null) || (m_bConnected == false))
            {
                Log.getLoggerInstance().logMsg(BTBCOLLogLevel.BTBCOL_ERROR, GetType().Name, MethodBase.GetCurrentMethod().Name, "Not connected, dropped " + request.ToString());
                return;
            }
            byte[] data = Encoding.UTF8.GetBytes(request.ToString(Newtonsoft.Json.Formatting.None));
            try
            {
                // ClientWebSocket allows only one send at a time, so callers on different threads
                // take turns.
                lock (webSocket)
                {
                    webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
            }
            catch (Exception ex)
            {
                Log.getLoggerInstance().logMsg(BTBCOLLogLevel.BTBCOL_ERROR, GetType().Name, MethodBase.GetCurrentMethod().Name, "Cannot send " + request.ToString() + " : " + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Both isConnected and isClientRunning return this one flag.
        /// </summary>
        public override bool isConnected()
        {
            return m_bConnected;
        }

        /// <summary>
        /// The communicator is known to run only while it answers on its WebSocket.
        /// </summary>
        public override bool isClientRunning()
        {
            return m_bConnected;
        }

        /// <summary>
        /// Setting the stop flag first keeps the loop from starting another attempt. Abort makes
        /// the blocked receive fail so the loop can end. The wait is at most two seconds, and
        /// m_connectionThread is cleared even when the thread is still running at that point.
        /// </summary>
        public override void clearConnection()
        {
            m_bStopRequested = true;
            ClientWebSocket webSocket = m_webSocket;
            if (webSocket != null)
            {
                webSocket.Abort();
            }
            if (m_connectionThread != null)
            {
                m_connectionThread.Join(2000);
                m_connectionThread = null;
            }
        }

        public override int getCommunicatorSessionCapabilities()
        {
            return m_nSessionCapabilities;
        }
    }
}
