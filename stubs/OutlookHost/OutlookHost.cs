// Stand-in for Outlook hosting a VSTO add-in (not Microsoft's code). It does what Outlook and the VSTO runtime
// do around the add-in's life: makes the Application, creates the add-in class from its assembly, raises
// Startup, asks the ribbon for its XML and calls its onLoad, opens the main explorer; Dispose closes the
// explorer and raises Shutdown. Run: OutlookHost.exe <add-in dll> <add-in class> (the entry point an add-in's
// manifest names); it stays up until standard input ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Outlook;

namespace OutlookStandIn
{
    public sealed class OutlookHost : IDisposable
    {
        public static readonly string[] RibbonIds = { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Read", "Microsoft.Outlook.Mail.Compose" };

        public OutlookHost(string addInPath, string addInClass, string version = "16.0")
        {
            Application = new Application(version);
            var type = Assembly.LoadFrom(addInPath).GetType(addInClass, true);
            AddIn = (OutlookAddInBase)Activator.CreateInstance(type, new Factory());
            AddIn.Application = Application;
            var ribbon = AddIn.GetRibbonExtensibility();
            AddIn.RaiseStartup();
            if (ribbon != null)
            {
                foreach (var id in RibbonIds)
                {
                    RibbonXml[id] = ribbon.GetCustomUI(id);
                }

                var onLoad = RibbonXml.Values.Where(x => x != null).Select(x => (string)XDocument.Parse(x).Root.Attribute("onLoad")).FirstOrDefault(n => n != null);
                if (onLoad != null)
                {
                    ribbon.GetType().GetMethod(onLoad).Invoke(ribbon, new object[] { Ribbon });
                }
            }

            Explorer = new Explorer("Inbox");
            Application.Explorers.Add(Explorer);
        }

        public Application Application { get; }

        public OutlookAddInBase AddIn { get; }

        public Explorer Explorer { get; }

        public RibbonUI Ribbon { get; } = new RibbonUI();

        /// <summary>The XML the add-in's ribbon gave for each ribbon id (null: none).</summary>
        public Dictionary<string, string> RibbonXml { get; } = new Dictionary<string, string>();

        public void Dispose()
        {
            Explorer.RaiseClose();
            AddIn.RaiseShutdown();
        }

        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: OutlookHost <add-in dll> <add-in class>");
                return 2;
            }

            using (var host = new OutlookHost(args[0], args[1]))
            {
                Console.WriteLine("Add-in {0} started; ribbons: {1}. End standard input to close.", host.AddIn.GetType().FullName,
                    string.Join(", ", host.RibbonXml.Where(r => r.Value != null).Select(r => r.Key)));
                Console.In.ReadToEnd();
            }

            return 0;
        }
    }
}
