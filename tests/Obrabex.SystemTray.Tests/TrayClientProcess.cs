/*
 * Chooses its work from args[0] and writes the results to stdout. The two event modes subscribe to
 * login events and print each one. "policies" prints the user's name, label ids and whether a DEM
 * policy exists. "open" opens a container and prints a.txt from its root. It returns 0 on success.
 * On any exception, including a missing argument or a bad Guid, it prints one line and returns 1.
 */
using System;
using System.IO;
using System.Linq;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Common;

/// <summary>Another program on the tray's machine, run as its own process by the tests: it uses 042's classes and prints what it gets.</summary>
public static class TrayClientProcess
{
    public static int Main(string[] args)
    {
        try
        {
            switch (args[0])
            {
                case "events":
                case "service events":
                    EventHandler<UserLoginEventsArgs> print = (s, e) => Console.WriteLine("login " + e.UserSignedIn + " " + e.UserAccountInfo.UserPrincipalName);
                    // "events" uses the static SystemTrayMonitor.Login. "service events" uses the
                    // UserLogin event of a service instance.
                    if (args[0] == "events")
                        SystemTrayMonitor.Login += print;
                    else
                        TrayServiceFactory.CreateService().UserLogin += print;
                    // "ready" shows that the subscription is in place. ReadToEnd then keeps the
                    // process, and its handler, alive until stdin is closed.
                    Console.WriteLine("ready");
                    Console.In.ReadToEnd();
                    break;
                case "policies":
                    var tray = TrayServiceFactory.CreateService();
                    Console.WriteLine(tray.UserAccountInfo.DisplayName);
                    Console.WriteLine(string.Join(",", tray.ClassificationPolicy.Labels.Select(l => l.Id)));
                    Console.WriteLine("DEM policy " + (tray.DEMPolicy != null));
                    break;
                case "open":
                    var opener = new ContainerOpener(TrayServiceFactory.CreateService().ServiceConnection);
                    opener.StateChanged += (s, e) => Console.WriteLine(e.State);
                    // args[1] is passed as the container argument and args[2] must parse as a
                    // Guid, which becomes the media id.
                    opener.OpenContainer(args[1], new MountRequest { Id = new MediaId { MediaGuid = Guid.Parse(args[2]) }, Medium = MountMedium.Switch }, null);
                    var files = opener.Reader.Files;
                    using (var s = files.OpenFile(files.RootNode.FindChild("a.txt").ToFile()))
                        Console.WriteLine(new StreamReader(s).ReadToEnd());
                    break;
            }
            return 0;
        }
        catch (Exception ex)
        {
            var denied = ex as AccessDeniedException;
            // For an AccessDeniedException the line also carries the Reason, placed between the
            // type name and the message.
            Console.WriteLine(ex.GetType().Name + (denied != null ? " " + denied.Reason : "") + ": " + ex.Message);
            return 1;
        }
    }
}
