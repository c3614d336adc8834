/*
 * The add-in's designer part: the host objects the generated code in ThisAddIn.cs assigns, and
 * the ribbon and form region collections Globals.cs creates. The add-in has no form regions.
 */
using System.Collections.Generic;

namespace AlriLin
{
    public sealed partial class ThisAddIn
    {
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;
        internal Microsoft.Office.Interop.Outlook.Application Application;

        [System.Diagnostics.DebuggerNonUserCode()]
        internal IList<Microsoft.Office.Tools.Outlook.IFormRegion> GetFormRegions()
        {
            return new List<Microsoft.Office.Tools.Outlook.IFormRegion>();
        }
    }

    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;
        private static ThisRibbonCollection _ThisRibbonCollection;
        private static ThisFormRegionCollection _ThisFormRegionCollection;
    }

    internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : base(factory)
        {
        }
    }

    internal sealed partial class ThisFormRegionCollection : System.Collections.ObjectModel.ReadOnlyCollection<Microsoft.Office.Tools.Outlook.IFormRegion>
    {
        internal ThisFormRegionCollection(IList<Microsoft.Office.Tools.Outlook.IFormRegion> formRegions) : base(formRegions)
        {
        }
    }
}
