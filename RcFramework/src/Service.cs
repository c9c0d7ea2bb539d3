using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using UTrace;

namespace Valletra.PluginFramework
{
    /// <summary>
    /// When PluginMgr.StartupServices starts a service.
    /// </summary>
    public enum StartupKind
    {
        AtStartup,
        AfterStartup
    }

    /// <summary>
    /// A service a plugin offers to the others. Start creates an object of class ClassName from ClassAssembly
    /// (loaded from ClassAssemblyLocation when not set); GetService hands out what that object provides: its
    /// IServiceProvider answer, or the object itself when it is of the type asked for. Null while not started.
    /// </summary>
    public class Service
    {
        private object _Instance;

        public Assembly ClassAssembly { get; set; }
        public String ClassAssemblyLocation { get; set; }
        public String ClassName { get; set; }
        public String Key { get; set; }
        public StartupKind StartupKind { get; set; }

        public Boolean IsStarted
        {
            get { return _Instance != null; }
        }

        public void Start()
        {
            if (_Instance == null)
            {
                if (ClassAssembly == null)
                {
                    ClassAssembly = PluginMgr.Current.LoadServicePluginAssembly(ClassAssemblyLocation, Key);
                }
                if (ClassAssembly != null)
                {
                    _Instance = ClassAssembly.CreateInstance(ClassName);
                }
                if (_Instance == null)
                {
                    TraceOut.Error("Failed to start service \"{0}\": class \"{1}\" not found", Key, ClassName);
                }
            }
        }

        public void Stop()
        {
            IDisposable disposable = _Instance as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            _Instance = null;
        }

        public object GetService(Type serviceType)
        {
            IServiceProvider provider = _Instance as IServiceProvider;
            if (provider != null)
            {
                return provider.GetService(serviceType);
            }
            return serviceType.IsInstanceOfType(_Instance) ? _Instance : null;
        }

        public override string ToString()
        {
            return Key;
        }
    }

    /// <summary>
    /// Service list; the string indexer returns the service with that key, or null.
    /// </summary>
    public class Services : List<Service>
    {
        public Service this[String key]
        {
            get { return Find(delegate(Service item) { return item.Key == key; }); }
        }
    }

    /// <summary>
    /// Assembly attribute naming the Plugin class of a plugin assembly (Plugin.Load creates it).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginClassType : Attribute
    {
        public PluginClassType(Type pluginType)
        {
            PluginType = pluginType;
        }

        public Type PluginType { get; private set; }
    }

    public interface IReadOnlySettings
    {
    }

    public interface IReadOnlySettingsProvider
    {
        IReadOnlySettings ReadOnlySettings { get; }
    }

    public interface ISettingsProvider
    {
        ApplicationSettingsBase Settings { get; }
    }

    /// <summary>
    /// Implemented by option pages: PluginMgr.SaveSettings calls OnSave, RestoreDefaultSettings OnRestoreDefaults.
    /// </summary>
    public interface ISettingsCallback
    {
        void OnSave();
        void OnRestoreDefaults();
    }
}
