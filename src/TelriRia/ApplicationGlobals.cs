/*
 * Branding and integration constants shared by the connector and the add-in. The company and
 * product names build the settings, log and registry locations; the integration flag is the
 * presence source used when application_setting.ini has none.
 */
namespace Globals
{
    public static class ApplicationGlobals
    {
        private const string m_strCompanyName = "TelriRia";
        private const string m_strProductName = "MELMEFEN";
        /// <summary>
        /// False: without a "source" key the WebSocket wrapper is used.
        /// </summary>
        private const bool m_bLyncIntegration = false;

        public static string getCompanyName()
        {
            return m_strCompanyName;
        }

        public static string getProductName()
        {
            return m_strProductName;
        }

        public static bool getLyncIntegration()
        {
            return m_bLyncIntegration;
        }
    }
}
