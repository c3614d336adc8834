/*
 * The kinds of communication a connector can be asked to start, and small helpers for the
 * capability codes and strings the communicator reports.
 */
namespace TelriRia
{
    public enum CommunicationType
    {
        CtVoIPCall,
        CtVideoCall,
        CtXsiCall,
        CtIm_ID,
        CtIm_IDList,
        CtVoIP_ID,
        CtXsiCallFromPhone,
        CtXsiCallFromPhoneList,
        CtVideoCallList
    }

    public static class TelriRiaHelper
    {
        /// <summary>
        /// The communicator sends a contact's capability code as decimal text; text that is not a
        /// number gives 0.
        /// </summary>
        public static int communicationCapabilitiesFromString(string strCode)
        {
            int iCode;
            if (int.TryParse(strCode, out iCode) == false)
            {
                iCode = 0;
            }
            return iCode;
        }

        public static bool IsBitSet(int iCode, int iFlag)
        {
            return (iCode & iFlag) == iFlag;
        }
    }

    public static class Ext
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }
    }
}
