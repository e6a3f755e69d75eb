// The host's part, as an OPOS control object plays it: loads the service object, opens the
// logical device with a dispatch object for status events, claims and enables it, shows each
// line given, and releases it. Usage: Host.exe <logical name> [line ...]
using System;
using IXVEVO;

namespace Host
{
    public class Events
    {
        // CSControlEvent calls this by name.
        public void SOStatusUpdate(int Status)
        {
            Console.WriteLine("StatusUpdate " + Status);
        }
    }

    static class Program
    {
        static POSLDisplay display = new POSLDisplay();

        static int Main(string[] args)
        {
            object dispatch = new Events();
            if (Report("OpenService", display.OpenService("LineDisplay", args.Length > 0 ? args[0] : "LD220", ref dispatch))
                || Report("ClaimDevice", display.ClaimDevice(1000)))
                return 1;
            display.SetPropertyNumber(3, 1);   // DeviceEnabled
            Report("DeviceEnabled", display.GetPropertyNumber(6));   // ResultCode
            for (int i = 1; i < args.Length; i++)
                Report("DisplayText", display.DisplayText(args[i] + "\n", 0));
            Report("ReleaseDevice", display.ReleaseDevice());
            return 0;
        }

        /// <summary>Prints a result code, with ResultCodeExtended on an error; true on an error.</summary>
        static bool Report(string call, int result)
        {
            Console.WriteLine(call + ": " + result + (result == 0 ? "" : " (extended " + display.GetPropertyNumber(7) + ")"));
            return result != 0;
        }
    }
}
