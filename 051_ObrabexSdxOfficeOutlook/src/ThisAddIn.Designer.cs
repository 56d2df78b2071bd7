namespace Obrabex.Sdx.Office.Outlook
{
    using Microsoft.Office.Tools.Outlook;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using System;
    using System.Collections.Generic;
    using Microsoft.Office.Interop.Outlook;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Office = Microsoft.Office.Core;
    
    
    /// <summary>
    /// Represents the strongly typed global objects that are available in ThisAddIn.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
    internal sealed class Globals
    {
        private Globals()
        {
        }

        private static SwitchAddin _SwitchAddin;
        internal static SwitchAddin SwitchAddin
        {
            get
            {
                return _SwitchAddin;
            }
            set
            {
                if ((_SwitchAddin == null))
                {
                    _SwitchAddin = value;
                    return;
                }
                throw new System.NotSupportedException();
            }
        }
        private static Microsoft.Office.Tools.Outlook.Factory _factory;
        internal static Microsoft.Office.Tools.Outlook.Factory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                if ((_factory == null))
                {
                    _factory = value;
                    return;
                }
                throw new System.NotSupportedException();
            }
        }
        private static ThisRibbonCollection _ThisRibbonCollection;
        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if ((_ThisRibbonCollection == null))
                {
                    _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
        private static ThisFormRegionCollection _ThisFormRegionCollection;
        internal static ThisFormRegionCollection FormRegions
        {
            get
            {
                if ((_ThisFormRegionCollection == null))
                {
                    _ThisFormRegionCollection = new ThisFormRegionCollection(SwitchAddin.GetFormRegions());
                }
                return _ThisFormRegionCollection;
            }
        }
    }

    /// <summary>
    /// Represents a collection of all ribbons in the add-in project that are associated
    /// with contexts.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : 
                base(factory)
        {
        }
        
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }
        
        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer);
            }
        }
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisFormRegionCollection : FormRegionCollectionBase
    {
        public ThisFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) : 
                base(list)
        {
        }

        internal WindowFormRegionCollection this[Explorer explorer] => 
             (WindowFormRegionCollection) Globals.SwitchAddin.GetFormRegions(explorer, typeof(WindowFormRegionCollection));

        internal WindowFormRegionCollection this[Inspector inspector] => 
             (WindowFormRegionCollection) Globals.SwitchAddin.GetFormRegions(inspector, typeof(WindowFormRegionCollection));
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class WindowFormRegionCollection : FormRegionCollectionBase
    {
        public WindowFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) : 
                base(list)
        {
        }
    }
}
