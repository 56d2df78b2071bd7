/*
 * Event arguments that wrap a file path and an optional destination, which defaults to null, in a
 * LaunchLocation; the destination stays writable after construction while the filename does not.
 */
using System;


namespace Obrabex.Applications.DocumentViewer
{
    public class LaunchExternalEventArgs:EventArgs
    {
        public LaunchExternalEventArgs(String filePath,string location=null)
        {
            Location = new LaunchLocation(filePath, location);
        }

        public LaunchLocation Location { get; private set; }
    }

    public class LaunchLocation
    {
        public LaunchLocation(string filename,string location)
        {
            Filename = filename;
            Destination = location;
        }

        public string Filename { get; private set; }

        public string Destination { get; set; }
    }
}
