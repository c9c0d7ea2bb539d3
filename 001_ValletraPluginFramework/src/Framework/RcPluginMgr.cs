using System;
using Valletra.PluginFramework;

namespace PelvaNia.Framework
{
    /// <summary>
    /// The application's plugin manager (declared in its PluginMgr.xaml): the plugin manager
    /// plus the web addresses the application builds for its plugins.
    /// </summary>
    public class RcPluginMgr : PluginMgr
    {
        public delegate String CreateRedirectURLDelegate(String redirectParam);

        public event CreateRedirectURLDelegate OnCreateRedirectURL;

        /// <summary>
        /// The address the application gives for redirectParam, or empty when it gives none.
        /// </summary>
        public string CreateRedirectURL(string redirectParam)
        {
            String url = String.Empty;
            if (OnCreateRedirectURL != null)
            {
                url = OnCreateRedirectURL(redirectParam);
            }
            return url;
        }
    }
}
