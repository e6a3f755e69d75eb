/*
 * Covers the branches that the jobs rest on: registry errors at OpenService, and the identity,
 * maker and authentication checks at ClaimDevice. It also covers the code page list, text wrapping
 * and control characters, attributes, binary conversion, right-to-left and multi-byte pages,
 * marquee refusal, bitmaps and each firmware loader path. Failures are checked as a result code
 * together with the ResultCodeExtended value that tells them apart.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Stubs;
using Xunit;

namespace IXVEVO.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void OpenService_ReportsBadRegistryEntries()
        {
            object dispatch = new Events();
            using (DisplayStandIn usb = new DisplayStandIn("LD220", "COM7"))
            using (DisplayStandIn adapter = new DisplayStandIn("LD220", "COM8", adapter: true, logicalName: "Adapter"))
            {
                // Each step breaks one registry value and repairs the previous one, so every
                // extended code belongs to a single fault: a bad port gives 10101 and a zero baud
                // rate gives 10102.
                POSLDisplay so = new POSLDisplay();
                Session.SetRegistry("Adapter", "Port", "COMX");
                Assert.Equal(111, so.OpenService("LineDisplay", "Adapter", ref dispatch));
                Assert.Equal(10101, so.GetPropertyNumber(Session.ResultCodeExtended));
                Session.SetRegistry("Adapter", "Port", "COM8");
                Session.SetRegistry("Adapter", "BaudRate", "0");
                Assert.Equal(111, so.OpenService("LineDisplay", "Adapter", ref dispatch));
                Assert.Equal(10102, so.GetPropertyNumber(Session.ResultCodeExtended));
                // Pointing the entry's default value at another program id gives 106.
                Session.SetRegistry("Adapter", "", "Other.LineDisplay.1");
                Assert.Equal(106, so.OpenService("LineDisplay", "Adapter", ref dispatch));
                usb.Unplug();
                // With the direct display unplugged, opening it gives 108 with 10103.
                Assert.Equal(108, so.OpenService("LineDisplay", "LD220", ref dispatch));
                Assert.Equal(10103, so.GetPropertyNumber(Session.ResultCodeExtended));
            }
        }

        [Theory]
        [InlineData("LD960", "OTHER", 10202)]
        [InlineData("LD960", "", 10203)]
        [InlineData("LCM960", "OTHER", 10204)]
        [InlineData("LCM960", "", 10205)]
        public void ClaimDevice_RefusesAnotherOrNoIdentityUntilTheDeviceAnswers(string model, string answer, int extended)
        {
            DisplayStandIn display = new DisplayStandIn(model);
            // Identity and Maker give the same answer, and each pair of model and answer has its
            // own extended code, from 10202 to 10205.
            display.Identity = display.Maker = answer;
            using (Session s = new Session(display, claim: false))
            {
                Assert.Equal(111, s.SO.ClaimDevice(1000));
                Assert.Equal(extended, s.SO.GetPropertyNumber(Session.ResultCodeExtended));
                // Once the display answers with the expected identity and maker, the same service
                // object claims successfully, so a failed claim does not block a retry.
                display.Identity = "DORDEMEX960";
                display.Maker = "WLABAU";
                Assert.Equal(0, s.SO.ClaimDevice(1000));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClaimDevice_AdapterAuthenticationIsRefused(bool tcp)
        {
            using (Session s = new Session(new DisplayStandIn("LD220", "COM8", adapter: true, tcp: tcp), claim: false))
            {
                // Adapters over both serial and TCP are refused. Any extended code from 90000 up
                // is accepted, and Claimed stays 0.
                Assert.Equal(111, s.SO.ClaimDevice(1000));
                Assert.True(s.SO.GetPropertyNumber(Session.ResultCodeExtended) >= 90000);
                Assert.Equal(0, s.SO.GetPropertyNumber(1));   // Claimed
                s.Display.Row(0);
                byte[] sent = s.Display.Received.ToArray();
                // The range stops two short of the end so that i + 2 stays inside the array, and
                // First throws if the bytes 1D 49 F0 were never sent. From that point at least 19
                // bytes must have been sent: the three found plus 16 more.
                int at = Enumerable.Range(0, sent.Length - 2).First(i => sent[i] == 0x1D && sent[i + 1] == 0x49 && sent[i + 2] == 0xF0);
                Assert.True(sent.Length >= at + 19);
            }
        }

        [Fact]
        public void ClaimDevice_TakesCodePagesFromTheBuiltInTableOrAsksForThem()
        {
            DisplayStandIn ld960 = new DisplayStandIn("LD960");
            ld960.ActiveCommand = 19;
            using (Session s = new Session(ld960))
            {
                Assert.StartsWith("437,9320,850,860,863,865,851,", s.SO.GetPropertyString(Session.CharacterSetList));
                // ActiveCommand 19 on the LD960 must come back as CharacterSet 858.
                Assert.Equal(858, s.SO.GetPropertyNumber(Session.CharacterSet));
            }
            DisplayStandIn ld220 = new DisplayStandIn("LD220");
            // An LD220 at firmware 140000 without code page entry 52 lists pages only up to 1255.
            // The 1258 that the default LD220 reports is missing.
            ld220.Firmware = 140000;
            ld220.CodePages.Remove(52);
            using (Session s = new Session(ld220))
                Assert.Equal("437,9320,850,858,874,862,1255,", s.SO.GetPropertyString(Session.CharacterSetList));
        }

        [Fact]
        public void DisplayText_WrapsScrollsAndBreaksLines()
        {
            using (Session s = new Session())
            {
                s.SO.DisplayTextAt(0, 0, "first", 0);
                // Trace: ABCDE fills row 1 from column 15, and wrapping past the last row scrolls
                // the screen up. So first is lost, ABCDE moves to row 0 and FGHIJ starts the new
                // row 1.
                s.SO.DisplayTextAt(1, 15, "ABCDEFGHIJ", 0);
                Assert.Equal("               ABCDE", s.Display.Row(0));
                Assert.Equal("FGHIJ", s.Display.Row(1).TrimEnd());
                s.SO.ClearText();
                // \n moves down a row but keeps the column, so cd lands at column 3 of row 1.
                s.SO.DisplayTextAt(0, 3, "ab\ncd", 0);
                // \r returns to column 0 of the same row, so z lands at column 0, the tab leaves
                // column 1 blank and w lands at column 2. The xy stays at columns 10 and 11.
                s.SO.DisplayTextAt(0, 10, "xy\rz\tw", 0);
                Assert.Equal("z w", s.Display.Row(0).Substring(0, 3));
                Assert.Equal("   ab     xy", s.Display.Row(0).Substring(0, 12).Replace("z w", "   "));
                Assert.Equal("   cd", s.Display.Row(1).TrimEnd());
            }
        }

        [Fact]
        public void DisplayText_BlinksAtBlinkRateAndReverses()
        {
            using (Session s = new Session())
            {
                s.SO.SetPropertyNumber(Session.BlinkRate, 300);
                // Attribute 2 reverses only the cell written. Attribute 1 makes B alternate
                // between blank and shown at the 300 ms rate, so the test polls for each state.
                s.SO.DisplayTextAt(0, 0, "R", 2);
                Assert.Equal("R", s.Display.Row(0).Trim());
                Assert.True(s.Display.Reversed(0, 0));
                Assert.False(s.Display.Reversed(0, 1));
                s.SO.DisplayTextAt(1, 0, "B", 1);
                Assert.True(Session.Eventually(() => s.Display.Row(1)[0] == ' '));
                Assert.True(Session.Eventually(() => s.Display.Row(1)[0] == 'B'));
            }
        }

        [Fact]
        public void BinaryConversion_PacksHexAndDecimalDigits()
        {
            using (Session s = new Session())
            {
                s.SO.SetPropertyNumber(Session.BinaryConversion, 1);
                // Mode 1 reads two hex digits per character, in either case, so 4F and 4b give O
                // and K. Mode 2 reads three decimal digits, so 079 gives O.
                s.SO.DisplayTextAt(0, 0, "4F4b", 0);
                s.SO.SetPropertyNumber(Session.BinaryConversion, 2);
                s.SO.DisplayText("079", 0);
                Assert.Equal("OKO", s.Display.Row(0).TrimEnd());
            }
        }

        [Fact]
        public void Ld220_ShowsHebrewRightToLeft()
        {
            using (Session s = new Session())
            {
                s.Select(1255);
                // On page 1255 the Hebrew letters come out reversed and the digits keep their
                // order. The line is pushed to the right edge: 12 blanks, then 123, a blank and
                // the letters.
                s.SO.DisplayText("מחיר 123", 0);
                Assert.Equal("            123 ריחמ", s.Display.Row(0));
            }
        }

        [Fact]
        public void CharacterSets_Cp858KatakanaAndThai()
        {
            using (Session s = new Session())
            {
                s.Select(858);
                // Changing the page between writes must not alter text already shown. The euro on
                // 858, half-width katakana at column 5 on 9320, and Thai with stacked marks on row
                // 1 on 874 all read back as written.
                s.SO.DisplayTextAt(0, 0, "5€", 0);
                s.Select(9320);
                s.SO.DisplayTextAt(0, 5, "ｱｲ", 0);
                s.Select(874);
                s.SO.DisplayTextAt(1, 0, "ที่นี่", 0);
                Assert.Equal("5€   ｱｲ", s.Display.Row(0).TrimEnd());
                Assert.Equal("ที่นี่", s.Display.Row(1).TrimEnd());
            }
        }

        [Fact]
        public void CharacterSets_VietnameseOnLd220AndLd960AndUnicodeOnKeyFirmware()
        {
            // ở ẵ go as 1E xx, ĩ as 01 xx on the LD220's 1258 page, ò as EE xx on both pages.
            foreach (string model in new[] { "LD220", "LD960" })
                using (Session s = new Session(model))
                {
                    s.Select(1258);
                    s.SO.DisplayText("Việt Nam", 0);
                    s.SO.DisplayTextAt(1, 0, "Phở bò Nẵng tĩnh", 0);
                    Assert.Equal("Việt Nam", s.Display.Row(0).TrimEnd());
                    Assert.Equal("Phở bò Nẵng tĩnh", s.Display.Row(1).TrimEnd());
                }
            // The LCM960 shows Cyrillic and © without any page being selected.
            using (Session s = new Session("LCM960"))
            {
                s.SO.DisplayText("Привет, ©", 0);
                Assert.Equal("Привет, ©", s.Display.Row(0).TrimEnd());
            }
        }

        [Fact]
        public void MarqueeType_RefusesAFittingWindowAndRunsUnicodeOnTheDevice()
        {
            using (Session s = new Session("LCM960"))
            {
                // The default window fits its viewport, so the marquee is refused, leaving 106 and
                // 10601 in the result properties.
                s.SO.SetPropertyNumber(Session.MarqueeType, 3);
                Assert.Equal(106, s.SO.GetPropertyNumber(Session.ResultCode));
                Assert.Equal(10601, s.SO.GetPropertyNumber(Session.ResultCodeExtended));
                s.SO.CreateWindow(1, 0, 1, 20, 1, 40);
                s.SO.DisplayText("Привет мир", 0);
                // With a 1×40 window behind a 20-wide viewport on row 1, the marquee is handed to
                // the LCM960 itself. The display holds the Unicode text with row 2 and direction
                // 1.
                s.SO.SetPropertyNumber(Session.MarqueeType, 3);
                s.Display.Row(0);
                Assert.Equal("Привет мир", s.Display.Marquee);
                Assert.Equal(2, s.Display.MarqueeRow);
                Assert.Equal(1, s.Display.MarqueeDirection);
            }
        }

        [Fact]
        public void CheckHealth_RefusesAnotherMaker()
        {
            // The claim succeeds here, but CheckHealth level 1 checks the maker again and fails
            // with 111 and 10901.
            DisplayStandIn display = new DisplayStandIn();
            display.Maker = "OTHER";
            using (Session s = new Session(display))
            {
                Assert.Equal(111, s.SO.CheckHealth(1));
                Assert.Equal(10901, s.SO.GetPropertyNumber(Session.ResultCodeExtended));
            }
        }

        [Fact]
        public void DisplayBitmap_SendsRgb565RowsToTheTd650()
        {
            string file = Path.GetTempFileName() + ".bmp";
            using (Bitmap b = new Bitmap(480, 120))
            {
                using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.Red);
                b.Save(file);
            }
            using (Session s = new Session("TD650"))
            {
                Assert.Equal(0, s.SO.DisplayBitmap(file, 480, 0, 0));
                s.Display.Row(0);
                Assert.Equal(480 * 120 * 2, s.Display.Rgb565.Length);
                for (int i = 0; i < s.Display.Rgb565.Length; i += 2)
                    Assert.Equal(0xF800, s.Display.Rgb565[i] << 8 | s.Display.Rgb565[i + 1]);
            }
        }

        [Fact]
        public void UpdateFirmware_LoadsLd960AndLcm960ImagesAndReportsAMissingFileOrARefusedBootLoader()
        {
            string file = Path.GetTempFileName();
            // 512 KiB of seeded random bytes serves every load below; later steps overwrite only
            // the ten version digits at 0xE5EC.
            byte[] image = new byte[0x80000];
            new Random(2).NextBytes(image);
            File.WriteAllBytes(file, image);
            DisplayStandIn ld960 = new DisplayStandIn("LD960");
            ld960.Firmware = 205000;
            using (Session s = new Session(ld960))
            {
                Assert.Equal(0, s.SO.UpdateFirmware(file));
                // The LD960 check compares 0xF000 bytes, from 0x1000 up to 0x10000. A missing file
                // then gives 106.
                Assert.Equal(image.Skip(0x1000).Take(0xF000), ld960.Image.Skip(0x1000).Take(0xF000));
                Assert.Equal(106, s.SO.UpdateFirmware(file + ".missing"));
            }
            using (Session s = new Session("LCM960"))
            {
                Assert.Equal(0, s.SO.UpdateFirmware(file));
                // The LCM960 must hold every byte from 0x4000 to the end of the image.
                Assert.Equal(image.Skip(0x4000), s.Display.Image.Skip(0x4000));
            }
            // Firmware 240000 is not key firmware: an image of version 100 or below goes through
            // the jump to the newer boot loader and the VID check, a newer one through the old loader.
            // A device that refuses every handshake of the jump fails the update.
            System.Text.Encoding.ASCII.GetBytes("0000000100").CopyTo(image, 0xE5EC);
            File.WriteAllBytes(file, image);
            ld960 = new DisplayStandIn("LD960");
            ld960.RefusesBootLoader = true;
            using (Session s = new Session(ld960))
                Assert.Equal(111, s.SO.UpdateFirmware(file));
            ld960 = new DisplayStandIn("LD960");
            // Starting from VID 0000, a successful update leaves VID 03F0 and five descriptors,
            // the third being the model name.
            ld960.Vid = "0000";
            using (Session s = new Session(ld960))
            {
                Assert.Equal(0, s.SO.UpdateFirmware(file));
                Assert.Equal(image.Skip(0x1000).Take(0xF000), ld960.Image.Skip(0x1000).Take(0xF000));
                Assert.Equal("03F0", ld960.Vid);
                Assert.Equal(5, ld960.Descriptors.Count);
                Assert.Equal("LD960", ld960.Descriptors[2]);
            }
            // Writing 0000000288 over the same digits marks a newer image. The old loader's part
            // is compared from 0x1BFC, and 0x1BFC plus 0xE404 is 0x10000, the same end as the
            // other LD960 checks.
            System.Text.Encoding.ASCII.GetBytes("0000000288").CopyTo(image, 0xE5EC);
            File.WriteAllBytes(file, image);
            using (Session s = new Session("LD960"))
            {
                Assert.Equal(0, s.SO.UpdateFirmware(file));
                Assert.Equal(image.Skip(0x1BFC).Take(0xE404), s.Display.Image.Skip(0x1BFC).Take(0xE404));
            }
        }
    }
}
