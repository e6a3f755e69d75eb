/*
 * Gives one API for talking to a device over either a serial port or a TCP socket, for sending
 * bytes and reading replies. OpenEndpoint chooses the transport from the target string and sets
 * IsNetwork, and every other method checks that flag to pick its path. Writes on every instance
 * share one static lock. Reads poll through WaitForBytes, which sleeps in short steps and pumps
 * Windows Forms messages while it waits. Query and WriteAndVerify each run a write and a timed
 * read as one exchange, and ReadUntil collects replies of unknown length by waiting until input
 * stops arriving.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;

namespace SerialTcpLink
{
    class DeviceConnection
    {
        /// <summary>
        /// Static, so writes from every DeviceConnection instance are serialized on this one
        /// object, not just writes on the same connection; the static constructor creates it before
        /// any instance can use it.
        /// </summary>
        private static System.Object syncRoot;

        public SerialPort Port;
        /// <summary>
        /// Holds the last opened target, either a port name such as "COM3" or a "host:port" string;
        /// Reconnect and Connect reuse it, and a failed serial open resets it to "".
        /// </summary>
        public string ConnectionTarget;
        public bool LogTraffic;
        /// <summary>
        /// Chooses the transport for every read, write and disconnect; only OpenEndpoint changes it
        /// after construction.
        /// </summary>
        public bool IsNetwork;

        private TcpClient tcpClient;
        private NetworkStream networkStream;

        public int BaudRate
        {
            get
            {
                return Port.BaudRate;
            }

            set
            {
                // The assignment also updates ConfiguredBaud, so a later Reconnect reopens the
                // port at the new rate.
                ConfiguredBaud = Port.BaudRate = value;
            }
        }

        public int ConfiguredBaud;

        public int ChunkSize;

        public int BytesAvailable()
        {
            return Port.BytesToRead;
        }

        public bool IsDsrHolding()
        {
            // Any exception, including one from a null or closed port, is reported as false.
            try { return Port.DsrHolding; } catch { return false; }
        }

        public bool IsConnected()
        {
            if (IsNetwork)
                return tcpClient != null;
            try
            {
                return Port != null && Port.IsOpen;
            }
            catch
            {
                return false;
            }
        }

        public void DiscardInput()
        {
            // Only the serial path can discard input here; on the network path it returns without
            // doing anything.
            if (IsNetwork) return;

            Port.DiscardInBuffer();
        }

        public DeviceConnection()
        {
            ChunkSize = 768;
            LogTraffic = IsNetwork = false;
        }

        ~DeviceConnection()
        {
            // Closes the active transport when the object is finalized.
            Disconnect();
        }

        public bool Connect(int portNumber, int baudRate)
        {
            // Port number 0 with a nonzero baud rate reopens the stored target, which may be a
            // network address; otherwise the number becomes a serial name, for example 3 gives
            // "COM3".
            if (!string.IsNullOrEmpty(ConnectionTarget) && portNumber == 0 && baudRate != 0)
                return OpenEndpoint(ConnectionTarget, baudRate);

            return OpenEndpoint("COM" + portNumber, baudRate);
        }

        public bool OpenEndpoint(string target, int baudRate)
        {
            // Runs before IsNetwork is reassigned, so it closes whichever transport was open
            // before, for example the serial port when switching to a network target.
            Disconnect();
            if (target.Contains("net") || target.Contains(":") && target.Contains("."))
            {
                IsNetwork = true;
                string[] parts = target.Split(':');
                ConnectionTarget = target;

                if (target.Contains("net"))
                    return ConnectTcp("192.168.4.1", "8080");

                // Only the first two ':'-separated parts are used; the host is trimmed and the
                // port string is converted later in ConnectTcp.
                return ConnectTcp(parts[0].Trim(), parts[1]);
            }

            IsNetwork = false;
            try
            {
                Port = new SerialPort(target, baudRate);
                // The timeouts are set only after Open succeeds; if Open throws, the catch clears
                // the stored target and baud so Reconnect returns false.
                Port.Open();

                Port.WriteTimeout = 1000;
                Port.ReadTimeout = 1000;

                ConnectionTarget = target;
                ConfiguredBaud = baudRate;

                return true;
            }
            catch
            {
                ConnectionTarget = "";
                ConfiguredBaud = 0;
                return false;
            }
        }

        public bool Reconnect()
        {
            // Both values are set only by a successful serial open or by the BaudRate setter, so
            // this blocks a reconnect after a failed open.
            if (ConnectionTarget != "" && ConfiguredBaud != 0)
                return OpenEndpoint(ConnectionTarget, ConfiguredBaud);
            return false;
        }

        public bool Disconnect()
        {
            // The branch follows the current IsNetwork, so it always closes the transport that was
            // opened last.
            if (IsNetwork)
            {
                try
                {
                    if (networkStream != null)
                    {
                        networkStream.Dispose();
                        networkStream = null;
                    }

                    if (tcpClient != null)
                    {
                        tcpClient.Close();
                        tcpClient = null;
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    // The SerialPort object itself is kept after Close; only its open state
                    // changes.
                    if (Port != null && Port.IsOpen)
                        Port.Close();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }


        public bool WriteRange(byte[] data, int offset, int count)
        {
            if (IsNetwork)
            {
                try
                {
                    lock (syncRoot)
                        networkStream.Write(data, offset, count);
                }
                catch { return false; }
                // Network writes pause afterwards: 2 ms per byte above 12 bytes, else 25 ms. For
                // example, 100 bytes waits 200 ms and 10 bytes waits 25 ms. A send error returns
                // false.
                var dly = data.Length > (12) ? data.Length * 2 : 25;
                Thread.Sleep(dly);
                return true;
            }


            // After the serial write, the loop pumps UI messages until the output buffer is empty,
            // so the method returns only once the bytes have left the driver.
            lock (syncRoot)
                Port.Write(data, offset, count);
            do
            {
                Application.DoEvents();
            } while (Port.BytesToWrite != 0);
            return true;

        }

        /// <summary>
        /// byteByByte has no effect in this method. On the serial path the call returns right after
        /// Port.Write without waiting for the output to drain, and serial exceptions are not caught
        /// here.
        /// </summary>
        public bool WriteData(byte[] data, bool byteByByte = false)
        {
            if (IsNetwork)
            {
                try
                {
                    lock (syncRoot)
                        networkStream.Write(data, 0, data.Length);
                }
                catch { return false; }
                // The network pause uses the same rule as in WriteRange.
                var dly = data.Length > (12) ? data.Length * 2 : 25;
                Thread.Sleep(dly);
                return true;
            }


            lock (syncRoot)
                Port.Write(data, 0, data.Length);
            return true;
        }

        public bool WriteInChunks(byte[] data, bool byteByByte = false)
        {
            if (IsNetwork)
            {
                // Here the pause runs inside the lock, so other writers stay blocked for the whole
                // delay as well as the send.
                lock (syncRoot)
                {
                    try
                    {
                        networkStream.Write(data, 0, data.Length);
                    }
                    catch { return false; }
                    var dly = data.Length > (12) ? data.Length * 2 : 25;
                    Thread.Sleep(dly);
                    return true;
                }
            }

            try
            {
                // Each logged write becomes one line of uppercase hex with no separators, for
                // example bytes 0x0A,0xFF give "0AFF".
                if (LogTraffic)
                    System.IO.File.AppendAllText("serial_log.txt", BitConverter.ToString(data).Replace("-", "") + "\r\n");

                lock (syncRoot)
                {
                    // Clear before write
                    while (Port.BytesToWrite != 0)
                        Application.DoEvents();

                    // Byte-by-byte mode issues one Port.Write call for each byte.
                    if (byteByByte)
                        for (int i = 0; i < data.Length; i++)
                            Port.Write(data, i, 1);
                    else
                    {
                        // Example with ChunkSize 768 and 2000 bytes: f is 2 and q is 464, so
                        // writes cover 0–767, 768–1535, then 464 bytes from 1536. With exactly
                        // 1536 bytes the last write has length 0.
                        if (data.Length > ChunkSize)
                        {
                            var j = data.Length;
                            var f = j / ChunkSize;
                            var q = j % ChunkSize;
                            for (int i = 0; i < f; i++)
                                Port.Write(data, i * ChunkSize, ChunkSize);
                            Port.Write(data, f * ChunkSize, q);
                        }
                        else
                            Port.Write(data, 0, data.Length);
                    }

                    // Wait for send
                    while (Port.BytesToWrite != 0)
                        Application.DoEvents();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public int ReadInto(ref byte[] buffer, int count, int timeout = 500)
        {
            if (IsNetwork)
            {

                var savest2 = 0;
                // On the network path WaitForBytes returns as soon as any byte is available, not
                // once count bytes are, so reads go one byte at a time after that.
                WaitForBytes(count, timeout);
                // The network path waits a second time for a missing byte, then stops and returns
                // how many bytes were read.
                for (savest2 = 0; savest2 < count; savest2++)
                {
                    if (networkStream.DataAvailable)
                        buffer[savest2] = (byte)networkStream.ReadByte();
                    else
                    {
                        WaitForBytes(count, timeout);
                        if (networkStream.DataAvailable)
                            buffer[savest2] = (byte)networkStream.ReadByte();
                        else
                            break;
                    }
                }
                return savest2;

            }

            // Read may return fewer than count bytes; its count is returned.
            return Port.Read(buffer, 0, count);
        }

        public int TryReadBytes(ref byte[] buffer, int count, int timeout = 500)
        {
            try
            {
                if (IsNetwork)
                {

                    var savest2 = 0;
                    WaitForBytes(count, timeout);
                    for (savest2 = 0; savest2 < count; savest2++)
                    {
                        if (networkStream.DataAvailable)
                            buffer[savest2] = (byte)networkStream.ReadByte();
                        else
                        {
                            WaitForBytes(count, timeout);
                            if (networkStream.DataAvailable)
                                buffer[savest2] = (byte)networkStream.ReadByte();
                            else
                                break;
                        }
                    }
                    return savest2;

                }

                // The serial read starts only when count bytes are already buffered or arrive
                // within the timeout; otherwise, or on any exception, it returns 0.
                if (Port.BytesToRead >= count || WaitForBytes(count, timeout))
                {
                    return Port.Read(buffer, 0, count);
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        public byte[] ReadBytes(int count, int timeout = 500)
        {
            var result = new byte[count];
            // Failure is reported as this one-element array holding 0, not null. The network path
            // returns it unless all count bytes arrived.
            var failed = new byte[] { 0 };
            try
            {
                if (IsNetwork)
                {

                    var savest2 = 0;
                    WaitForBytes(count, timeout);
                    for (savest2 = 0; savest2 < count; savest2++)
                    {
                        if (networkStream.DataAvailable)
                            result[savest2] = (byte)networkStream.ReadByte();
                        else
                        {
                            WaitForBytes(count, timeout);
                            if (networkStream.DataAvailable)
                                result[savest2] = (byte)networkStream.ReadByte();
                            else
                                break;
                        }
                    }
                    return savest2 == count ? result : failed;

                }

                if (Port.BytesToRead >= count || WaitForBytes(count, timeout))
                {
                    Port.Read(result, 0, count);
                    return result;
                }

                return failed;
            }
            catch
            {
                return failed;
            }
        }

        /// <summary>
        /// Returns true when data is ready and false on timeout or exception. Because the loop is
        /// do/while, it always sleeps at least once, even when data is already waiting.
        /// </summary>
        public bool WaitForBytes(int count, int timeout)
        {
            if (IsNetwork)
            {
                try
                {
                    var deadline = DateTime.Now.AddMilliseconds(timeout);
                    do
                    {
                        if (DateTime.Now > deadline)
                            return false;
                        Thread.Sleep(2);
                        Application.DoEvents();
                    } while (!networkStream.DataAvailable);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            try
            {
                var deadline = DateTime.Now.AddMilliseconds(timeout);
                do
                {
                    if (DateTime.Now > deadline)
                        return false;
                    Thread.Sleep(2);
                    Application.DoEvents();
                } while (Port.BytesToRead < count);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public byte[] ReadUntil(byte terminator = 0, int maxBytes = 999)
        {
            if (IsNetwork)
            {
                // The network path fills this fixed 65536-byte buffer and copies out only the
                // bytes it received.
                var bytesread = new byte[65536];
                WaitForBytes(1, 1000);
                var count = 0;
                int c = 0;
                while (c != -1)
                {
                    if (networkStream.DataAvailable)
                        c = networkStream.ReadByte();
                    else
                    {
                        // If no byte came during the first 1000 ms wait, the loop ends and an
                        // empty array is returned.
                        if (count == 0)
                        {
                            break;
                        }
                        // After each byte the next gap may last 25 ms when there is no terminator
                        // or the last byte is the terminator, and 500 ms otherwise. Reading ends
                        // when the gap passes with no data; the terminator only changes the wait
                        // time.
                        var dly = (terminator == 0 || bytesread[count - 1] == terminator) ? 25 : 500;

                        var dr = WaitForBytes(1, dly);
                        if (!networkStream.DataAvailable)
                            c = -1;
                        else
                            c = networkStream.ReadByte();
                    }

                    if (c != -1)
                        bytesread[count++] = (byte)c;

                }

                var result = new byte[count];
                for (int i = 0; i < count; i++)
                    result[i] = bytesread[i];
                return result;
            }

            var before = 0;
            var after = 1;
            try
            {
                if (Port.BytesToRead < 1)
                    WaitForBytes(1, 500);
                // Samples BytesToRead every 25 ms until two samples match, maxBytes is reached, or
                // 250 rounds pass (at least about 6.25 s). Example: counts 10, 40, 40 stop after
                // the second round.
                for (int i = 0; i < 250 && before != after && before < maxBytes; i++)
                {
                    before = Port.BytesToRead;
                    Thread.Sleep(25);
                    after = Port.BytesToRead;
                }

                // If the last sample was already at or above maxBytes, only maxBytes bytes are
                // read and the rest stays buffered.
                var count = (before < maxBytes) ? Port.BytesToRead : maxBytes;
                var bytesread = new byte[count];
                TryReadBytes(ref bytesread, bytesread.Length);

                // If a terminator is set and the data does not end with it, this call recurses
                // with the default maxBytes and appends what the recursive call returns.
                if (terminator != 0 && count > 0 && bytesread[count - 1] != terminator)
                {
                    var more = ReadUntil(terminator);
                    var full = new byte[bytesread.Length + more.Length];
                    Array.Copy(bytesread, 0, full, 0, bytesread.Length);
                    Array.Copy(more, 0, full, bytesread.Length, more.Length);
                    return full;
                }

                return bytesread;
            }
            catch
            {
                // Any serial exception produces the same single zero byte used as the failure
                // value in ReadBytes.
                var bytesread = new byte[] { 0 };
                return bytesread;
            }
        }

        public string Query(byte[] command, int responseLength)
        {
            var tr = "";
            // Old input is discarded first so earlier bytes are not read as this reply; on the
            // network path this does nothing.
            DiscardInput();
            WriteRange(command, 0, command.Length);
            var rbuff = new byte[responseLength];
            // The reply is returned only if exactly responseLength bytes arrive within the default
            // 500 ms; a partial reply gives "". Each byte becomes the char with the same code,
            // 0–255.
            if (TryReadBytes(ref rbuff, responseLength) == responseLength)
            {
                for (int i = 0; i < responseLength; i++)
                    tr += Convert.ToChar(rbuff[i]);
            }
            return tr;
        }

        public bool WriteAndVerify(byte[] data, byte ack = 0xaa, int ackCount = 1)
        {
            // first is a value that can never equal ack. After each acknowledgement the buffer is
            // set back to it, so a later read that returns no byte cannot pass by reusing the old
            // byte. Example: ack 0xAA sets first to 0, and ack 0 sets first to 0xFF.
            var first = ack == 0 ? (byte)0xff : (byte)0;
            try
            {
                var buff = new byte[] { 0 };
                WriteInChunks(data);
                for (int i = 0; i < ackCount; i++)
                {
                    // Each acknowledgement byte gets up to 3000 ms; any wrong or missing byte ends
                    // the check with false.
                    var n = TryReadBytes(ref buff, 1, 3000);

                    if (buff[0] != ack || n == 0)
                        return false;

                    buff[0] = first;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }


        private bool ConnectTcp(string host, string port)
        {
            try
            {
                tcpClient = new System.Net.Sockets.TcpClient();
                // A port string that is not a number makes Convert.ToInt32 throw, and the catch
                // below returns false.
                var result = tcpClient.BeginConnect(host, Convert.ToInt32(port), null, null);
                // The connect attempt gets 3000 ms; a timeout is thrown and caught, the client is
                // closed and false is returned.
                var success = result.AsyncWaitHandle.WaitOne(3000);

                if (!success)
                {
                    throw new Exception("Failed to connect.");
                }
                networkStream = tcpClient.GetStream();
                // Once connected, each blocking stream read or write has a 1000 ms limit.
                networkStream.ReadTimeout = networkStream.WriteTimeout = 1000;
                return true;
            }
            catch
            {
                // Clearing tcpClient on failure makes IsConnected report false for the network
                // path.
                if (tcpClient != null)
                    tcpClient.Close();
                tcpClient = null;
                return false;
            }
        }

        static DeviceConnection()
        {
            syncRoot = new System.Object();
        }
    }
}
