/*
 * Supplies the callbacks for a right-click context menu: visibility, labels and icons, enabled
 * states, dynamically built submenu XML, and click handlers that start a chat, VoIP call, call
 * from phone or video call through the add-in's MELMEFENApi. GetCustomUI hands Office the embedded
 * menu definition, and IsVisible also captures the current selection into the add-in. Enabled
 * states come from the add-in's capability flags. The exception is when the API reports
 * usingLyncWrapper; then getXmlContent first recomputes local submenu flags from the session
 * capability code. Clicks either read the selected addresses back from the add-in or take a number
 * from the clicked button's tag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Office = Microsoft.Office.Core;
using MELMEFENLogger;
using TelriRia;

namespace AlriLin
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class BTBCOLItemCtxMenu : Microsoft.Office.Core.IRibbonExtensibility
    {
        #region construction
        /// <summary>
        /// All submenu flags start enabled. Until refreshSubMenuEnableState runs, every submenu
        /// item reports enabled in the usingLyncWrapper case.
        /// </summary>
        public BTBCOLItemCtxMenu(ThisAddIn thisAddinRef)
        {
            m_SelectedPhoneNumberFromEmail = "";
            m_bSubMenuXsiCallEnabled = true;
            m_bSubMenuVoipCallEnabled = true;
            m_bSubMenuVideoCallEnabled = true;
            m_bSubMenuCallWithProductEnabled = true;
            m_thisAddinRef = thisAddinRef;
        }
        #endregion

        #region IRibbonExtensibility 成员

        /// <summary>
        /// Invalidates the control on every call so that Office queries it again and the returned
        /// visibility stays current. The selection is collected only on the first call of each run
        /// of m_MaxIsVisbleCanCall calls. With the limit 4, calls 1 and 5 collect it, calls 2 to 4
        /// do not, and the counter returns to 0 after call 4. The result is the add-in's
        /// m_bCtxMenuVisible flag, even after an exception.
        /// </summary>
        public bool IsVisible(Office.IRibbonControl control)
        {
            try
            {
                ribbon.InvalidateControl(control.Id);

                // The post-increment means the test sees the old count, so only a count of 0
                // triggers collection.
                if (m_currIsVisibleCalledNum++ == 0)
                {
                    Selection sel = control.Context as Selection;
                    m_thisAddinRef.CollectSelection(sel);
                }
                if (m_currIsVisibleCalledNum >= m_MaxIsVisbleCanCall)
                {
                    m_currIsVisibleCalledNum = 0;
                }
            }
            catch (System.Exception ex)
            {
                m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_ERROR, GetType().Name,System.Reflection.MethodBase.GetCurrentMethod().Name,"Exception - " + ex.ToString());
            }
            
            return m_thisAddinRef.m_bCtxMenuVisible;
        }
        public System.Drawing.Image GetCallIcon(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.Call;
        }
        public string GetCallLabel(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.callCMItem;
        }
        public string GetCallIMLabel(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.callCMItem + " IM ";
        }
        public System.Drawing.Image GetChatIcon(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.chat;
        }
        public string GetChatLabel(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.chatCMItem;
        }
        public System.Drawing.Image GetCallPhoneIcon(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.CallfromPhone;
        }
        public string GetCallPhoneLabel(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.callPhoneCMItem;
        }
        public System.Drawing.Image GetVideoCallIcon(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.VideoCall;
        }
        public string GetVideoCallLabel(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.videoCallCMItem;
        }
        public System.Drawing.Image GetShareIcon(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.Share;
        }


        /// <summary>
        /// Strips carriage returns and line feeds from the stored number and keeps the cleaned
        /// value, so the IDctx click handlers later send it without them. The label is the call
        /// text, then " : ", then the number.
        /// </summary>
        public string IDmailCtxCallMenu_GetCallLabel(Office.IRibbonControl control)
        {
            m_SelectedPhoneNumberFromEmail = m_SelectedPhoneNumberFromEmail.Replace("\r", "").Replace("\n", "");
            return GetCallLabel(control) + " : " + m_SelectedPhoneNumberFromEmail;
        }

        /// <summary>
        /// Enabled only when the API object exists, its client is running and it is connected. The
        /// &amp;&amp; order means neither method is called on a null API.
        /// </summary>
        public bool IDmailCtxCallMenu_CanEnable(Office.IRibbonControl control)
        {
            return (m_thisAddinRef.MELMEFENApi != null && m_thisAddinRef.MELMEFENApi.clientRunningStatus() && m_thisAddinRef.MELMEFENApi.isConnected());
        }
        /// <summary>
        /// Recomputes the submenu flags used in the usingLyncWrapper case. Each flag is reset to
        /// true and turned off when its tag is missing from the decoded session capability text.
        /// For example, decoded text "[chat][video_call]" turns off the VoIP and phone flags and
        /// keeps video on. The call-with-product entry is disabled when the selection yields an
        /// empty address string.
        /// </summary>
        private void refreshSubMenuEnableState()
        {
            m_bSubMenuVoipCallEnabled = true;
            m_bSubMenuXsiCallEnabled = true;
            m_bSubMenuVideoCallEnabled = true;
            m_bSubMenuCallWithProductEnabled = true;
            int iCapabilityCode = m_thisAddinRef.MELMEFENApi.getCommunicatorSessionCapabilities();
            string strDecodeString = m_thisAddinRef.m_EventWrapperManager.decodeCommunicationCapabilitiesCode(iCapabilityCode);
            m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "decodeCommunicationCapabilitiesCode " + strDecodeString);

            if (strDecodeString.IndexOf("[voip_call]") == -1)
                m_bSubMenuVoipCallEnabled = false;
            if (strDecodeString.IndexOf("[xsi_call]") == -1)
                m_bSubMenuXsiCallEnabled = false;
            if (strDecodeString.IndexOf("[video_call]") == -1)
                m_bSubMenuVideoCallEnabled = false;

            bool b_IsMultipleSelection = false;
            string strCallStringEmailList = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out b_IsMultipleSelection);
            if (strCallStringEmailList == "")
            {
                m_bSubMenuCallWithProductEnabled = false;
                m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Call with product enable " + m_bSubMenuCallWithProductEnabled.ToString());
            }
        }
        /// <summary>
        /// Builds the XML for a dynamic submenu; the control id picks the click handler, enable
        /// getter and icon for its buttons. If the matching add-in capability is on, the first
        /// button calls the selected contacts with the product, using the "IM_" handler and the
        /// SubMenu_CallWithProduct getter. Then one button is added per phone number of the
        /// selection, with the number in its tag. For example, "IDDynamicCallMenu" with bVoipCall
        /// true and two numbers gives the ids IDDynamicCallMenuSubMenu-0 for the product entry and
        /// -1 and -2 for the numbers.
        /// </summary>
        public string getXmlContent(Microsoft.Office.Core.IRibbonControl control)
        {
            string btnImageGetter = "";
            string ctxMenuContextStr = "";
            string strSubMenuEnableGetter = "";
            string strSubMenuWithProductLabel = "SubMenu_CallWithProduct";
            string subMenuWithProductLabelContent = AlriLin.Properties.Resources.CallwithProduct + " " + m_thisAddinRef.m_ProductName;
            // Root element in the customUI namespace that Office expects for dynamic menu content.
            string strContents = @"<menu xmlns=""http://schemas.microsoft.com/office/2009/07/customui"">";
            List<string> phoneNumList = m_thisAddinRef.GetCurretnSelectedPhoneNumberList();
            // Running button counter. Each button id is the control id plus "SubMenu-" and this
            // number, which keeps ids unique within the menu.
            int nSubMenuId = 0;

            if (control.Id.Contains("IDDynamicCallMenu"))
            {
                ctxMenuContextStr = "OnCallMenuClick";
                strSubMenuEnableGetter = "SubMenu_CallEnable";
                btnImageGetter = "GetCallIcon";

                if (m_thisAddinRef.bVoipCall == true)
                {
                    strContents += @"<button id=""" + control.Id + "SubMenu-" + (nSubMenuId++) + @""" label=""" + " " + subMenuWithProductLabelContent + @""" getImage=""" + btnImageGetter + @"""  getEnabled=""" + strSubMenuWithProductLabel + @"""  onAction=""" + "IM_" + ctxMenuContextStr + @""" />";
                }
            }
            else if (control.Id.Contains("IDDynamicPhoneCallMenu"))
			{
                ctxMenuContextStr = "OnCallFromPhoneMenuClick";
                strSubMenuEnableGetter = "SubMenu_CallFromPhoneEnable";
                btnImageGetter = "GetCallPhoneIcon";

                // The product entry for calling from a phone is also left out when the API is
                // usingLyncWrapper.
                if (m_thisAddinRef.bXsiCall == true && m_thisAddinRef.MELMEFENApi.usingLyncWrapper == false)
                {
                    strContents += @"<button id=""" + control.Id + "SubMenu-" + (nSubMenuId++) + @""" label=""" + " " + subMenuWithProductLabelContent + @""" getImage=""" + btnImageGetter + @"""  getEnabled=""" + strSubMenuWithProductLabel + @"""  onAction=""" + "IM_" + ctxMenuContextStr + @""" />";
                }
            }
            else if (control.Id.Contains("IDDynamicVideoMenu"))
            {
                ctxMenuContextStr = "OnVideoCallMenuClick";
                strSubMenuEnableGetter = "SubMenu_VideoCallEnable";
                btnImageGetter = "GetVideoCallIcon";

                if (m_thisAddinRef.bVideoCall == true)
                {
                    strContents += @"<button id=""" + control.Id + "SubMenu-" + (nSubMenuId++) + @""" label=""" + " " + subMenuWithProductLabelContent + @""" getImage=""" + btnImageGetter + @"""  getEnabled=""" + strSubMenuWithProductLabel + @"""  onAction=""" + "IM_" + ctxMenuContextStr + @""" />";
                }
            }
            // The refresh runs before the buttons are shown, so the getEnabled callbacks read
            // flags that match the current session capabilities.
            if (m_thisAddinRef.MELMEFENApi.usingLyncWrapper == true)
            {
                refreshSubMenuEnableState();
                
            }
            // Numbers go into the label and tag as given. The click handlers later cut everything
            // up to the first ':' from the tag.
            foreach (string str in phoneNumList)
            {
                strContents += @"<button id=""" + control.Id + "SubMenu-" + (nSubMenuId++) + @""" label=""" + " " + str + @"""  tag=""" + str + @"""  getImage=""" + btnImageGetter + @"""  getEnabled=""" + strSubMenuEnableGetter + @"""  onAction=""" + ctxMenuContextStr + @""" />";
            }

            strContents += @"</menu>";
            return strContents;
        }
        public string GetShareLabel(Office.IRibbonControl control)
        {
            return AlriLin.Properties.Resources.shareCMItem;
        }
        public bool Chat_Enable(Office.IRibbonControl control)
        {
            return m_thisAddinRef.bChat;
        }
        public bool Call_Enable(Office.IRibbonControl control)
        {
            return m_thisAddinRef.bVoipCall;
        }
        public bool CallPhone_Enable(Office.IRibbonControl control)
        {
            return m_thisAddinRef.bXsiCall;
        }
        public bool Video_Enable(Office.IRibbonControl control)
        {
            return m_thisAddinRef.bVideoCall;
        }

        /// <summary>
        /// Without usingLyncWrapper the add-in's capability flag decides; with it, the flag set by
        /// refreshSubMenuEnableState decides. The phone and video getters below follow the same
        /// rule.
        /// </summary>
        public bool SubMenu_CallEnable(Office.IRibbonControl control)
        {
            return (m_thisAddinRef.MELMEFENApi.usingLyncWrapper == false) ? m_thisAddinRef.bVoipCall : m_bSubMenuVoipCallEnabled;
        }
        public bool SubMenu_CallFromPhoneEnable(Office.IRibbonControl control)
        {
            return (m_thisAddinRef.MELMEFENApi.usingLyncWrapper == false) ? m_thisAddinRef.bXsiCall : m_bSubMenuXsiCallEnabled;
        }
        public bool SubMenu_VideoCallEnable(Office.IRibbonControl control)
        {
            return (m_thisAddinRef.MELMEFENApi.usingLyncWrapper == false) ? m_thisAddinRef.bVideoCall : m_bSubMenuVideoCallEnabled;
        }
        /// <summary>
        /// Always enabled outside usingLyncWrapper. Otherwise it is disabled when the last refresh
        /// found no selected addresses.
        /// </summary>
        public bool SubMenu_CallWithProduct(Office.IRibbonControl control)
        {
            if (m_thisAddinRef.MELMEFENApi.usingLyncWrapper == false)
            {
                return true;
            }
            else
            {
                return m_bSubMenuCallWithProductEnabled;
            }
        }
        /// <summary>
        /// Returns the embedded menu definition, matched case-insensitively by name, or "" when
        /// isOutlookSupported is false.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            if (ThisAddIn.isOutlookSupported() == true)
            {
                return GetResourceText("AlriLin.BTBCOLItemCtxMenu.xml");
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Keeps the ribbon object that IsVisible uses to invalidate controls.
        /// </summary>
        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
        }

        #endregion

        #region Ribbon Callbacks
        internal void invalidateThisRibbon()
        {
        }

        /// <summary>
        /// This handler and the next two send the number held in m_SelectedPhoneNumberFromEmail,
        /// after any cleaning by IDmailCtxCallMenu_GetCallLabel. Each one uses its own call type.
        /// </summary>
        public void IDctxCall_Click(Office.IRibbonControl control)
        {
            m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, " Call " + m_SelectedPhoneNumberFromEmail);
            m_thisAddinRef.MELMEFENApi.startCommunication(TelriRia.CommunicationType.CtVoIPCall, m_SelectedPhoneNumberFromEmail);
        }

        public void IDctxCallPhone_Click(Office.IRibbonControl control)
        {
            m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, " Call from Phone " + m_SelectedPhoneNumberFromEmail);
            m_thisAddinRef.MELMEFENApi.startCommunication(TelriRia.CommunicationType.CtXsiCall, m_SelectedPhoneNumberFromEmail);
        }

        public void IDctxVideCall_Click(Office.IRibbonControl control)
        {
            m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, " Video Call " + m_SelectedPhoneNumberFromEmail);
            m_thisAddinRef.MELMEFENApi.startCommunication(TelriRia.CommunicationType.CtVideoCall, m_SelectedPhoneNumberFromEmail);
        }

        /// <summary>
        /// getSelectedItems returns the address string and whether several contacts were selected.
        /// That choice picks the list type CtIm_IDList or the single type CtVoIP_ID.
        /// </summary>
        public void IM_OnCallMenuClick(Office.IRibbonControl control)
        {
            bool b_IsMultipleSelection = false;
            string strCallStringEmailList = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out b_IsMultipleSelection);
            m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Call :" + strCallStringEmailList);
            m_thisAddinRef.MELMEFENApi.startCommunication((b_IsMultipleSelection == true) ? TelriRia.CommunicationType.CtIm_IDList : TelriRia.CommunicationType.CtVoIP_ID, strCallStringEmailList);
        }
        /// <summary>
        /// Always sends the address string with CtIm_ID, whether one or several contacts are
        /// selected.
        /// </summary>
        public void chatBtn_Click(Office.IRibbonControl control)
        {
            bool b_IsMultipleSelection = false;
            string strCallStringEmailList = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out b_IsMultipleSelection);
            m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Chat :" + strCallStringEmailList);
            m_thisAddinRef.MELMEFENApi.startCommunication(TelriRia.CommunicationType.CtIm_ID, strCallStringEmailList);
        }
        /// <summary>
        /// As in the call handler, the selection count picks between the list and the single
        /// call-from-phone type.
        /// </summary>
        public void IM_OnCallFromPhoneMenuClick(Office.IRibbonControl control)
        {
            bool b_IsMultipleSelection = false;
            string strCallStringEmailList = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out b_IsMultipleSelection);
            m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Call from phone :" + strCallStringEmailList);
            m_thisAddinRef.MELMEFENApi.startCommunication((b_IsMultipleSelection == true) ? TelriRia.CommunicationType.CtXsiCallFromPhoneList : TelriRia.CommunicationType.CtXsiCallFromPhone, strCallStringEmailList);
        }
        public void IM_OnVideoCallMenuClick(Office.IRibbonControl control)
        {
            bool b_IsMultipleSelection = false;
            string strCallStringEmailList = m_thisAddinRef.getSelectedItems(m_thisAddinRef.dtCurMelmefen, out b_IsMultipleSelection);
            m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Video Call: " + strCallStringEmailList);
            m_thisAddinRef.MELMEFENApi.startCommunication((b_IsMultipleSelection == true) ? TelriRia.CommunicationType.CtVideoCallList : TelriRia.CommunicationType.CtVideoCall, strCallStringEmailList);
        }

        /// <summary>
        /// Takes the number from the button tag after the first ':'. For example, tag "a:1234"
        /// gives "1234". A tag with no ':' is used whole, because IndexOf returns -1 and the
        /// substring starts at 0. An empty tag starts nothing.
        /// </summary>
        public void OnCallMenuClick(Office.IRibbonControl control)
        {
            string strPhoneNum = control.Tag;
            if (strPhoneNum != string.Empty)
            {
                strPhoneNum = strPhoneNum.Substring(strPhoneNum.IndexOf(':') + 1);
                m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Call: " + strPhoneNum);
                m_thisAddinRef.MELMEFENApi.startCommunication(TelriRia.CommunicationType.CtVoIPCall, strPhoneNum);
            }
        }
        /// <summary>
        /// Same tag parsing as OnCallMenuClick, sent with CtXsiCall.
        /// </summary>
        public void OnCallFromPhoneMenuClick(Office.IRibbonControl control)
        {
            string strPhoneNum = control.Tag;
            if (strPhoneNum != string.Empty)
            {
                strPhoneNum = strPhoneNum.Substring(strPhoneNum.IndexOf(':') + 1);
                m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Call from phone: " + strPhoneNum);
                m_thisAddinRef.MELMEFENApi.startCommunication(TelriRia.CommunicationType.CtXsiCall, strPhoneNum);
            }
        }
        /// <summary>
        /// Same tag parsing as OnCallMenuClick, sent with CtVideoCall.
        /// </summary>
        public void OnVideoCallMenuClick(Office.IRibbonControl control)
        {
            string strPhoneNum = control.Tag;
            if (strPhoneNum != string.Empty)
            {
                strPhoneNum = strPhoneNum.Substring(strPhoneNum.IndexOf(':') + 1);
                m_thisAddinRef.m_Logger.logMsg(MELMEFENLogger.BTBCOLLogLevel.BTBCOL_TRACE, GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Video call: " + strPhoneNum);
                m_thisAddinRef.MELMEFENApi.startCommunication(TelriRia.CommunicationType.CtVideoCall, strPhoneNum);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Scans the assembly's manifest resource names for a case-insensitive match and reads that
        /// resource as text. It returns null when no name matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (System.IO.StreamReader resourceReader = new System.IO.StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        //Variables
        private ThisAddIn m_thisAddinRef;
        private Office.IRibbonUI ribbon;
        /// <summary>
        /// Length of the cycle of IsVisible calls per selection capture.
        /// </summary>
        private const int m_MaxIsVisbleCanCall = 4;
        private int m_currIsVisibleCalledNum;
        /// <summary>
        /// Number sent by the IDctx click handlers; it starts empty.
        /// </summary>
        private string m_SelectedPhoneNumberFromEmail;
        /// <summary>
        /// Submenu enable flags for the usingLyncWrapper case. They are set by
        /// refreshSubMenuEnableState and read by the SubMenu getters.
        /// </summary>
        private bool m_bSubMenuXsiCallEnabled;
        private bool m_bSubMenuVoipCallEnabled;
        private bool m_bSubMenuVideoCallEnabled;
        private bool m_bSubMenuCallWithProductEnabled;
    }
    
}
