using System;
using Valletra.PluginFramework;

namespace PelvaNia.Framework
{
    /// <summary>
    /// The application's plugin manager (declared in its PluginMgr.xaml): the plugin manager
    /// plus the event through which the application builds web addresses.
    /// </summary>
    public class RcPluginMgr : PluginMgr
    {
        public delegate String CreateRedirectURLDelegate(String redirectParam);

        public event CreateRedirectURLDelegate OnCreateRedirectURL;
    }
}
