/*
 * Drives each host-facing job of POSLDisplay end to end. Every test opens the service object,
 * usually through the Session helper, and calls it with the OPOS methods a host uses. It then
 * checks the returned result codes together with what the DisplayStandIn holds in its rows, frame,
 * image or received bytes. A Session built with claim: false leaves claiming and enabling to the
 * test, while the default one is ready for output at once. Timer-driven and asynchronous effects,
 * such as marquees and power changes, are awaited with Session.Eventually instead of fixed delays.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Stubs;
using Xunit;

namespace IXVEVO.Tests
{
    /// <summary>One test for each job in JOBS.md, through POSLDisplay as the host calls it.</summary>
    public class JobTests
    {
        [Fact]
        public void OpenService_OpensUsbDirectAndRs232Adapter()
        {
            // Two displays of the same model are set up: one on COM7, and one reached through an
            // adapter on COM8 under the logical name Adapter. Both must open with 0, and one
            // dispatch object serves both opens.
            using (DisplayStandIn usb = new DisplayStandIn("LD220", "COM7"))
            using (DisplayStandIn adapter = new DisplayStandIn("LD220", "COM8", adapter: true, logicalName: "Adapter"))
            {
                object dispatch = new Events();
                Assert.Equal(0, new POSLDisplay().OpenService("LineDisplay", "LD220", ref dispatch));
                Assert.Equal(0, new POSLDisplay().OpenService("LineDisplay", "Adapter", ref dispatch));
            }
        }

        [Fact]
        public void ClaimDevice_ReadsFirmwareAndItsCodePageList()
        {
            DisplayStandIn display = new DisplayStandIn("LD220");
            // ActiveCommand 2 on the display must come back as CharacterSet 850 once the device is
            // claimed.
            display.ActiveCommand = 2;
            using (Session s = new Session(display))
            {
                // Eight pages are expected, and each one, the last included, is followed by a
                // comma.
                Assert.Equal("437,9320,850,858,874,862,1255,1258,", s.SO.GetPropertyString(Session.CharacterSetList));
                Assert.Equal(850, s.SO.GetPropertyNumber(Session.CharacterSet));
                Assert.Equal(151000, s.SO.GetPropertyNumber(5009));   // DeviceDescriptors: the firmware version
            }
        }

        [Fact]
        public void DeviceEnabled_GatesOutput()
        {
            // With claim: false the test walks the order open, claim, enable by itself.
            using (Session s = new Session(new DisplayStandIn(), claim: false))
            {
                // Enabling before ClaimDevice is refused. The setter leaves 103 in ResultCode
                // instead of returning it, while DisplayText returns 103 directly.
                s.SO.SetPropertyNumber(Session.DeviceEnabled, 1);
                Assert.Equal(103, s.SO.GetPropertyNumber(Session.ResultCode));
                Assert.Equal(103, s.SO.DisplayText("x", 0));
                Assert.Equal(0, s.SO.ClaimDevice(1000));
                // Claimed but not enabled gives 105, so output needs both the claim and the
                // enable.
                Assert.Equal(105, s.SO.DisplayText("x", 0));
                s.SO.SetPropertyNumber(Session.DeviceEnabled, 1);
                Assert.Equal(0, s.SO.GetPropertyNumber(Session.ResultCode));
                Assert.Equal(0, s.SO.DisplayText("x", 0));
                s.SO.SetPropertyNumber(Session.DeviceEnabled, 0);
                // The refused write never reaches the display, so row 0 still reads only the
                // earlier x.
                Assert.Equal(105, s.SO.DisplayText("y", 0));
                Assert.Equal("x", s.Display.Row(0).Trim());
            }
        }

        [Fact]
        public void DisplayText_ShowsTextAtTheCursor()
        {
            using (Session s = new Session())
            {
                Assert.Equal(0, s.SO.DisplayText("Hello", 0));
                // The second call continues at the cursor left after Hello, so the row holds both
                // strings, padded with blanks to 20 columns.
                Assert.Equal(0, s.SO.DisplayText(" World", 0));
                Assert.Equal("Hello World         ", s.Display.Row(0));
            }
        }

        [Fact]
        public void CharacterSet_SelectsThePageAndEncodesText()
        {
            using (Session s = new Session())
            {
                // Session.Select sets the page through the host calls. The Ø must survive both the
                // encoding to page 850 and the display's decoding.
                s.Select(850);
                Assert.Equal(850, s.SO.GetPropertyNumber(Session.CharacterSet));
                s.SO.DisplayText("Øre", 0);
                Assert.Equal("Øre", s.Display.Row(0).Trim());
            }
        }

        [Fact]
        public void ClearText_BlanksTheWindow()
        {
            using (Session s = new Session())
            {
                s.SO.DisplayText("Hello", 0);
                Assert.Equal(0, s.SO.ClearText());
                // ClearText removes Hello entirely, so the next write shows A alone and not A over
                // the old text.
                Assert.Equal("", s.Display.Row(0).Trim());
                s.SO.DisplayText("A", 0);
                Assert.Equal("A", s.Display.Row(0).Trim());
            }
        }

        [Fact]
        public void ScrollText_MovesTheWindowInFourDirections()
        {
            using (Session s = new Session())
            {
                // Trace with one unit each: 4 moves ABCD one column right and 3 moves it back.
                // Then 2 moves it from row 0 to row 1, leaving row 0 blank, and 1 moves it back
                // up.
                s.SO.DisplayTextAt(0, 0, "ABCD", 0);
                Assert.Equal(0, s.SO.ScrollText(4, 1));
                Assert.Equal(" ABCD", s.Display.Row(0).TrimEnd());
                s.SO.ScrollText(3, 1);
                Assert.Equal("ABCD", s.Display.Row(0).TrimEnd());
                s.SO.ScrollText(2, 1);
                Assert.Equal("", s.Display.Row(0).Trim());
                Assert.Equal("ABCD", s.Display.Row(1).TrimEnd());
                s.SO.ScrollText(1, 1);
                Assert.Equal("ABCD", s.Display.Row(0).TrimEnd());
                Assert.Equal("", s.Display.Row(1).Trim());
            }
        }

        [Fact]
        public void Windows_AreCreatedSelectedDestroyedAndRefreshed()
        {
            using (Session s = new Session())
            {
                // The viewport covers row 1 from column 10, 10 wide and 1 high, over a 1×10
                // window. Creating it makes it window 1 and the current window.
                Assert.Equal(0, s.SO.CreateWindow(1, 10, 1, 10, 1, 10));
                Assert.Equal(1, s.SO.GetPropertyNumber(Session.CurrentWindow));
                s.SO.DisplayText("WIN", 0);
                // Text in window 1 starts at column 10 of row 1, so the row reads 10 blanks, then
                // WIN, then 7 blanks.
                Assert.Equal("          WIN       ", s.Display.Row(1));
                s.SO.SetPropertyNumber(Session.CurrentWindow, 0);
                s.SO.DisplayText("MAIN", 0);
                Assert.Equal("MAIN", s.Display.Row(0).Trim());
                s.SO.SetPropertyNumber(Session.CurrentWindow, 1);
                // Destroying the current window falls back to window 0. Refreshing window 0 then
                // repaints the screen, so WIN disappears from row 1.
                Assert.Equal(0, s.SO.DestroyWindow());
                Assert.Equal(0, s.SO.GetPropertyNumber(Session.CurrentWindow));
                Assert.Equal(0, s.SO.RefreshWindow(0));
                Assert.Equal("", s.Display.Row(1).Trim());
                // Column 15 plus width 10 reaches column 25 on a 20-column display, so the call
                // returns 106.
                Assert.Equal(106, s.SO.CreateWindow(0, 15, 1, 10, 1, 10));
            }
        }

        [Fact]
        public void MarqueeType_ScrollsTheWindowOnTheTimer()
        {
            using (Session s = new Session())
            {
                // A 1×20 window sits behind a viewport 10 wide; the wider window is what lets a
                // marquee run.
                s.SO.CreateWindow(1, 0, 1, 10, 1, 20);
                s.SO.DisplayText("MARQUEE", 0);
                s.SO.SetPropertyNumber(Session.MarqueeUnitWait, 400);
                s.SO.SetPropertyNumber(Session.MarqueeRepeatWait, 400);
                // Type 3 starts the marquee, and ResultCode must stay 0 because the window is
                // wider than its viewport.
                s.SO.SetPropertyNumber(Session.MarqueeType, 3);
                Assert.Equal(0, s.SO.GetPropertyNumber(Session.ResultCode));
                // After one unit step the text has moved a column left and dropped its M.
                Assert.True(Session.Eventually(() => s.Display.Row(1).StartsWith("ARQUEE ")));
                // After a full pass and the repeat wait, the text enters again from the right with
                // its M at the viewport's last column, 9. The 15000 timeout covers the whole
                // cycle.
                Assert.True(Session.Eventually(() => s.Display.Row(1).StartsWith("         M"), 15000));
            }
        }

        [Fact]
        public void CursorType_TurnsTheCursorOnAndOff()
        {
            using (Session s = new Session())
            {
                // As before other display state in these tests, Row(0) is read before CursorOn is
                // checked.
                s.SO.SetPropertyNumber(Session.CursorType, 0x10000000);
                s.Display.Row(0);
                Assert.True(s.Display.CursorOn);
                s.SO.SetPropertyNumber(Session.CursorType, 0);
                s.Display.Row(0);
                Assert.False(s.Display.CursorOn);
            }
        }

        [Fact]
        public void ScreenMode_SwitchesTheTd650()
        {
            using (Session s = new Session("TD650"))
            {
                Assert.Equal("2x20,4x30,3x30,3x32,4x32", s.SO.GetPropertyString(Session.ScreenModeList));
                // Mode 2 picks the second list entry, 4x30, and DeviceRows and DeviceColumns
                // follow it. The display itself records mode 1, counting from 0.
                s.SO.SetPropertyNumber(Session.ScreenMode, 2);
                Assert.Equal(4, s.SO.GetPropertyNumber(Session.DeviceRows));
                Assert.Equal(30, s.SO.GetPropertyNumber(Session.DeviceColumns));
                // 31 characters on 30 columns: the x's fill row 0 exactly and the y wraps to row
                // 1.
                s.SO.DisplayText(new string('x', 30) + "y", 0);
                Assert.Equal(1, s.Display.ScreenMode);
                Assert.Equal(new string('x', 30), s.Display.Row(0));
                Assert.Equal("y", s.Display.Row(1).Trim());
            }
        }

        [Fact]
        public void ReadCharacterAtCursor_ReadsTheWindowsCursor()
        {
            using (Session s = new Session())
            {
                s.SO.DisplayTextAt(0, 0, "HELLO", 0);
                // Writing J over H leaves the cursor at column 1, where the E of HELLO still sits,
                // so the read returns E.
                s.SO.DisplayTextAt(0, 0, "J", 0);
                int c = 0;
                Assert.Equal(0, s.SO.ReadCharacterAtCursor(ref c));
                Assert.Equal('E', c);
            }
        }

        [Theory]
        [InlineData(320, 32)]
        [InlineData(160, 16)]   // smaller than the display: scaled up to fit
        public void DisplayBitmap_SendsTheDotFrame(int width, int height)
        {
            // Builds a bitmap with a black left half and a white right half.
            string file = Path.GetTempFileName() + ".bmp";
            using (Bitmap b = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 0, 0, width / 2, height);
                }
                b.Save(file);
            }
            using (Session s = new Session("LD960"))
            {
                Assert.Equal(0, s.SO.DisplayBitmap(file, width, 0, 0));
                s.Display.Row(0);
                // 320×32 dots at one bit each is 1280 bytes. The size is the same for both cases
                // because the 160×16 image is scaled up to the full frame.
                Assert.Equal(1280, s.Display.Frame.Length);
                // The black half gives set bytes and the white half clear ones. The 80 bytes
                // around the midpoint, 640, are left unchecked where the halves meet.
                Assert.True(s.Display.Frame.Take(600).All(x => x == 0xFF));
                Assert.True(s.Display.Frame.Skip(680).All(x => x == 0));
            }
        }

        [Fact]
        public void UpdateFirmware_LoadsTheLd220ImageAndReportsAFailedLoad()
        {
            string file = Path.GetTempFileName();
            // A fixed seed makes the random image identical on every run.
            byte[] image = new byte[64512];
            new Random(1).NextBytes(image);
            File.WriteAllBytes(file, image);
            using (Session s = new Session())
            {
                Assert.Equal(0, s.SO.UpdateFirmware(file));
                // The display's image must begin with every byte of the file.
                Assert.Equal(image, s.Display.Image.Take(image.Length).ToArray());
                File.WriteAllBytes(file, new byte[1000]);   // too short for the loader's blocks
                // A 1000-byte file is refused with 111.
                Assert.Equal(111, s.SO.UpdateFirmware(file));
            }
        }

        [Fact]
        public void CheckHealth_ChecksTheMakerAtEachLevel()
        {
            using (Session s = new Session())
            {
                // Level 1 only sets CheckHealthText; level 2 writes a report on the screen that
                // begins with the device name; level 3 is refused with 106.
                Assert.Equal(0, s.SO.CheckHealth(1));
                Assert.Equal("Internal HCheck: Complete", s.SO.GetPropertyString(1000001));
                Assert.Equal(0, s.SO.CheckHealth(2));
                Assert.StartsWith("Device=LD220", s.Display.Row(0));
                Assert.Equal(106, s.SO.CheckHealth(3));
            }
        }

        [Theory]
        [InlineData("TD620")]
        [InlineData("LCM960")]
        public void RetrieveStatistics_ReportsPoweredHours(string model)
        {
            DisplayStandIn display = new DisplayStandIn(model);
            // The powered hours come from the display and must reach the XML unchanged.
            display.Hours = 12345;
            using (Session s = new Session(display))
            {
                string xml = "";
                s.SO.RetrieveStatistics(ref xml);
                XNamespace ns = "http://www.nrf-arts.org/UnifiedPOS/namespace/";
                // Single() requires exactly one Parameter element in the UnifiedPOS namespace.
                XElement p = XDocument.Parse(xml).Descendants(ns + "Parameter").Single();
                Assert.Equal("HoursPoweredCount", (string)p.Element(ns + "Name"));
                Assert.Equal("12345", (string)p.Element(ns + "Value"));
            }
        }

        [Fact]
        public void PowerReporting_FollowsTheDeviceMap()
        {
            using (Session s = new Session())
            {
                // Unplug and plug take effect asynchronously, so the test first polls the
                // StatusUpdate values the events object collected and then reads PowerState.
                s.Display.Unplug();
                Assert.True(Session.Eventually(() => s.Events.Status.Contains(2003)));
                Assert.Equal(2003, s.SO.GetPropertyNumber(Session.PowerState));
                s.Display.Plug();
                Assert.True(Session.Eventually(() => s.Events.Status.Contains(2001)));
                Assert.Equal(2001, s.SO.GetPropertyNumber(Session.PowerState));
            }
            // A host that hands no dispatch object still gets PowerState.
            using (DisplayStandIn display = new DisplayStandIn())
            {
                // With a null dispatch object, opening must still succeed and PowerState must
                // still follow the device.
                POSLDisplay so = new POSLDisplay();
                object none = null;
                Assert.Equal(0, so.OpenService("LineDisplay", display.LogicalName, ref none));
                Assert.Equal(0, so.ClaimDevice(1000));
                display.Unplug();
                Assert.True(Session.Eventually(() => so.GetPropertyNumber(Session.PowerState) == 2003));
                display.Plug();
                Assert.True(Session.Eventually(() => so.GetPropertyNumber(Session.PowerState) == 2001));
                so.ReleaseDevice();
            }
        }

        [Fact]
        public void Resume_ResendsTheCodePageAndRedraws()
        {
            using (Session s = new Session())
            {
                s.Select(850);
                s.SO.DisplayText("Øre", 0);
                Assert.Equal("Øre", s.Display.Row(0).Trim());
                // Reset blanks the display. The Ø reads back correctly afterwards only if the
                // resume handler sends page 850 again before it redraws.
                s.Display.Reset();
                Assert.Equal("", s.Display.Row(0).Trim());
                // The power-mode handler is called directly with Resume and a null sender.
                s.SO.SystemEvents_PowerModeChanged(null, new PowerModeChangedEventArgs(PowerModes.Resume));
                Assert.Equal("Øre", s.Display.Row(0).Trim());
            }
        }

        [Fact]
        public void Properties_ReportCapabilitiesAndDescriptions()
        {
            using (Session s = new Session())
            {
                Assert.Equal(1, s.SO.GetPropertyNumber(5501));     // CapBlink
                Assert.Equal(998, s.SO.GetPropertyNumber(5503));   // CapCharacterSet
                Assert.Equal(8, s.SO.GetPropertyNumber(5509));     // CapCursorType
                Assert.Equal(1, s.SO.GetPropertyNumber(5512));     // CapReverse
                Assert.Equal(1, s.SO.GetPropertyNumber(5505));     // CapHMarquee
                // A default Session is an LD220 with 2 rows of 20 columns.
                Assert.Equal(2, s.SO.GetPropertyNumber(Session.DeviceRows));
                Assert.Equal(20, s.SO.GetPropertyNumber(Session.DeviceColumns));
                Assert.Equal("LD220", s.SO.GetPropertyString(1000003));   // DeviceName
                Assert.StartsWith("LineDisplay OPOS SO version ", s.SO.GetPropertyString(1000004));
            }
        }

        [Fact]
        public void ReleaseDevice_AndCloseService_EndTheSession()
        {
            using (Session s = new Session())
            {
                // After release, Claimed reads 0 and output is back to 103. CloseService still
                // succeeds on the released device.
                Assert.Equal(0, s.SO.ReleaseDevice());
                Assert.Equal(0, s.SO.GetPropertyNumber(1));   // Claimed
                Assert.Equal(103, s.SO.DisplayText("x", 0));
                Assert.Equal(0, s.SO.CloseService());
            }
        }
    }
}
