/*
 * Carries bytes to and from a device over either a serial port or a TCP connection, picked by the
 * port text given to Open; bEthernet records the choice, and the send, read and wait methods
 * branch on it. Open creates serialPort or the TCP client and stream, so other calls need a
 * successful Open first, and Close releases whichever kind is current. Reads poll through
 * CheckComPortBuffSize, which sleeps and pumps Windows Forms messages until enough data arrives or
 * a timeout passes. One static lock serializes writes across all instances, and most methods catch
 * errors and report false, 0 or a short array.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows.Forms;

namespace IXVEVO
{
    class CSerial
    {
        /// <summary>
        /// Static, so writes from every CSerial instance, even ones on different ports, take turns
        /// on this one lock.
        /// </summary>
        private static object Lock_Serial = new object();

        public SerialPort serialPort;
        /// <summary>
        /// Last port text given to a successful serial open or to any network open; Open() and
        /// Open(0, baud) reuse it, and a failed serial open clears it to an empty string.
        /// </summary>
        public string iPort;
        /// <summary>
        /// Baud rate of the last successful serial open or BaudRate assignment; while it is zero,
        /// Open() does not reopen.
        /// </summary>
        public int Baud;
        /// <summary>
        /// When true, SendData(byte[]) appends each serial buffer to 1.txt as a hex line before
        /// sending it.
        /// </summary>
        public bool bRecord;
        /// <summary>
        /// True while the current connection is TCP; Open(string, int) sets it before connecting,
        /// so it stays true even when the network connect fails.
        /// </summary>
        public bool bEthernet;
        public int PortNumber;

        private TcpClient tcp;
        private NetworkStream stream;

        public int BaudRate
        {
            get { return serialPort.BaudRate; }
            // Sets the live port first and then Baud, so a later Open() reopens at the new rate;
            // serialPort must already exist.
            set { Baud = serialPort.BaudRate = value; }
        }

        public int BytesToRead
        {
            get { return serialPort.BytesToRead; }
        }

        /// <summary>
        /// Reports false instead of throwing when the port object is missing or the line state
        /// cannot be read.
        /// </summary>
        public bool DsrHolding
        {
            get
            {
                try
                {
                    return serialPort.DsrHolding;
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsOpen
        {
            get
            {
                if (bEthernet)
                {
                    // Over TCP a non-null client counts as open; OpenEthernet and Close set it to
                    // null on failure and on release.
                    return tcp != null;
                }
                else
                {
                    try
                    {
                        return serialPort != null && serialPort.IsOpen;
                    }
                    catch
                    {
                        return false;
                    }
                }

            }
        }


        /// <summary>
        /// Only the serial path discards pending input; over TCP unread bytes stay in the stream.
        /// </summary>
        public void ClearComPortBuff()
        {
            if (bEthernet)
            {

            }
            else
            {
                serialPort.DiscardInBuffer();
            }
        }


        /// <summary>
        /// Largest slice SendData(byte[]) hands to one serial write call.
        /// </summary>
        public int MAX_Len = 768;

        public CSerial()
        {
            bRecord = bEthernet = false;
        }

        /// <summary>
        /// Finalizer releases the port or socket if the owner never called Close.
        /// </summary>
        ~CSerial()
        {
            Close();
        }

        public bool Open(int nPort, int nBaud)
        {
            PortNumber = nPort;
            // Every open attempt made through this overload starts with a 20 ms pause.
            PosDisplayTools.Sleep_ms(20);
            // Port number 0 with a non-zero baud reopens the last remembered port name, which may
            // be a network address.
            if (!string.IsNullOrEmpty(iPort) && nPort == 0 && nBaud != 0)
                return(Open(iPort, nBaud));
            else
                return(Open("COM" + nPort, nBaud));
        }

        public bool Open(string sPort, int nBaud)
        {
            // Close runs with the previous bEthernet value, so the old serial port or socket is
            // released before the new kind is chosen.
            Close();
            // Network form is text containing 65536, or text with both a dot and a colon; the
            // latter is split at ':' into a trimmed host before it and a port after it, while the
            // 65536 form connects to a fixed built-in endpoint. iPort is stored before connecting,
            // so a failed connect still leaves it remembered.
            if (sPort.Contains("65536") || sPort.Contains(".") && sPort.Contains(":"))
            {
                bEthernet = true;
                String[] sPortArr = sPort.Split(':');
                iPort = sPort;
                if (sPort.Contains("65536"))
                    return(OpenEthernet("192.168.1.190", "9100"));
                else
                    return(OpenEthernet(sPortArr[0].Trim(), sPortArr[1]));
            }
            bEthernet = false;
            try
            {
                // Constructing or opening throws for an unknown or busy port; the catch turns that
                // into false.
                serialPort = new SerialPort(sPort, nBaud);
                serialPort.Open();
                // Serial reads and writes time out after 1 s.
                serialPort.WriteTimeout = 1000;
                serialPort.ReadTimeout = 1000;
                iPort = sPort;
                Baud = nBaud;
                return(true);
            }
            catch
            {
                // Forgets the port so Open() will not retry it.
                iPort = "";
                Baud = 0;
                return(false);
            }
        }

        public bool Open()
        {
            // Reopens with the remembered port and rate; Baud is set only by a successful serial
            // open or the BaudRate setter, so this returns false when no rate was remembered.
            return((iPort != "" && Baud != 0) ? Open(iPort, Baud) : false);
        }

        /// <summary>
        /// The network branch disposes the stream before closing the client and returns without
        /// touching serialPort; the serial branch closes only an open port and keeps the object, so
        /// IsOpen then reports false. Any exception gives false.
        /// </summary>
        public bool Close()
        {
            try
            {
                if (bEthernet)
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                        stream = null;
                    }
                    if (tcp != null)
                    {
                        tcp.Close();
                        tcp = null;
                    }
                    return(true);
                }
                if (serialPort != null && serialPort.IsOpen) serialPort.Close();
                return(true);
            }
            catch
            {
                return(false);
            }
        }

        /// <summary>
        /// Writes BuffSize bytes starting at Offset. Over TCP a write error returns false; on
        /// serial a write error is not caught, and the call returns only after the output queue is
        /// empty.
        /// </summary>
        public bool ComPortWrite(byte[] Buff, int Offset, int BuffSize)
        {
            if (bEthernet)
            {
                try
                {
                    lock (Lock_Serial)
                    {
                        stream.Write(Buff, Offset, BuffSize);
                    }
                }
                catch
                {
                    return(false);
                }
                // The pause after a network write scales with the whole array, not BuffSize: a
                // 40-byte array waits 80 ms, while 12 bytes or fewer wait 25 ms.
                int Sleeptime = Buff.Length > 12 ? Buff.Length * 2 : 25;
                System.Threading.Thread.Sleep(Sleeptime);
                return(true);
            }

            lock (Lock_Serial)
            {
                serialPort.Write(Buff, Offset, BuffSize);
            }
            // Pumps UI messages while the driver drains the output queue, so the call blocks its
            // thread but the window stays responsive.
            do
            {
                Application.DoEvents();
            }
            while (serialPort.BytesToWrite != 0);
            return(true);
        }

        /// <summary>
        /// Same as ComPortWrite for the whole array, except that the serial path returns as soon as
        /// the bytes are queued, without waiting for them to leave.
        /// </summary>
        public bool Send(byte[] Buff, bool sendByte = false)
        {
            if (bEthernet)
            {
                try
                {
                    lock (Lock_Serial)
                    {
                        stream.Write(Buff, 0, Buff.Length);
                    }
                }
                catch
                {
                    return(false);
                }
                int Sleeptime = Buff.Length > 12 ? Buff.Length * 2 : 25;

                System.Threading.Thread.Sleep(Sleeptime);
                return(true);
            }

            lock (Lock_Serial)
            {
                serialPort.Write(Buff, 0, Buff.Length);
            }
            return(true);
        }

        public bool SendData(string DataStr)
        {
            // Over TCP the text is ASCII-encoded, so characters outside that range go out as '?',
            // and is sent through the byte overload.
            if (bEthernet) return(SendData(System.Text.Encoding.ASCII.GetBytes(DataStr), false));
            try
            {
                lock (Lock_Serial)
                {
                    while (serialPort.BytesToWrite != 0) Application.DoEvents();
                    serialPort.Write(DataStr);
                    while (serialPort.BytesToWrite != 0) Application.DoEvents();
                }
                return(true);
            }
            catch
            {
                return(false);
            }
        }

        public bool SendData(byte[] Buff, bool sendByte = false)
        {
            if (bEthernet)
            {
                // Here the lock also covers the pause after the write, so other writers wait until
                // it ends.
                lock (Lock_Serial)
                {
                    try
                    {
                        stream.Write(Buff, 0, Buff.Length);
                    }
                    catch
                    {
                        return(false);
                    }
                    int Sleeptime = Buff.Length > 12 ? Buff.Length * 2 : 25;
                    System.Threading.Thread.Sleep(Sleeptime);
                    return(true);
                }
            }
            try
            {
                if (bRecord)
                {
                    System.IO.File.AppendAllText("1.txt", BitConverter.ToString(Buff).Replace("-", "") + "\r\n");
                }

                lock (Lock_Serial)
                {
                    while (serialPort.BytesToWrite != 0) Application.DoEvents();

                    // sendByte issues one write call per byte.
                    if (sendByte)
                    {
                        for (int ii = 0; ii < Buff.Length; ii++)
                            serialPort.Write(Buff, ii, 1);
                    }
                    else
                    {
                        // Long buffers go out in MAX_Len pieces: 2000 bytes give LenDiv 2 and
                        // LenSub 464, so writes of 768, 768 and 464 bytes; an exact multiple ends
                        // with a zero-length write.
                        if (Buff.Length > MAX_Len)
                        {
                            int Length = Buff.Length;
                            int LenDiv = Length / MAX_Len;
                            int LenSub = Length % MAX_Len;
                            for (int ii = 0; ii < LenDiv; ii++)
                                serialPort.Write(Buff, ii * MAX_Len, MAX_Len);
                            serialPort.Write(Buff, LenDiv * MAX_Len, LenSub);
                        }
                        else
                            serialPort.Write(Buff, 0, Buff.Length);
                    }
                    while (serialPort.BytesToWrite != 0) Application.DoEvents();
                }
                return(true);
            }
            catch
            {
                return(false);
            }
        }

        /// <summary>
        /// Unlike ReadData, nothing here is caught, so a serial read timeout or a missing stream
        /// throws to the caller; buffer must hold at least Buffsize bytes.
        /// </summary>
        public int Read(ref byte[] buffer, int Buffsize, int TimeOut = 500)
        {
            if (bEthernet)
            {
                int ii = 0;
                // Over TCP it waits up to TimeOut for the first byte, then up to TimeOut once
                // more for a missing byte, and reports how many bytes were read.
                CheckComPortBuffSize(Buffsize, TimeOut);
                for (ii = 0; ii < Buffsize; ii++)
                {
                    if (stream.DataAvailable)
                        buffer[ii] = (byte)stream.ReadByte();
                    else
                    {
                        CheckComPortBuffSize(Buffsize, TimeOut);
                        if (stream.DataAvailable)
                            buffer[ii] = (byte)stream.ReadByte();
                        else
                            break;
                    }
                }
                return(ii);
            }

            // The serial Read may return fewer bytes than asked; its count is returned.
            return(serialPort.Read(buffer, 0, Buffsize));
        }
        /// <summary>
        /// Runs the same TCP loop as Read but under a catch, so errors give 0. On serial it first
        /// waits up to TimeOut for Buffsize bytes to be queued and gives 0 if they do not arrive.
        /// </summary>
        public int ReadData(ref byte[] buffer, int Buffsize, int TimeOut = 500)
        {
            try
            {
                if (bEthernet)
                {
                    int ii = 0;
                    CheckComPortBuffSize(Buffsize, TimeOut);
                    for (ii = 0; ii < Buffsize; ii++)
                    {
                        if (stream.DataAvailable)
                            buffer[ii] = (byte)stream.ReadByte();
                        else
                        {
                            CheckComPortBuffSize(Buffsize, TimeOut);
                            if (stream.DataAvailable)
                                buffer[ii] = (byte)stream.ReadByte();
                            else
                                break;
                        }
                    }
                    return(ii);
                }

                if (serialPort.BytesToRead < Buffsize)
                {
                    if (!CheckComPortBuffSize(Buffsize, TimeOut))
                        return(0);
                }
                // The wait has made Buffsize bytes available, so Buffsize is reported rather than
                // the count Read returns.
                serialPort.Read(buffer, 0, Buffsize);
                return(Buffsize);
            }
            catch
            {
                return(0);
            }
        }

        /// <summary>
        /// Returns a fresh array of Buffsize bytes on success; a timeout, a short TCP read or any
        /// error yields the one-byte array temp instead, holding zero.
        /// </summary>
        public byte[] ReadByte(int Buffsize, int TimeOut = 500)
        {
            byte[] buff = new byte[Buffsize];
            byte[] temp = new byte[1];
            try
            {
                if (bEthernet)
                {
                    int ii = 0;
                    CheckComPortBuffSize(Buffsize, TimeOut);
                    for (ii = 0; ii < Buffsize; ii++)
                    {
                        if (stream.DataAvailable)
                            buff[ii] = (byte)stream.ReadByte();
                        else
                        {
                            CheckComPortBuffSize(Buffsize, TimeOut);
                            if (stream.DataAvailable)
                                buff[ii] = (byte)stream.ReadByte();
                            else
                                break;
                        }
                    }
                    return(ii == Buffsize ? buff : temp);
                }

                if (serialPort.BytesToRead < Buffsize)
                {
                    if (!CheckComPortBuffSize(Buffsize, TimeOut))
                        return(temp);
                }

                serialPort.Read(buff, 0, Buffsize);
                return(buff);
            }
            catch
            {
                return(temp);
            }
        }


        /// <summary>
        /// Polling wait used by the readers. The deadline is TimeOut ms from now, and each round
        /// sleeps 2 ms and pumps UI messages before testing, so even data already waiting costs one
        /// round. Over TCP it waits for any byte and ignores BuffSize; on serial it waits until at
        /// least BuffSize bytes are queued. It returns false once the deadline has passed or on
        /// error.
        /// </summary>
        public bool CheckComPortBuffSize(int BuffSize, int TimeOut)
        {
            if (bEthernet)
            {
                try
                {
                    DateTime KTimeStart = DateTime.Now.AddMilliseconds(TimeOut);
                    do
                    {
                        if (DateTime.Now > KTimeStart)
                            return(false);
                        System.Threading.Thread.Sleep(2);
                        Application.DoEvents();
                    } while (!stream.DataAvailable);
                    return(true);
                }
                catch
                {
                    return(false);
                }
            }

            try
            {
                DateTime KTimeStart = DateTime.Now.AddMilliseconds(TimeOut);
                do
                {
                    if (DateTime.Now > KTimeStart)
                        return(false);
                    System.Threading.Thread.Sleep(2);
                    Application.DoEvents();
                } while (serialPort.BytesToRead < BuffSize);
                return(true);
            }
            catch
            {
                return(false);
            }
        }

        /// <summary>
        /// Reads a reply of unknown length. Over TCP it waits up to 1 s for the first byte and then
        /// keeps reading; when the stream runs dry it waits 25 ms more if no stop byte is set or
        /// the last byte equals stop, else 500 ms, and ends when nothing more comes. At most 65536
        /// bytes fit in the scratch array.
        /// </summary>
        public byte[] TransferComplete(byte stop = 0, int limit = 999)
        {
            if (bEthernet)
            {
                byte[] data = new byte[65536];
                CheckComPortBuffSize(1, 1000);
                int cnt = 0;
                int bb = 0;
                while (bb != -1)
                {
                    if (stream.DataAvailable)
                        bb = stream.ReadByte();
                    else
                    {
                        // If nothing was received at all, the result is an empty array; this check
                        // also keeps data[cnt - 1] in range.
                        if (cnt == 0) break;
                        // With stop 0x0D and a last byte of 0x41 the reply looks unfinished, so it
                        // waits 500 ms instead of 25.
                        int sleep = stop == 0 || data[cnt - 1] == stop ? 25 : 500;
                        CheckComPortBuffSize(1, sleep);
                        if (!stream.DataAvailable)
                            bb = -1;
                        else
                            bb = stream.ReadByte();
                    }
                    if (bb != -1) data[cnt++] = (byte)bb;
                }
                byte[] buff = new byte[cnt];
                for (int ii = 0; ii < cnt; ii++) buff[ii] = data[ii];
                return(buff);
            }

            // Buff and Buff2 start unequal so the settling loop runs at least once.
            int Buff = 0;
            int Buff2 = 1;

            try
            {
                if (serialPort.BytesToRead < 1)
                    CheckComPortBuffSize(1, 500);

                // Samples the queue count 25 ms apart until two samples match, the count reaches
                // limit, or 250 rounds pass, which is about 6 s of settling at most.
                for (int ii = 0; ii < 250 && Buff != Buff2 && Buff < limit; ii++)
                {
                    Buff = serialPort.BytesToRead;
                    System.Threading.Thread.Sleep(25);
                    Buff2 = serialPort.BytesToRead;
                }
                // Takes all queued bytes while under limit, otherwise exactly limit: with limit
                // 999 and 1200 bytes queued it reads 999 and leaves 201.
                int TotalDataLen = Buff < limit ? serialPort.BytesToRead : limit;
                byte[] data = new byte[TotalDataLen];
                ReadData(ref data, data.Length, 500);
                // If a stop byte was asked for and the last byte differs, the rest is read by a
                // recursive call with the default limit and appended, so data3 holds both parts in
                // order.
                if (stop != 0 && TotalDataLen > 0 && data[TotalDataLen - 1] != stop)
                {
                    byte[] data2 = TransferComplete(stop);
                    byte[] data3 = new byte[data.Length + data2.Length];
                    Array.Copy(data, 0, data3, 0, data.Length);
                    Array.Copy(data2, 0, data3, data.Length, data2.Length);
                    return(data3);
                }
                return(data);
            }
            catch
            {
                // Errors give a one-byte array holding zero.
                return(new byte[1]);
            }
        }

        /// <summary>
        /// Discards pending input, sends the command, then waits up to 500 ms for exactly Buffsize
        /// bytes; each byte becomes the character with that code, and a short reply gives an empty
        /// string.
        /// </summary>
        public string ReadString(byte[] VFDCmd, int Buffsize)
        {
            string RBuff = "";
            ClearComPortBuff();
            ComPortWrite(VFDCmd, 0, VFDCmd.Length);

            byte[] Data = new byte[Buffsize];
            if (ReadData(ref Data, Buffsize, 500) == Buffsize)
            {
                for (int ii = 0; ii < Buffsize; ii++)
                    RBuff += Convert.ToChar(Data[ii]);
            }
            return(RBuff);
        }

        /// <summary>
        /// Sends CMD and expects times reply bytes, each equal to bReturn and each waited for up to
        /// 3 s; any mismatch, empty read or error gives false.
        /// </summary>
        public bool Check_return(byte[] CMD, byte bReturn = 170, int times = 1)
        {
            // Picks a value that can never equal bReturn; it overwrites Data[0] after each match,
            // so a byte left from the previous round cannot pass as the next reply.
            byte bResidue = (byte)(bReturn == 0?0xFF:0x00);
            try
            {
                byte[] Data = new byte[1];
                SendData(CMD);

                for (int ii = 0; ii < times; ii++)
                {
                    int ii2 = ReadData(ref Data, 1, 3000);
                    if (Data[0] != bReturn || ii2 == 0)
                        return(false);
                    Data[0] = bResidue;
                }
                return(true);
            }
            catch
            {
                return(false);
            }
        }

        private bool OpenEthernet(string IP, string Port)
        {
            try
            {
                tcp = new TcpClient();
                // The port text is turned into a number by PosDisplayTools.ToInt before
                // connecting.
                IAsyncResult result = tcp.BeginConnect(IP, PosDisplayTools.ToInt(Port), null, null);
                // Waits at most 3 s for the connection; on timeout or refusal the client is closed
                // and false is returned.
                if (!result.AsyncWaitHandle.WaitOne(3000)) throw new Exception("Failed to connect.");

                stream = tcp.GetStream();
                // Stream reads and writes give up after 1 s.
                stream.ReadTimeout = stream.WriteTimeout = 1000;
                return(true);
            }
            catch
            {
                // Clearing tcp makes IsOpen report false after a failed connect.
                if (tcp != null) tcp.Close();
                tcp = null;
                return(false);
            }
        }
    }
}
