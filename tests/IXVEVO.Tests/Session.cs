using System;
using System.Collections.Generic;
using System.Threading;
using IXVEVO;
using Microsoft.Win32;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Tests
{
    /// <summary>The host's dispatch object: CSControlEvent calls SOStatusUpdate by name.</summary>
    public class Events
    {
        public readonly List<int> Status = new List<int>();

        public void SOStatusUpdate(int Status)
        {
            lock (this.Status) this.Status.Add(Status);
        }
    }

    /// <summary>
    /// A display stand-in and the service object as the host drives it: opened with a dispatch
    /// object, then (unless told otherwise) claimed and enabled.
    /// </summary>
    sealed class Session : IDisposable
    {
        // OPOS property indexes
        public const int DeviceEnabled = 3, ResultCode = 6, ResultCodeExtended = 7, BinaryConversion = 11,
            PowerState = 14, CharacterSet = 5001, CurrentWindow = 5003, DeviceColumns = 5008,
            DeviceRows = 5010, MarqueeRepeatWait = 5013, MarqueeType = 5014, MarqueeUnitWait = 5015,
            BlinkRate = 5018, CursorType = 5019, MapCharacterSet = 5022, ScreenMode = 5025,
            CharacterSetList = 1005001, ScreenModeList = 1005003;

        public readonly DisplayStandIn Display;
        public readonly POSLDisplay SO = new POSLDisplay();
        public readonly Events Events = new Events();

        public Session(DisplayStandIn display, bool claim = true)
        {
            Display = display;
            object dispatch = Events;
            Assert.Equal(0, SO.OpenService("LineDisplay", display.LogicalName, ref dispatch));
            if (!claim) return;
            Assert.Equal(0, SO.ClaimDevice(1000));
            SO.SetPropertyNumber(DeviceEnabled, 1);
        }

        public Session(string model = "LD220") : this(new DisplayStandIn(model))
        {
        }

        /// <summary>Selects a code page the way a host does: mapping on, then CharacterSet.</summary>
        public void Select(int codePage)
        {
            SO.SetPropertyNumber(MapCharacterSet, 1);
            SO.SetPropertyNumber(CharacterSet, codePage);
        }

        public void Dispose()
        {
            SO.ReleaseDevice();
            Display.Dispose();
        }

        public static void SetRegistry(string logicalName, string name, string value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\OLEforRetail\ServiceOPOS\LineDisplay\" + logicalName))
                k.SetValue(name, value);
        }

        /// <summary>
        /// Checks every 20 ms until the deadline, then once more after it, so a condition that
        /// comes true just at the deadline still counts.
        /// </summary>
        public static bool Eventually(Func<bool> condition, int ms = 5000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
                if (condition()) return true;
            return condition();
        }
    }
}
