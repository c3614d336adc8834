using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using System.Timers;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ReadWriteIniFile;
using Globals;

using Microsoft.Lync.Model.Conversation;
using TelriRia;
using MELMEFENLogger;
using Exception = System.Exception;

namespace AlriLin
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        #region Members

        internal partial class MessageHandler : NativeWindow
        {
            private ThisAddIn m_handerClass = null;
            public void setHandler(ThisAddIn tmpObj)
            {
                m_handerClass = tmpObj;
            }
            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                int msg = m.Msg;
                switch (msg)
                {
                    case WM_COPYDATA:
                        if (m_handerClass != null)
                        {
                            COPYDATASTRUCT mystr = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
                            string strWParam = mystr.lpData;
                            m_handerClass.m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "WndProc received : " + strWParam);
                            if ((strWParam != null) && strWParam.Contains("@"))
                            {
                                m_handerClass.callContactNumberFromMailId(strWParam);
                            }
                       }
                       break;

                    default:
                        break;
                }
                base.WndProc(ref m);
                if (m.Msg == 0x82)
                    this.ReleaseHandle();
            }
        }


        public static IntPtr m_OutlookMainHwnd = IntPtr.Zero;
        private MessageHandler messageHandler = new MessageHandler();
        private System.Timers.Timer m_startupCompleted = new System.Timers.Timer(3000);

        private static MelmefenAPIConnector m_MELMEFENApi = null;
        internal Log m_Logger = null;
        internal MELMEFENEventWrapperManager m_EventWrapperManager = null;
        private BTBCOLItemCtxMenu m_itemCtxMenu = null;
        internal bool m_bCtxMenuVisible = false;
        private bool m_bStartUpCompleted = false;
        private bool m_bChatEnabled = false;
        private bool m_bVoipCallEnabled = false;
        private bool m_bXsiCallEnabled = false;
        private bool m_bVideoCallEnabled = false;
        private const string m_constAddInGUID = "{BD58018E-E13F-47EE-9521-7C460EFAB834}";
        // Outlook objects whose events the add-in handles, held so that the handlers stay hooked
        private Explorer m_oCurrentExplorer = null;
        private MAPIFolder m_oContactsFolder = null;
        private Items m_oContactItems = null;

        private const int WM_COPYDATA = 0x004A;
        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }
        [DllImport("user32")]
        private static extern bool IsWindow(IntPtr hWnd);
        List<string> m_currentSelectedPhoneNumberList = new List<string>();


        // outlook app memebers
        string m_addinRegRoot = string.Empty;
        static string m_strOutlookVersion = "";
        Dictionary<string, ContactItem> m_OutlookContactsCache = new Dictionary<string, ContactItem>(StringComparer.OrdinalIgnoreCase);
        string m_oContactItemDeleted = "";


        private DataTable m_dtCurrentSelectedMELMEFENContacts = new DataTable();
        internal string m_ProductName = "";
        private DataTable dtCurrentSelectedObjects = new DataTable();
        public DataTable dtCur
        {
            get
            {
                return dtCurrentSelectedObjects;
            }
            set
            {
                dtCurrentSelectedObjects = value;
            }
        }
        public MelmefenAPIConnector MELMEFENApi
        {
            get
            {
                return m_MELMEFENApi;
            }
            set
            {
                m_MELMEFENApi = value;
            }
        }
        public DataTable dtCurMelmefen
        {
            get
            {
                return m_dtCurrentSelectedMELMEFENContacts;
            }
            set
            {
                m_dtCurrentSelectedMELMEFENContacts = value;
            }
        }

        public bool bChat
        {
            get
            {
                return m_bChatEnabled;
            }
            set
            {
                m_bChatEnabled = value;
            }
        }
        public bool bVoipCall
        {
            get
            {
                return m_bVoipCallEnabled;
            }
            set
            {
                m_bVoipCallEnabled = value;
            }
        }
        public bool bXsiCall
        {
            get
            {
                return m_bXsiCallEnabled;
            }
            set
            {
                m_bXsiCallEnabled = value;
            }
        }

        public bool bVideoCall
        {
            get
            {
                return m_bVideoCallEnabled;
            }
            set
            {
                m_bVideoCallEnabled = value;
            }
        }
        #endregion

        #region Outlook application public methods

        public static IntPtr getOutlookWindowHandle()
        {
            return m_OutlookMainHwnd;
        }
        #region IRibbonExtensibility member

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            m_itemCtxMenu = new BTBCOLItemCtxMenu(this);

            return m_itemCtxMenu;
        }
        #endregion

        #region plugin Startup

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            m_bCtxMenuVisible = true;
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Enter");

            try
            {
                m_strOutlookVersion = (string)Registry.GetValue("HKEY_CLASSES_ROOT\\Outlook.Application\\CurVer", "", "");
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_INFO, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Outlook application version " + m_strOutlookVersion);
            }
            catch (Exception ex)
            {
                m_strOutlookVersion = "";
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception while getting outlook version " + ex.ToString());
            }

            initAddIn();
        }
        #endregion

        #region Refresh Session status
        private void refreshSessionCapabilities()
        {
            if (m_MELMEFENApi == null)
            {
                return;
            }
            //reset status
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Enter");
            string strTmp = m_EventWrapperManager.decodeCommunicationCapabilitiesCode(m_EventWrapperManager.sessionCapabilities);
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "decodeCommunicationCapabilitiesCode " + strTmp);
            if (strTmp.IndexOf("[chat]") == -1)
            {
                m_bChatEnabled = false;
            }
            if (strTmp.IndexOf("[voip_call]") == -1)
            {
                m_bVoipCallEnabled = false;
            }
            if (strTmp.IndexOf("[xsi_call]") == -1)
            {
                m_bXsiCallEnabled = false;
            }
            if (strTmp.IndexOf("[video_call]") == -1)
            {
                m_bVideoCallEnabled = false;
            }
        }
        #endregion

        public static bool isOutlookSupported()
        {
            if ((m_strOutlookVersion == "Outlook.Application.14") ||
                (m_strOutlookVersion == "Outlook.Application.15") ||
                (m_strOutlookVersion == "Outlook.Application.16"))
            {
                return true;
            }
            return false;
        }
        private object missing = Type.Missing;


        public void setProductNameForContextSubMenu()
        {
            m_ProductName = ApplicationGlobals.getProductName();
            if (m_MELMEFENApi.usingLyncWrapper == true)
            {
                RegistryKey rk4 = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\16.0\Lync");
                if (rk4 != null)
                {
                    m_ProductName = rk4.GetValue("LyncName", "").ToString();
                    rk4.Close();
                }
                if ((rk4 == null) || (m_ProductName.Trim().Length == 0))
                {
                    rk4 = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\15.0\Lync");
                    if (rk4 != null)
                    {
                        m_ProductName = rk4.GetValue("LyncName", "").ToString();
                        rk4.Close();
                    }
                }
                if (m_ProductName.Trim().Length == 0)
                {
                    m_ProductName = ApplicationGlobals.getProductName();
                }
            }
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Product Name: " + m_ProductName);
        }

        #endregion

        #region Event handler

        #region Contact item events
        void oContactItems_ItemRemove()
        {
            if (m_bStartUpCompleted == false)
            {
                return;
            }
            try
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Enter");
                if (m_OutlookContactsCache.ContainsKey(m_oContactItemDeleted))
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_oContactItemDeleted);
                    ContactItem oDeletedContact = m_OutlookContactsCache[m_oContactItemDeleted];
                    foreach (string strAddress in new List<string>(m_OutlookContactsCache.Keys))
                    {
                        if (m_OutlookContactsCache[strAddress] == oDeletedContact)
                        {
                            m_OutlookContactsCache.Remove(strAddress);
                        }
                    }
                    m_oContactItemDeleted = "";
                }

            }
            catch (Exception ex)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + ex.ToString());
            }
        }
        /// <summary>
        /// Event handler for contact item change action
        /// </summary>
        /// <param name="Item"> Contact item </param>
        void oContactItems_ItemChange(object Item)
        {
            if (m_bStartUpCompleted == false)
            {
                return;
            }
            try
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Enter");
                updateOutlookContactCache(Item);

            }
            catch (Exception ex)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + ex.ToString());
            }
        }
        void oContactItems_ItemAdd(object Item)
        {
            if (m_bStartUpCompleted == false)
            {
                return;
            }
            try
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Enter");
                updateOutlookContactCache(Item);


            }
            catch (Exception ex)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + ex.ToString());
            }
        }

        /// <summary>
        /// Event handler for before item move event
        /// </summary>
        /// <param name="Item">Item object</param>
        private void oContactsFolder_BeforeItemMove(object Item, MAPIFolder MoveTo, ref bool Cancel)
        {
            if (m_bStartUpCompleted == false)
            {
                return;
            }
            try
            {
                if (Item is ContactItem)
                {
                    ContactItem oContactItem = Item as ContactItem;
                    if (oContactItem.Email1Address != null)
                    {
                        m_oContactItemDeleted = oContactItem.Email1Address;
                    }
                    else if (oContactItem.Email2Address != null)
                    {
                        m_oContactItemDeleted = oContactItem.Email2Address;
                    }
                    else if (oContactItem.Email3Address != null)
                    {
                        m_oContactItemDeleted = oContactItem.Email3Address;
                    }
                    else
                    {
                        m_oContactItemDeleted = "";
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + ex.ToString());
            }
        }
        #endregion

        public bool reInitializationNeeded()
        {
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, " Enter ");
            bool bNeeded = true;

            string csCompanyName = ApplicationGlobals.getCompanyName();
            string csProductName = ApplicationGlobals.getProductName();
            string strConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                        @"\" + csCompanyName + @"\" + csProductName + @"\" + "application_setting.ini");
            string srcPrsLibrary = IniFileHelper.ReadValue("outlook_presence", "source", strConfigFilePath, "");
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name,
                "presence_source :" + srcPrsLibrary + ", IsUsingLyncWrapper : " + m_EventWrapperManager.m_IsUsingLyncWrapper.ToString());
            if (((srcPrsLibrary == "s4b") && (m_EventWrapperManager.m_IsUsingLyncWrapper == true)) ||
                ((srcPrsLibrary != "s4b") && (m_EventWrapperManager.m_IsUsingLyncWrapper == false)))
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Re-initialize not needed");
                bNeeded = false;
            }
            if (bNeeded == true)
            {
                m_EventWrapperManager.m_IsUsingLyncWrapper = !m_EventWrapperManager.m_IsUsingLyncWrapper;
                MessageBox.Show(Properties.Resources.restartWarningMsg.Replace("%1", ApplicationGlobals.getProductName()), ApplicationGlobals.getProductName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return bNeeded;
        }

        public void initializeWrapper()
        {
            try
            {
                m_EventWrapperManager = new MELMEFENEventWrapperManager();
                MELMEFENEventsWrapper eventWrapper = new MELMEFENEventsWrapper(m_EventWrapperManager, this);
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, " MELMEFEN Websocket wrapper object created ");

                {
                    m_MELMEFENApi = new MelmefenAPIConnector(m_constAddInGUID, false, eventWrapper, (m_strOutlookVersion == "Outlook.Application.14"));
                }
                if (m_MELMEFENApi != null)
                {
                    m_EventWrapperManager.m_IsUsingLyncWrapper = m_MELMEFENApi.usingLyncWrapper;
                    setProductNameForContextSubMenu();
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Initialize MELMEFEN Websocket wrapper object");
                    m_MELMEFENApi.Init();
                    m_bStartUpCompleted = true;
                }
            }
            catch (Exception Ex)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, " Exception - " + Ex.Message);
            }
        }
        #region Initialize for first time

        private void initAddIn()
        {
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Enter");
            m_dtCurrentSelectedMELMEFENContacts.Columns.Add("email", typeof(string));
            m_dtCurrentSelectedMELMEFENContacts.PrimaryKey = new DataColumn[] { m_dtCurrentSelectedMELMEFENContacts.Columns["email"] };
            dtCurrentSelectedObjects.Columns.Add("item", typeof(object));
            messageHandler.setHandler(this);
            try
            {
                m_oCurrentExplorer = this.Application.ActiveExplorer();
                m_oCurrentExplorer.SelectionChange += new ExplorerEvents_10_SelectionChangeEventHandler(oCurrentExplorer_SelectionChange);
                m_oCurrentExplorer.SelectionChange += new ExplorerEvents_10_SelectionChangeEventHandler(CurrentExplorer_SelectionEvent);
                m_oCurrentExplorer.FolderSwitch += new ExplorerEvents_10_FolderSwitchEventHandler(CurrentExplorer_Event);
                m_oContactsFolder = this.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                m_oContactItems = m_oContactsFolder.Items;
                m_oContactItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(oContactItems_ItemAdd);
                m_oContactItems.ItemChange += new ItemsEvents_ItemChangeEventHandler(oContactItems_ItemChange);
                m_oContactItems.ItemRemove += new ItemsEvents_ItemRemoveEventHandler(oContactItems_ItemRemove);
                m_oContactsFolder.BeforeItemMove += new MAPIFolderEvents_12_BeforeItemMoveEventHandler(oContactsFolder_BeforeItemMove);
            }
            catch (Exception ex)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + ex.ToString());
            }
            m_startupCompleted.Elapsed += new ElapsedEventHandler(m_startupCompleted_Elapsed);
            m_startupCompleted.Start();
        }

        void m_startupCompleted_Elapsed(object source, ElapsedEventArgs e)
        {
            if (m_bStartUpCompleted == false)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "StartUp Completed :" + m_bStartUpCompleted.ToString());

                initializeWrapper();


            }
            searchMainWindowAndHook();
        }

        private void searchMainWindowAndHook()
        {
            lock (this)
            {
                String mTitle;
                Process pCurrent = Process.GetCurrentProcess();
                if ((IsWindow(m_OutlookMainHwnd) == true) && (IntPtr.Zero != m_OutlookMainHwnd))
                {
                    return;
                }
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, " Window Not found " + m_OutlookMainHwnd.ToString() + " Trying new window ");

                mTitle = pCurrent.MainWindowTitle;
                m_OutlookMainHwnd = pCurrent.MainWindowHandle;
                if (m_OutlookMainHwnd == IntPtr.Zero)
                {
                    return;
                }
                messageHandler.AssignHandle(m_OutlookMainHwnd);
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Found " + mTitle + "  | Handle " + m_OutlookMainHwnd.ToString());
                Registry.SetValue(m_addinRegRoot + @"\olwnd", "wnd", (int)m_OutlookMainHwnd);
                m_startupCompleted.Interval = (10 * 1000);

            }
        }
        #endregion

        #region Explorer event
        void CurrentExplorer_SelectionEvent()
        {
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Enter");
        }
        void CurrentExplorer_Event()
        {
            MAPIFolder currentFolder = this.Application.ActiveExplorer().CurrentFolder;
            String strExpName = Properties.Resources.expMsgCurrentExpEvent + " " + currentFolder.Name + ".\n";
            String strItemListMsg = Properties.Resources.itemMsgCurrentExpEvent;

            try
            {
                if (this.Application.ActiveExplorer().Selection.Count > 0)
                {
                    Panes panes = this.Application.ActiveExplorer().Panes;
                }
                strExpName += strItemListMsg;
            }
            catch (Exception e)
            {
                strExpName = e.Message;
            }
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "CurrentExplorer_Event " + strExpName);
        }
        #endregion
        #endregion

        #region Main plugin methods

        private bool canDisplayContextMenu()
        {
            try
            {
                bool bVisibilty = false;
                MAPIFolder currentFolder = this.Application.ActiveExplorer().CurrentFolder;
                if (currentFolder.EntryID == Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems).EntryID	   //	3
                    || currentFolder.EntryID == Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts).EntryID	   //	16
                    || currentFolder.EntryID == Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(OlDefaultFolders.olFolderJournal).EntryID	   //  11
                    || currentFolder.EntryID == Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(OlDefaultFolders.olFolderOutbox).EntryID		   //	4
                    || currentFolder.EntryID == Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).EntryID	   //	5 
                    || currentFolder.EntryID == Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(OlDefaultFolders.olFolderJunk).EntryID)	   //  23
                {
                    bVisibilty = false;
                }
                else
                {
                    MAPIFolder olContactFolder = this.Application.ActiveExplorer().Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                    MAPIFolder olInboxFolder = this.Application.ActiveExplorer().Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);

                    if ((currentFolder.DefaultMessageClass.ToString() == olContactFolder.DefaultMessageClass.ToString()) ||
                        (currentFolder.DefaultMessageClass.ToString() == olInboxFolder.DefaultMessageClass.ToString())
                        )//user is in inbox or contact folder
                    { //only from these 2 DefaultMessageClass we can extract sender/contact info
                        bVisibilty = true;
                    }
                }
                return bVisibilty;
            }
            catch (Exception ex)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + ex.ToString());
                return false;
            }
        }
        public List<string> GetCurretnSelectedPhoneNumberList()
        {
            return m_currentSelectedPhoneNumberList;
        }

        void InternalStartup()
        {
            m_Logger = Log.getLoggerInstance();
            m_Logger.InitLogFile("OutlookPluginDLL.log", "Outlook Add-In for " + ApplicationGlobals.getProductName());
            m_addinRegRoot = m_Logger.m_addinRegRoot;
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_INFO, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Enter");
            {// to add current application install location to Path variable on each time  uc client start
                String strPluginPath = AppDomain.CurrentDomain.BaseDirectory;
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_INFO, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Found plugin path " + strPluginPath);
                String strPathVar = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Add in using path proc: " + strPathVar);
                if (!string.IsNullOrEmpty(strPluginPath))
                {
                    if (!strPathVar.Contains(strPluginPath))
                    {
                        string strNewPathVar = strPathVar;
                        strNewPathVar += ";";
                        strNewPathVar += strPluginPath;
                        Environment.SetEnvironmentVariable("PATH", strNewPathVar, EnvironmentVariableTarget.Process);
                        strPathVar = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
                        m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Add in using path proc: " + strPathVar);
                    }
                }
            }

            {
                this.Startup += new System.EventHandler(ThisAddIn_Startup);
                this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
            }
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "All startup initialization done");
        }

        #region get selected Item helpers

        private string GetEmailAddressFromMailItem(MailItem mi)
        { // resolve email registered in outlook for mail sender
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, mi.SenderName);
            string senderEmail = "";
            try
            {
                // If it is NOT an Exchange account,
                //it's simply EmailAddress, but if it IS an Exchange account,
                //we need to get the recipient's full SMTP email address
                if (mi.SenderEmailType.ToLower() == "ex")
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Trying to get email address from exchange server for : " + mi.SenderEmailAddress);
                    AddressEntry senderAdd = mi.Sender;

                    if (senderAdd.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                        senderAdd.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                    {
                        m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "User type is exchange");
                        ExchangeUser exchangeUser = senderAdd.GetExchangeUser();
                        if (exchangeUser != null)
                        {
                            senderEmail = exchangeUser.PrimarySmtpAddress;
                        }
                    }

                }
                else
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "SMTP address : " + mi.SenderEmailAddress);
                    senderEmail = mi.SenderEmailAddress.Replace("'", "");
                }
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "returning:" + senderEmail);
            }
            catch (Exception ex)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + ex.ToString());
            }

            return senderEmail;
        }
        private List<string> getTelephoneNumbersFromContact(ContactItem contactItem)
        {
            List<string> numbersList = new List<string>();
            try
            {
                if (contactItem.PrimaryTelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding PrimaryTelephoneNumber : " + contactItem.PrimaryTelephoneNumber);
                    if (contactItem.PrimaryTelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuPrimary + ": " + contactItem.PrimaryTelephoneNumber);
                    }
                }
                if (contactItem.BusinessTelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding BusinessTelephoneNumber : " + contactItem.BusinessTelephoneNumber);
                    if (contactItem.BusinessTelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuBuiness + ": " + contactItem.BusinessTelephoneNumber);
                    }
                }
                if (contactItem.Business2TelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding Business2TelephoneNumber : " + contactItem.Business2TelephoneNumber);
                    if (contactItem.Business2TelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuBusiness2 + ": " + contactItem.Business2TelephoneNumber);
                    }
                }
                if (contactItem.CompanyMainTelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding CompanyMainTelephoneNumber: " + contactItem.CompanyMainTelephoneNumber);
                    if (contactItem.CompanyMainTelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuCompany + ": " + contactItem.CompanyMainTelephoneNumber);
                    }
                }
                if (contactItem.OtherTelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding  OtherTelephoneNumber: " + contactItem.OtherTelephoneNumber);
                    if (contactItem.OtherTelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuOther + ": " + contactItem.OtherTelephoneNumber);
                    }
                }
                if (contactItem.MobileTelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding MobileTelephoneNumber : " + contactItem.MobileTelephoneNumber);
                    if (contactItem.MobileTelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuMobile + ": " + contactItem.MobileTelephoneNumber);
                    }
                }
                if (contactItem.HomeTelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding HomeTelephoneNumber: " + contactItem.HomeTelephoneNumber);
                    if (contactItem.HomeTelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuHome + ": " + contactItem.HomeTelephoneNumber);
                    }
                }
                if (contactItem.Home2TelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding Home2TelephoneNumber : " + contactItem.Home2TelephoneNumber);
                    if (contactItem.Home2TelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuHome2 + ": " + contactItem.Home2TelephoneNumber);
                    }
                }
                if (contactItem.AssistantTelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding AssistantTelephoneNumber : " + contactItem.AssistantTelephoneNumber);
                    if (contactItem.AssistantTelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuAssistant + ": " + contactItem.AssistantTelephoneNumber);
                    }
                }
                if (contactItem.CallbackTelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding CallbackTelephoneNumber: " + contactItem.CallbackTelephoneNumber);
                    if (contactItem.CallbackTelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuCallback + ": " + contactItem.CallbackTelephoneNumber);
                    }
                }
                if (contactItem.CarTelephoneNumber != null)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Adding CarTelephoneNumber : " + contactItem.CarTelephoneNumber);
                    if (contactItem.CarTelephoneNumber.Length > 5)
                    {
                        numbersList.Add(Properties.Resources.menuCar + ": " + contactItem.CarTelephoneNumber);
                    }
                }

                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Phone number list count:  " + numbersList.Count());

            }
            catch (Exception ex)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + ex.ToString());
            }

            return numbersList;
        }
        private string GetEmailFromContactItem(ContactItem contactItem)
        { // resolve email registered in outlook for contactItem selected for collection
            if (contactItem.IMAddress != null)
            {
                return contactItem.IMAddress;
            }
            if (contactItem.Email1AddressType == null)
            {
                return "";
            }
            if (contactItem.Email1AddressType.ToUpper() == "EX")
            {
                const string PR_EMS_AB_PROXY_ADDRESSES_A = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/80850102";
                PropertyAccessor olPropAccess = contactItem.PropertyAccessor;
                Object oProxyAddresses = olPropAccess.GetProperty(PR_EMS_AB_PROXY_ADDRESSES_A);
                String strBinaryemail = olPropAccess.BinaryToString(oProxyAddresses);
                Microsoft.Office.Interop.Outlook.Recipient olRecip = contactItem.Application.Session.GetRecipientFromID(strBinaryemail);
                if (olRecip != null)
                {
                    if (olRecip.Resolve() == true)
                    {
                        return (olRecip.AddressEntry.GetExchangeUser().PrimarySmtpAddress);
                    }
                }
            }

            if (contactItem.Email1Address != null)
            {
                return contactItem.Email1Address;
            }
            return "";
        }
        #endregion

        #region Selection

        void oCurrentExplorer_SelectionChange()
        {
            if ((m_itemCtxMenu != null) && m_bStartUpCompleted)
            {
                m_itemCtxMenu.invalidateThisRibbon();
                try
                {
                    CollectSelection(this.Application.ActiveExplorer().Selection);
                }
                catch (Exception e)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + e.Message);
                }

            }
        }

        public bool getContextMenuVisibleState(Microsoft.Office.Interop.Outlook.Selection oSelection)
        {
            //check if selected item is mail item or contact item and should display context menu or not
            foreach (Object SelObj in oSelection)
            {
                if ((SelObj is MailItem) || (SelObj is ContactItem))
                {
                    m_bCtxMenuVisible = true;
                    break;
                }
                else
                {
                    m_bCtxMenuVisible = false;
                    break;
                }
            }
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Context menu can visible for selected item" + m_bCtxMenuVisible.ToString());
            if (m_bCtxMenuVisible)
            {
                m_bCtxMenuVisible = canDisplayContextMenu();
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Context menu can visible" + m_bCtxMenuVisible.ToString());
            }
            return m_bCtxMenuVisible;
        }
        public void CollectSelection(Microsoft.Office.Interop.Outlook.Selection oSelection)
        {
            if ((oSelection.Count < 1) || (m_MELMEFENApi == null))
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "webSocket object is NULL");
                cleanUpSelection();
                return;
            }
            if (!getContextMenuVisibleState(oSelection))
            {
                cleanUpSelection();
                return;
            }
            try
            {
                bool bApiSessionActive = false;
                if (m_MELMEFENApi != null)
                {
                    bApiSessionActive = (m_MELMEFENApi.clientRunningStatus() && m_MELMEFENApi.isConnected() && (m_EventWrapperManager.sessionCapabilities > 0));
                }
                m_bChatEnabled = m_bVoipCallEnabled = m_bXsiCallEnabled = m_bVideoCallEnabled = bApiSessionActive;

                if (bApiSessionActive == false)
                { // communicator not running
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, " Communicator not running");
                    cleanUpSelection();
                    return;
                }
                refreshSessionCapabilities();

                dtCurrentSelectedObjects.Rows.Clear();
                m_dtCurrentSelectedMELMEFENContacts.Rows.Clear();
                m_currentSelectedPhoneNumberList.Clear();
                bool bFirstTime = true;

                if ((((m_MELMEFENApi.usingLyncWrapper == true) && (oSelection.Count == 1))) || (m_MELMEFENApi.usingLyncWrapper == false))
                {
                    foreach (Object SelObj in oSelection)
                    {
                        string strEmailId = "";
                        dtCurrentSelectedObjects.Rows.Add(SelObj);
                        ContactItem contactObj = null;
                        if (SelObj is MailItem)
                        {
                            MailItem mailItem = SelObj as MailItem;
                            strEmailId = GetEmailAddressFromMailItem(mailItem);
                            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "  Email ID returned :" + strEmailId);
                            if (bFirstTime)
                            {
                                bFirstTime = false;
                                contactObj = searchContactFromEmailID(strEmailId);
                                if (contactObj != null)
                                {
                                    m_currentSelectedPhoneNumberList = getTelephoneNumbersFromContact(contactObj);
                                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "m_currentSelectedPhoneNumberList Count " + m_currentSelectedPhoneNumberList.Count);
                                }
                                else
                                {
                                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Contact not found: " + strEmailId);
                                }
                            }

                        }
                        else if (SelObj is ContactItem)
                        {
                            contactObj = SelObj as ContactItem;
                            strEmailId = GetEmailFromContactItem(contactObj);
                            if (bFirstTime)
                            {
                                bFirstTime = false;
                                m_currentSelectedPhoneNumberList = getTelephoneNumbersFromContact(contactObj);

                            }
                            if (strEmailId.Trim().Length == 0) //if email id is not avaialble, search number
                            {
                                List<string> tmpPhones = getTelephoneNumbersFromContact(contactObj);
                                if (tmpPhones.Count > 0)
                                { //this will generate extensions also
                                    //if extension number support is not required here user can use XMPP wrapper to make call which will generate same number
                                    strEmailId = tmpPhones[0].Substring(tmpPhones[0].IndexOf(':') + 1);
                                }
                            }
                        }
                        if (strEmailId.Trim().Length > 0)
                        {
                            if (strEmailId.IndexOf('@') < 0)
                            { //not a lync email id , more probably user will dial phone number using sipapi "uc client" wrapper
                                m_dtCurrentSelectedMELMEFENContacts.Rows.Add(strEmailId);
                                m_bChatEnabled = false;//not supported
                                continue;
                            }

                            int iCode = m_EventWrapperManager.getCommunicationCapabilities(strEmailId);
                            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, " getCommunicationCapabilities  email " + strEmailId + "  iCode " + iCode);
                            if (iCode > 0)
                            {
                                if (m_dtCurrentSelectedMELMEFENContacts.Rows.Find(strEmailId) == null)
                                {
                                    m_dtCurrentSelectedMELMEFENContacts.Rows.Add(strEmailId);

                                    //to add option for multiple user chat
                                    string strTmp = m_EventWrapperManager.decodeCommunicationCapabilitiesCode(iCode);
                                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, " decodeCommunicationCapabilitiesCode " + strTmp);
                                    if (strTmp.IndexOf("[chat]") == -1)
                                    {
                                        m_bChatEnabled = false;
                                    }
                                    if (strTmp.IndexOf("[voip_call]") == -1)
                                    {
                                        m_bVoipCallEnabled = false;
                                    }
                                    if (strTmp.IndexOf("[xsi_call]") == -1)
                                    {
                                        m_bXsiCallEnabled = false;
                                    }
                                    if (strTmp.IndexOf("[video_call]") == -1)
                                    {
                                        m_bVideoCallEnabled = false;
                                    }

                                    if (m_MELMEFENApi.usingLyncWrapper == true)
                                    {// do not allow chat if contact not present in lync application (work around for issue : message sent failed with phone number as username)
                                        if (m_currentSelectedPhoneNumberList.Count == 0)
                                        {
                                            m_bXsiCallEnabled = false;
                                        }
                                        if (m_EventWrapperManager.getContactIdForLync(strEmailId) == "")
                                        {
                                            m_bChatEnabled = false;
                                            if (m_currentSelectedPhoneNumberList.Count == 0)
                                            {
                                                m_bVoipCallEnabled = false;
                                                m_bVideoCallEnabled = false;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (contactObj != null)
                            { // this block is required for the contact not present in omni application database
                                strEmailId = "";
                                List<string> tmpPhones = getTelephoneNumbersFromContact(contactObj);
                                if (tmpPhones.Count > 0)
                                { //this will generate extensions also
                                    strEmailId = tmpPhones[0].Substring(tmpPhones[0].IndexOf(':') + 1);
                                }
                                else
                                { // disable now playing and attended forawrd features as as phone numebr can be dialled with XMPP email id
                                    m_bVoipCallEnabled = m_bXsiCallEnabled = m_bVideoCallEnabled = false;
                                }
                                m_dtCurrentSelectedMELMEFENContacts.Rows.Add(strEmailId);
                                m_bChatEnabled = false;
                            }
                        }
                    }
                }
                if (m_dtCurrentSelectedMELMEFENContacts.Rows.Count == 0)
                {
                    cleanUpSelection();
                }
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, " (m_dtCurrentSelectedMELMEFENContacts.Rows.Count != 0)  returning " + m_dtCurrentSelectedMELMEFENContacts.Rows.Count);
            }
            catch (Exception Ex)
            {
                cleanUpSelection();
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + Ex.Message);
            }
        }
        public void cleanUpSelection()
        {
            dtCurrentSelectedObjects.Rows.Clear();
            m_dtCurrentSelectedMELMEFENContacts.Rows.Clear();
            m_currentSelectedPhoneNumberList.Clear();

            m_bChatEnabled = false;
            m_bVoipCallEnabled = false;
            m_bXsiCallEnabled = false;
            m_bVideoCallEnabled = false;
        }
        private void callContactNumberFromMailId(string emailId)
        {
            if (m_MELMEFENApi != null)
            {
                ContactItem contactObj = searchContactFromEmailID(emailId);
                List<string> numbersList = getTelephoneNumbersFromContact(contactObj);
                if (numbersList.Count > 0)
                {
                    string strPhoneNumber = numbersList[0].Substring(numbersList[0].IndexOf(':') + 1);
                    m_MELMEFENApi.startCommunication(CommunicationType.CtVoIPCall, strPhoneNumber);
                }
            }
        }
        #endregion

        #region Work around for To, CC, BCC recipients issue for outlook 2007/outlook 2010 unicode domain users https://msdn.microsoft.com/en-us/library/ff861953.aspx
        // try to get Contact item object form outlook if email id is passed
        private ContactItem searchContactFromEmailID(string emailId)
        {
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, emailId);

            try
            {
                if (m_OutlookContactsCache.Count == 0)
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "preparing contact cache - start");
                    Items contactFolderItems = Globals.ThisAddIn.Application.ActiveExplorer().Session.GetDefaultFolder(
                        Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts).Items;
                    Object actionItem = null;
                    for (int con = 1; contactFolderItems.Count >= con; con++)
                    {
                        actionItem = contactFolderItems[con];
                        updateOutlookContactCache(actionItem);
                    }
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "preparing contact cache - end");

                }
                if (m_OutlookContactsCache.ContainsKey(emailId))
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Contact found");
                    return m_OutlookContactsCache[emailId];
                }
            }
            catch (Exception Ex)
            {
                m_OutlookContactsCache.Clear();
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_ERROR, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Exception - " + Ex.ToString());
            }
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Contact not found with email id " + emailId);
            return null;
        }
        private bool updateEmailInCache(ContactItem contact, string email)
        {
            if (email != null)
            {
                if (m_OutlookContactsCache.ContainsKey(email))
                {
                    m_OutlookContactsCache[email] = contact;
                }
                else
                {
                    m_OutlookContactsCache.Add(email, contact);
                }
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Contact Cached: " + email);
            }
            return email != null;
        }
        private void updateOutlookContactCache(object itemObj)
        {
            if (itemObj is Microsoft.Office.Interop.Outlook.ContactItem)
            {
                ContactItem foundItem = itemObj as Microsoft.Office.Interop.Outlook.ContactItem;
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Found Contact with, Email1: " + foundItem.Email1Address +
                    " ,Email2: " + foundItem.Email2Address +
                    " ,Email3: " + foundItem.Email3Address
                    );
                if (updateEmailInCache(foundItem, foundItem.Email1Address) |
                updateEmailInCache(foundItem, foundItem.Email2Address) |
                updateEmailInCache(foundItem, foundItem.Email3Address) |
                updateEmailInCache(foundItem, foundItem.IMAddress))
                {
                    m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_DEBUG, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Contact added in cache with, Email1: " + foundItem.Email1Address +
                    " ,Email2: " + foundItem.Email2Address +
                    " ,Email3: " + foundItem.Email3Address
                    );
                }
            }
        }
        #endregion

        public string getSelectedItems(DataTable dtTmp, out bool isMultipleSelection)
        {
            string strSelectedItems = "";
            isMultipleSelection = (dtTmp.Rows.Count > 1);
            if (dtTmp.Rows.Count == 1)
            {
                strSelectedItems = (string)dtTmp.Rows[0]["email"];
                if (strSelectedItems.IndexOf('@') > 0)
                {
                    if (m_MELMEFENApi.usingLyncWrapper == true)
                    {
                        strSelectedItems = m_EventWrapperManager.getContactIdForLync(strSelectedItems);
                    }
                    else
                    {
                        strSelectedItems = m_EventWrapperManager.getContactId(strSelectedItems).ToString();
                    }
                }
            }
            else
            {
                foreach (DataRow dr in dtTmp.Rows)
                {
                    string drItem = (string)dr["email"];
                    if (drItem.IndexOf('@') > 0)
                    {
                        if (strSelectedItems.Length > 0)
                        {
                            if (m_MELMEFENApi.usingLyncWrapper == true)
                            {
                                strSelectedItems = m_EventWrapperManager.getContactIdForLync(drItem);
                            }
                            else
                            {
                                strSelectedItems += "," + m_EventWrapperManager.getContactId(drItem).ToString();
                            }
                        }
                        else
                        {
                            if (m_MELMEFENApi.usingLyncWrapper == true)
                            {
                                strSelectedItems = m_EventWrapperManager.getContactIdForLync(drItem);
                            }
                            else
                            {
                                strSelectedItems = m_EventWrapperManager.getContactId(drItem).ToString();
                            }
                        }
                    }
                    else
                    {
                        if ((strSelectedItems.Length > 0) && (strSelectedItems.EndsWith(", ") == false))
                        {
                            strSelectedItems += ",";
                        }
                        strSelectedItems += drItem + ", ";
                    }
                }
            }
            return strSelectedItems;
        }
        #endregion

        #region Application plugin release resource cleanup
        void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            if (m_constAddInGUID != null)
            {
                Registry.SetValue(m_addinRegRoot + @"\olwnd", "wnd", 0);
            }
            messageHandler.ReleaseHandle();
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Unhooking");
            m_strOutlookVersion = "";
            if (m_MELMEFENApi != null)
            {
                m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "m_MELMEFENApi Releasing");
                m_MELMEFENApi.cleanUpConnection();
                m_MELMEFENApi = null;
            }
            m_OutlookContactsCache.Clear();
            if (m_itemCtxMenu != null)
            {
                m_itemCtxMenu = null;
            }
            m_Logger.logMsg(BTBCOLLogLevel.BTBCOL_TRACE, this.GetType().Name, MethodBase.GetCurrentMethod().Name, "Closing the log file");
            m_Logger.WriteAllCacheToFile();
        }
        #endregion

        #region VSTO generated code

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, System.IServiceProvider serviceProvider) : 
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = base.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.ThisAddIn = this;

            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        /// <summary>
        /// Initializes the internal data cache.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if ((this.DataHost == null))
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        /// <summary>
        /// Initializes runtime data sources.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {

        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        /// <summary>
        /// Instantiates controls and components.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        /// <summary>
        /// Instantiates controls and components.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }
        #endregion
    }
}
