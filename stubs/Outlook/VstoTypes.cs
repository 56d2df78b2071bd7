// Stand-in for the VSTO add-in base types (Microsoft.Office.Tools.*, Microsoft.VisualStudio.Tools.Applications.Runtime),
// not Microsoft's code: only what the add-in's class and its generated Globals call, plus the few Raise/Get
// methods through which a host plays Outlook's part (set Application, raise Startup/Shutdown, load the ribbon).
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Outlook
{
    public interface IFormRegion
    {
    }

    public class FormRegionCollectionBase : System.Collections.ObjectModel.ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list) : base(list)
        {
        }
    }

    public class Factory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory() => _ribbonFactory;
    }

    public abstract class OutlookAddInBase
    {
        private readonly List<IFormRegion> _formRegions = new List<IFormRegion>();

        /// <summary>The host's Outlook application; the host sets it before it raises Startup.</summary>
        public Microsoft.Office.Interop.Outlook.Application Application { get; set; }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        public IList<IFormRegion> GetFormRegions() => _formRegions.AsReadOnly();

        /// <summary>Builds the requested collection type (its constructor takes the region list) for the given window.</summary>
        public object GetFormRegions(object window, Type type) =>
            Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { GetFormRegions() }, null);

        /// <summary>Host side: the ribbon object Outlook asks the add-in for when it loads.</summary>
        public IRibbonExtensibility GetRibbonExtensibility() => CreateRibbonExtensibilityObject();

        /// <summary>Host side: a form region the host shows.</summary>
        public void AddFormRegion(IFormRegion region) => _formRegions.Add(region);

        public void RaiseStartup() => Startup?.Invoke(this, EventArgs.Empty);

        public void RaiseShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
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
            Factory = factory;
        }

        protected RibbonFactory Factory { get; }

        /// <summary>The ribbons of one window: a collection of the same type, built on the same factory.</summary>
        protected T GetRibbonContextCollection<T>(object context) =>
            (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { Factory }, null);
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks the add-in's start object; the add-in's file imports this namespace.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int number)
        {
            Number = number;
        }

        public int Number { get; }
    }
}
