/*
 * Stand-in for Office's shared type library (Microsoft.Office.Core): the ribbon interfaces the
 * add-in implements or is handed. Office itself (here stubs/OutlookHost) implements the control
 * and ribbon UI objects.
 */
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("OutlookHost")]

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }
}
