using System;
using RCEngineLib;
using Valletra.PluginFramework;
using Valletra.RCPlugin.RcBurnSupport;

[assembly: PluginClassType(typeof(MyPlugin))]

namespace Valletra.RCPlugin.RcBurnSupport
{
    /// <summary>
    /// Interaction logic for MyPlugin.xaml: offers no task, only the "RCEngine" service.
    /// </summary>
    public partial class MyPlugin : Plugin
    {
        public MyPlugin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The engine the "RCEngine" service hands out; null while the service is not started.
        /// </summary>
        internal static EnginePx Engine
        {
            get
            {
                Service service = PluginMgr.Current.ServiceList["RCEngine"];
                return service == null ? null : service.GetService(typeof(EnginePxClass)) as EnginePx;
            }
        }
    }

    /// <summary>
    /// The object of the "RCEngine" service: Service.Start creates it on the UI thread, and it
    /// creates the one disc engine, whose events then arrive on that thread.
    /// </summary>
    public class EngineService : IServiceProvider
    {
        private readonly EnginePxClass _Engine = new EnginePxClass();

        public object GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(_Engine) ? _Engine : null;
        }
    }
}
