// Stand-in for the customer display, which is not on this machine. It plays one model at a time
// (LD220, LD960, LCM960, TD620, TD650) on a pseudo-terminal linked as COMn in the working
// directory, or, for the RS232 adapter's host:port form, on a loopback TCP port. It registers
// itself in Mono's registry as Windows and the display's setup would, answers the service
// object's queries from its own state, keeps a screen, acknowledges the firmware loaders and
// keeps the images, bitmaps and USB descriptors it receives. It holds no key for the RS232
// adapter's authentication and never answers it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Stubs
{
    public class DisplayStandIn : IDisposable
    {
        const string Opos = @"SOFTWARE\OLEforRetail\ServiceOPOS\LineDisplay\";
        const string SerialComm = @"HARDWARE\DEVICEMAP\SERIALCOMM";
        const string Usb = @"SYSTEM\CurrentControlSet\Enum\USB\";

        public readonly string Model, LogicalName, Port, VidPid;
        public int Firmware;
        public string Maker = "WLABAU", Identity = "DORDEMEX960";
        public int Hours = 1234;
        /// <summary>The VID that GetVID reports; an image that lost its USB descriptors leaves another one.</summary>
        public string Vid;
        /// <summary>The USB descriptors written with 1D 48, by number (0 VID, 1 PID, 2 name, 3 description, 5 serial).</summary>
        public readonly Dictionary<int, string> Descriptors = new Dictionary<int, string>();
        /// <summary>Set, the LD960's older loader answers the boot loader jump's handshake with 55, not AA.</summary>
        public bool RefusesBootLoader;
        /// <summary>Command byte and name of each code page; a name holds its code page number.</summary>
        public readonly SortedDictionary<int, string> CodePages = new SortedDictionary<int, string>
        {
            { 0, "437" }, { 1, "Katakana" }, { 2, "850" }, { 19, "858" }, { 21, "874" },
            { 36, "862" }, { 49, "1255" }, { 52, "1258" }
        };
        /// <summary>The command byte of the code page the display starts with.</summary>
        public int ActiveCommand;
        public string[] ScreenModes = { "2x20" };
        public int ScreenMode, BaudIndex;
        public readonly byte[] Image = new byte[0x80000];
        public byte[] Frame, Rgb565;
        public string Marquee;
        public int MarqueeRow, MarqueeDirection;
        public bool CursorOn;
        public readonly List<byte> Received = new List<byte>();
        public bool Print;

        public int Rows { get { return cells.GetLength(0); } }
        public int Columns { get { return cells.GetLength(1); } }

        string[,] cells;
        bool[,] reversed;
        int row, col;
        bool reverse, loader, armed, changed;
        // The LD960's older loaders: 1 takes an image from 0xFFFF down, 2 the newer boot loader.
        // address is where the next byte of either goes, -1 before the stream starts.
        int oldLoader, address = -1;
        const int BootBlock = 0x1000;
        string page;
        volatile bool stop;
        Decoder decoder;
        char[] table;
        readonly List<byte> pending = new List<byte>();
        DateTime lastData = DateTime.Now;
        readonly Thread reader;
        int master = -1, slave = -1;
        TcpListener listener;
        Stream client;

        /// <summary>
        /// Plugs in a display. With adapter set it is registered as the RS232 adapter, and with tcp
        /// also set it listens on 127.0.0.1 instead of a COM port.
        /// </summary>
        public DisplayStandIn(string model = "LD220", string port = "COM7", bool adapter = false, bool tcp = false, string logicalName = null)
        {
            Model = model;
            LogicalName = logicalName ?? model;
            Firmware = model == "LD220" ? 151000 : model == "LD960" ? 240000 : model == "LCM960" ? 16510 : 100000;
            // An adapter is reached through a USB-serial converter of its own.
            VidPid = adapter ? "067b_2303" : model == "LD220" ? "03f0_3524" : model == "LD960" ? "03f0_0b39" : model == "LCM960" ? "03f0_3239" : "1a86_7523";
            Vid = VidPid.Substring(0, 4).ToUpper();
            if (model == "LD960") CodePages[52] = "VISCII";
            if (model == "TD650") ScreenModes = new[] { "2x20", "4x30", "3x30", "3x32", "4x32" };
            for (int i = 0; i < Image.Length; i++) Image[i] = 0xFF;
            Reset();
            if (tcp)
            {
                listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                reader = new Thread(ServeTcp);
            }
            else
            {
                Port = port;
                master = posix_openpt(O_RDWR | O_NOCTTY);
                grantpt(master);
                unlockpt(master);
                string pts = Marshal.PtrToStringAnsi(ptsname(master));
                // Held open so that the line keeps its raw settings while the port is closed.
                slave = open(pts, O_RDWR | O_NOCTTY);
                byte[] termios = new byte[256];
                tcgetattr(slave, termios);
                cfmakeraw(termios);
                tcsetattr(slave, 0, termios);
                unlink(port);
                symlink(pts, port);
                reader = new Thread(ServePty);
            }
            Register(adapter);
            reader.IsBackground = true;
            reader.Start();
        }

        void Register(bool adapter)
        {
            RegistryKey k = Registry.LocalMachine.CreateSubKey(Opos + LogicalName);
            foreach (string name in k.GetValueNames()) k.DeleteValue(name);
            k.SetValue("", adapter ? "DORDEMEX.POSLDisplay.1" : "IXVEVO.POSLDisplay.1");
            k.SetValue("Vid_Pid", VidPid);
            k.SetValue("DeviceModel", Model);
            k.SetValue("DeviceRows", "2");
            k.SetValue("DeviceColumns", "20");
            if (adapter)
            {
                k.SetValue("Port", Port);
                k.SetValue("BaudRate", "9600");
            }
            k.Flush();
            k.Close();
            if (listener != null) return;
            k = Registry.LocalMachine.CreateSubKey(Usb + UsbName + @"\SI" + Port + @"\Device Parameters");
            k.SetValue("PortName", Port);
            k.Flush();
            k.Close();
            Plug();
        }

        string UsbName
        {
            get { return "VID_" + VidPid.Substring(0, 4).ToUpper() + "&PID_" + VidPid.Substring(5).ToUpper(); }
        }

        /// <summary>Lists the port in the device map, as Windows does when the display is plugged in.</summary>
        public void Plug()
        {
            RegistryKey k = Registry.LocalMachine.CreateSubKey(SerialComm);
            k.SetValue(@"\Device\StandIn" + Port, Port);
            k.Flush();
            k.Close();
        }

        public void Unplug()
        {
            RegistryKey k = Registry.LocalMachine.CreateSubKey(SerialComm);
            k.DeleteValue(@"\Device\StandIn" + Port, false);
            k.Flush();
            k.Close();
        }

        /// <summary>Power loss: the display forgets its screen and code page.</summary>
        public void Reset()
        {
            lock (this)
            {
                string[] mode = ScreenModes[ScreenMode].Split('x');
                cells = new string[int.Parse(mode[0]), int.Parse(mode[1])];
                reversed = new bool[Rows, Columns];
                Clear();
                reverse = false;
                Select(ActiveCommand);
            }
        }

        /// <summary>A row of the screen as shown, once the display has handled what it received.</summary>
        public string Row(int r)
        {
            Thread.Sleep(100);
            while ((DateTime.Now - lastData).TotalMilliseconds < 100) Thread.Sleep(20);
            lock (this)
            {
                StringBuilder sb = new StringBuilder();
                for (int c = 0; c < Columns; c++) sb.Append(cells[r, c]);
                return sb.ToString();
            }
        }

        public bool Reversed(int r, int c)
        {
            lock (this) return reversed[r, c];
        }

        public void Dispose()
        {
            stop = true;
            if (listener != null) listener.Stop();
            if (client != null) client.Close();
            reader.Join();
            if (master >= 0)
            {
                close(master);
                close(slave);
                unlink(Port);
                Unplug();
                Registry.LocalMachine.DeleteSubKeyTree(Usb + UsbName, false);
            }
            Registry.LocalMachine.DeleteSubKeyTree(Opos + LogicalName, false);
        }

        void ServePty()
        {
            byte[] buf = new byte[4096];
            int[] pfd = new int[2];
            while (!stop)
            {
                pfd[0] = master;
                pfd[1] = 1;   // POLLIN
                if (poll(pfd, 1, 100) > 0)
                {
                    int n = (int)read(master, buf, (IntPtr)buf.Length);
                    if (n > 0) Receive(buf, n);
                }
                else Show();
            }
        }

        void ServeTcp()
        {
            byte[] buf = new byte[4096];
            while (!stop)
            {
                try
                {
                    client = listener.AcceptTcpClient().GetStream();
                    int n;
                    while ((n = client.Read(buf, 0, buf.Length)) > 0) Receive(buf, n);
                }
                catch (Exception)
                {
                }
            }
        }

        void Receive(byte[] buf, int n)
        {
            lock (this)
            {
                for (int i = 0; i < n; i++) Received.Add(buf[i]);
                for (int i = 0; i < n; i++) pending.Add(buf[i]);
                int used;
                while (pending.Count > 0 && (used = oldLoader > 0 ? OldLoaderStep() : loader ? LoaderStep() : Step()) > 0)
                    pending.RemoveRange(0, used);
                lastData = DateTime.Now;
            }
        }

        void Reply(params byte[] data)
        {
            if (listener != null) client.Write(data, 0, data.Length);
            else write(master, data, (IntPtr)data.Length);
        }

        void Reply(string s)
        {
            Reply(Encoding.ASCII.GetBytes(s));
        }

        int At(int i)
        {
            return i < pending.Count ? pending[i] : -1;
        }

        /// <summary>Handles the command at the front of what was received; 0 while it is incomplete.</summary>
        int Step()
        {
            int b = pending[0];
            if (armed)
            {
                armed = false;
                if (b == 0xAA) { loader = true; return 1; }
            }
            switch (b)
            {
                case 0x0C: Clear(); return 1;
                case 0x0B: row = col = 0; return 1;
                case 0x0D: col = 0; return 1;
                case 0x0A: row = (row + 1) % Rows; return 1;
                case 0x18:
                    for (int c = 0; c < Columns; c++) cells[row, c] = " ";
                    if (Marquee != null && MarqueeRow == row + 1) Marquee = null;
                    changed = true;
                    return 1;
                case 0x1B: return Esc();
                case 0x1F: return Us();
                case 0x1D: return Gs();
                case 0x1C: return Fs();
            }
            int used = Vietnamese(b);
            if (used >= 0) return used;
            if (b >= 0x20 || table != null && table[b] > 0x7F) Text((byte)b);
            return 1;
        }

        /// <summary>
        /// The two-byte cells of the Vietnamese pages: on 1258, 1E xx is U+1Exx, 01 xx is Ĩ ĩ Ũ ũ
        /// (U+01xx) and EE xx a Latin-1 letter that 1258 lacks (U+00xx); on VISCII, EE xx is that
        /// VISCII byte. Returns 2 for a cell, 0 while its second byte has not come, -1 for no cell.
        /// </summary>
        int Vietnamese(int b)
        {
            int x = At(1);
            if (!(page == "1258" && (b == 0x1E || b == 0x01) || (page == "1258" || page == "VISCII") && b == 0xEE)) return -1;
            if (x < 0) return 0;
            if (b == 0x01 && "ĨĩŨũ".IndexOf((char)(0x100 | x)) < 0 || b == 0xEE && "ÃÌÒÕÝãìòõý".IndexOf((char)x) < 0) return -1;
            Put(table != null ? table[x] : (char)((b == 0xEE ? 0 : b) << 8 | x));
            return 2;
        }

        bool Need(int n)
        {
            return pending.Count >= n;
        }

        int Keep(ref byte[] into, int from, int count)
        {
            into = pending.GetRange(from, count).ToArray();
            return from + count;
        }

        int Esc()
        {
            switch (At(1))
            {
                case -1: return 0;
                case 0x40: Reset(); return 2;
                case 0x52: return Need(3) ? 3 : 0;
                case 0x74:
                    if (!Need(3)) return 0;
                    if (At(2) != 0xFF) { Select(At(2)); return 3; }
                    return Units(5, text => { foreach (char c in text) Put(c); });
                case 0xEE: Reply(Identity); return 2;
                case 0xEC:
                    Reply(0x1B, 0xEC, 0, 0, (byte)ActiveCommand, 0, 0, 0, 0, 0, 0, 0, 0);
                    return 2;
                case 0xEF:   // the LD960's older loader, to take the newer boot loader
                    if (!Need(12)) return 0;
                    oldLoader = 2;
                    return 12;
                case 0xEA:   // LD960 loader
                    if (!Need(12)) return 0;
                    loader = true;
                    return 12;
                case 0xCC:   // LD220 loader: armed, entered with 0xAA
                    if (!Need(17)) return 0;
                    Reply(0x09);
                    armed = true;
                    return 17;
            }
            return 2;
        }

        int Fs()
        {
            switch (At(1))
            {
                case -1: return 0;
                case 0x37: return Need(1282) ? Keep(ref Frame, 2, 1280) : 0;   // bitmap frame
                case 0x43: return Need(3) ? 3 : 0;
                case 0x3E:   // the LD960's older loader: it answers, then sends BB at 115200 by itself
                    if (!Need(3)) return 0;
                    oldLoader = 1;
                    ThreadPool.QueueUserWorkItem(delegate { Thread.Sleep(300); Reply(0xBB); });
                    return Ack(3, 0xAA);
            }
            return 2;
        }

        int Us()
        {
            switch (At(1))
            {
                case -1: return 0;
                case 0x24:
                    if (!Need(4)) return 0;
                    col = Math.Min(Math.Max(At(2) - 1, 0), Columns - 1);
                    row = Math.Min(Math.Max(At(3) - 1, 0), Rows - 1);
                    return 4;
                case 0x72:
                    if (!Need(3)) return 0;
                    reverse = At(2) != 0;
                    return 3;
                case 0x43:
                    if (!Need(3)) return 0;
                    CursorOn = At(2) != 0;
                    return 3;
                case 0x28:   // RGB565 image: 1F 28 46, 6 bytes, width and height (LE), pixels
                    if (!Need(13)) return 0;
                    int size = (At(9) | At(10) << 8) * (At(11) | At(12) << 8) * 2;
                    return Need(13 + size) ? Keep(ref Rgb565, 13, size) : 0;
            }
            return 2;
        }

        int Gs()
        {
            if (At(1) < 0 || At(1) == 0x49 && At(2) < 0) return 0;
            if (At(1) == 0x48)   // a USB descriptor: LABAU labau, its number, ASCII text, 00
            {
                int end = Need(14) ? pending.IndexOf(0, 14) : -1;
                if (end < 0) return 0;
                string text = Encoding.ASCII.GetString(pending.GetRange(14, end - 14).ToArray());
                Descriptors[At(13)] = text;
                if (At(13) == 0) Vid = text;
                return Ack(end + 1, 0xAA);
            }
            if (At(1) != 0x49) return 2;
            switch (At(2))
            {
                case 0x01: Reply(Vid); return 3;
                case 0x04:
                case 0x41: Reply(Firmware.ToString()); return 3;
                case 0x42: Reply(Maker); return 3;
                case 0x70:   // Ask_Codepage: <cmd> 0D <name>, split by 0A, ended by 0B
                    List<byte> list = new List<byte>();
                    foreach (KeyValuePair<int, string> p in CodePages)
                    {
                        if (list.Count > 0) list.Add(0x0A);
                        list.Add((byte)p.Key);
                        list.Add(0x0D);
                        list.AddRange(Encoding.ASCII.GetBytes(p.Value));
                    }
                    list.Add(0x0B);
                    Reply(list.ToArray());
                    return 3;
                case 0xA8:
                    if (!Need(4)) return 0;
                    if (At(3) == 0x01) Reply(List(BaudIndex, new[] { "9600", "19200", "38400", "57600", "115200" }));
                    else if (At(3) == 0x02) Reply(List(ScreenMode, ScreenModes));
                    else if (At(3) == 0x04)
                    {
                        string[] names = new string[256];
                        foreach (KeyValuePair<int, string> p in CodePages) names[p.Key] = p.Value;
                        Reply(List(ActiveCommand, names));
                    }
                    return 4;
                case 0xA9:
                    if (!Need(5)) return 0;
                    if (At(3) == 0x02)
                    {
                        ScreenMode = At(4);
                        Reset();
                    }
                    return 5;
                case 0xA1:
                    if (!Need(14)) return 0;
                    BaudIndex = At(3);
                    return 14;
                case 0xC0:
                    if (!Need(13)) return 0;
                    Reset();
                    return 13;
                case 0x80:   // LCM960 loader
                    if (!Need(13)) return 0;
                    Reply(0xAA);
                    loader = true;
                    return 13;
                case 0xA0:
                    if (!Need(7)) return 0;
                    Reply(0x80, (byte)(Hours / 1000000 % 100), (byte)(Hours / 10000 % 100), (byte)(Hours / 100 % 100), (byte)(Hours % 100));
                    return 7;
                case 0xF0:   // the adapter's authentication: never answered
                    return Need(19) ? 19 : 0;
                case 0xFF:   // device-side marquee: row, direction, UTF-16LE text, 00 00
                    if (!Need(5)) return 0;
                    return Units(5, text => { Marquee = text; MarqueeRow = At(3); MarqueeDirection = At(4); });
                case 0x15:
                    if (!Need(4)) return 0;
                    if (At(3) == 0x02)
                    {
                        byte[] settings = new byte[16];
                        settings[15] = (byte)ActiveCommand;
                        Reply(settings);
                    }
                    return 4;
            }
            return 3;
        }

        /// <summary>
        /// UTF-16LE units from index start up to a 00 00 unit, handed on as text; 0 while the
        /// terminator has not come.
        /// </summary>
        int Units(int start, Action<string> done)
        {
            int i = start;
            for (; At(i) != 0 || At(i + 1) != 0; i += 2)
                if (At(i + 1) < 0) return 0;
            StringBuilder sb = new StringBuilder();
            for (int j = start; j < i; j += 2) sb.Append((char)(At(j) | At(j + 1) << 8));
            done(sb.ToString());
            changed = true;
            return i + 2;
        }

        /// <summary>A list reply: the current index, then index and name entries split by 0A, ended by 0B.</summary>
        static byte[] List(int current, string[] names)
        {
            List<byte> list = new List<byte> { (byte)current };
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == null) continue;
                if (list.Count > 1) list.Add(0x0A);
                list.Add((byte)i);
                list.AddRange(Encoding.ASCII.GetBytes(names[i]));
            }
            list.Add(0x0B);
            return list.ToArray();
        }

        /// <summary>The firmware loaders: acknowledges with 0xAA and keeps each block at its address.</summary>
        int LoaderStep()
        {
            int b = At(0);
            if (Model == "LD220")
            {
                if (b == 0x55) return Need(2) ? Ack(2, 0x55) : 0;
                if (b == 0x00) return Need(3) ? Ack(3, 0xAA) : 0;
                if (b != 0x01) return 1;
                if (!Need(519)) return 0;
                int address = At(1) << 8 | At(2);
                pending.CopyTo(5, Image, address, 512);
                loader = address != 0;
                return Ack(519, 0xAA);
            }
            if (b == 0x02 || b == 0x05)
            {
                if (!Need(3)) return 0;
                loader = b == 0x02;
                return Ack(3, 0xAA);
            }
            if (b == 0x00) return !Need(3) ? 0 : Model == "LCM960" ? Ack(3, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA) : Ack(3, 0xAA);
            if (b != 0x01) return 1;
            if (!Need(262)) return 0;
            pending.CopyTo(6, Image, At(3) << 16 | At(4) << 8 | At(5), 256);
            return Ack(262, 0xAA);
        }

        /// <summary>
        /// The LD960's older loaders, after 1B EA or 1B EF and LABAULABAU: 00 09 06 is answered AA AA,
        /// 01 0A 07 AA, and then the stream starts. An image comes byte by byte from 0xFFFF down,
        /// each four answered AA, and its last 8 bytes, 0x1C03 down to 0x1BFC, are not answered. The
        /// boot loader comes in words, each answered AA, and 05 55 AA then starts it.
        /// </summary>
        int OldLoaderStep()
        {
            if (address >= 0 && oldLoader == 1)
            {
                Image[address] = (byte)At(0);
                if (address >= 0x1C04 && address % 4 == 0) Reply(0xAA);
                if (address-- == 0x1BFC)
                {
                    oldLoader = 0;
                    address = -1;
                }
                return 1;
            }
            if (address >= 0)
            {
                if (!Need(4)) return 0;
                address += 4;
                if (address == BootBlock) address = -1;
                return Ack(4, 0xAA);
            }
            if (At(0) == 0x1B) return Need(12) ? 12 : 0;
            if (!Need(3)) return 0;
            switch (At(0))
            {
                case 0x00: return RefusesBootLoader && oldLoader == 2 ? Ack(3, 0x55) : Ack(3, 0xAA, 0xAA);
                case 0x01:
                    address = oldLoader == 1 ? 0xFFFF : 0;
                    return Ack(3, 0xAA);
                case 0x05:
                    oldLoader = 0;
                    loader = true;
                    return Ack(3, 0xAA);
            }
            return 1;
        }

        int Ack(int used, params byte[] reply)
        {
            Reply(reply);
            return used;
        }

        void Clear()
        {
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                {
                    cells[r, c] = " ";
                    reversed[r, c] = false;
                }
            row = col = 0;
            changed = true;
        }

        void Select(int command)
        {
            string name;
            if (!CodePages.TryGetValue(command, out name)) return;
            page = name;
            table = name == "VISCII" ? Viscii() : null;
            if (table == null) decoder = Encoding.GetEncoding(name == "Katakana" ? 932 : int.Parse(name)).GetDecoder();
        }

        void Text(byte b)
        {
            if (table != null)
            {
                Put(table[b]);
                return;
            }
            char[] chars = new char[2];
            int n = decoder.GetChars(new[] { b }, 0, 1, chars, 0);
            for (int i = 0; i < n; i++) Put(chars[i]);
        }

        /// <summary>Writes at the cursor; a combining mark joins the cell before it.</summary>
        void Put(char ch)
        {
            changed = true;
            UnicodeCategory cat = CharUnicodeInfo.GetUnicodeCategory(ch);
            if ((cat == UnicodeCategory.NonSpacingMark || cat == UnicodeCategory.SpacingCombiningMark) && col > 0)
            {
                cells[row, col - 1] += ch;
                return;
            }
            if (col >= Columns)
            {
                col = 0;
                row = (row + 1) % Rows;
            }
            cells[row, col] = ch.ToString();
            reversed[row, col++] = reverse;
        }

        void Show()
        {
            if (!Print || !changed) return;
            lock (this)
            {
                changed = false;
                string line = "+" + new string('-', Columns) + "+";
                Console.WriteLine(line);
                for (int r = 0; r < Rows; r++)
                {
                    Console.Write("|");
                    for (int c = 0; c < Columns; c++) Console.Write(cells[r, c]);
                    Console.WriteLine("|");
                }
                Console.WriteLine(line);
            }
        }

        static char[] viscii;

        /// <summary>VISCII, which .NET lacks, as the machine's iconv decodes it.</summary>
        static char[] Viscii()
        {
            if (viscii != null) return viscii;
            ProcessStartInfo si = new ProcessStartInfo("iconv", "-f VISCII -t UTF-16LE");
            si.UseShellExecute = false;
            si.RedirectStandardInput = si.RedirectStandardOutput = true;
            using (Process p = Process.Start(si))
            {
                byte[] all = new byte[256];
                for (int i = 0; i < 256; i++) all[i] = (byte)i;
                p.StandardInput.BaseStream.Write(all, 0, 256);
                p.StandardInput.Close();
                MemoryStream m = new MemoryStream();
                p.StandardOutput.BaseStream.CopyTo(m);
                p.WaitForExit();
                return viscii = Encoding.Unicode.GetChars(m.ToArray());
            }
        }

        const int O_RDWR = 2, O_NOCTTY = 0x100;
        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] static extern int poll(int[] fds, int nfds, int timeout);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int symlink(string target, string link);
        [DllImport("libc")] static extern int unlink(string path);
    }
}
