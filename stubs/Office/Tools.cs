/*
 * Stand-in for the VSTO runtime (Microsoft.Office.Tools.*, Microsoft.VisualStudio.Tools.
 * Applications.Runtime): the add-in base class and the factory its generated code calls. The
 * runtime's own part, creating the add-in and driving its life cycle, is done by
 * stubs/OutlookHost through the internal Runtime* methods.
 */
using System;
using Microsoft.Office.Core;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
        }
    }
}

namespace Microsoft.Office.Tools
{
    public interface IDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }

    public class CustomTaskPaneCollection : IDisposable
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonFactory
    {
    }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface IFormRegion
    {
    }

    public class Factory
    {
        public Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory()
        {
            return new Microsoft.Office.Tools.Ribbon.RibbonFactory();
        }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(object host, object hostContext, string primaryCookie, string identifier, object container)
        {
            return new CustomTaskPaneCollection();
        }
    }

    public abstract class OutlookAddInBase
    {
        private readonly IServiceProvider m_serviceProvider;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            m_serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected IDataHost DataHost
        {
            get { return null; }
        }

        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)m_serviceProvider.GetService(type);
        }

        protected void BeginInit()
        {
        }

        protected void EndInit()
        {
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            if (Startup != null)
            {
                Startup(this, EventArgs.Empty);
            }
        }

        protected virtual void OnShutdown()
        {
            if (Shutdown != null)
            {
                Shutdown(this, EventArgs.Empty);
            }
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        internal void RuntimeStart()
        {
            Initialize();
            InitializeDataBindings();
            FinishInitialization();
        }

        internal IRibbonExtensibility RuntimeRequestRibbon()
        {
            return CreateRibbonExtensibilityObject();
        }

        /// <summary>
        /// Raises Shutdown each time the host quits, while Outlook by default closes without
        /// raising an add-in's Shutdown event.
        /// </summary>
        internal void RuntimeShutdown()
        {
            OnShutdown();
        }
    }
}
