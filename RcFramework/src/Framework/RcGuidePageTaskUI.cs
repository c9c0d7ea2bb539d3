using Valletra.PluginFramework;

namespace PelvaNia.Framework
{
    /// <summary>
    /// Base of the guide pages. The main window tells them its size whenever it changes and
    /// when a page is selected; a page that lays itself out by that size overrides
    /// OnMainWindowSizeChanged.
    /// </summary>
    public class RcGuidePageTaskUI : TaskUI
    {
        public virtual void OnMainWindowSizeChanged(double height, double width)
        {
        }
    }
}
