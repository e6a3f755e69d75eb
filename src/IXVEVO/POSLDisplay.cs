/*
 * Implements a COM-visible OPOS line display service object that drives customer-facing displays
 * over a serial port. OpenService reads the device's registry settings, picks per-model geometry
 * and finds a port; ClaimDevice opens that port, checks the device's identity, reads its firmware
 * version and code page list, and builds the frame buffers; the device must then be enabled
 * through SetPropertyNumber before output methods succeed. Text is encoded per code page into
 * 7-byte cells held in per-window buffers (CSwin). RefreshWindow_ copies the visible part into a
 * shared frame, and RefreshDisplay sends only the cells that differ from the last frame sent. A 20
 * ms timer drives blinking and marquee scrolling and a background thread watches the port, both
 * sharing state with the API methods under the static myLock.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Data;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Linq;
using System.IO.Ports;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using IXVEVO.Properties;

namespace IXVEVO
{
    /// <summary>
    /// COM registration: ClassInterfaceType.None exposes members only through IPOSLDisplay, and
    /// events are raised through the IPOSLDisplayEvents source interface.
    /// </summary>
    [Guid("749BB6A8-B108-4C30-BD4C-DC95C972B32E")]
    [ProgId("LDisplay.POSLDisplay.1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IPOSLDisplayEvents))]
    [ComVisible(true)]
    public class POSLDisplay : IPOSLDisplay
    {
        #region "外掛 Command"
        /// <summary>
        /// Helper created in ClaimDevice from the random seed sent to the device; its KEY supplies
        /// the 16 bytes the device's reply must match.
        /// </summary>
        DordelinEncryt dordelinEncryt;
        /// <summary>
        /// acp is the code page text is encoded for, and is reported as CharacterSet after claim.
        /// reAcp selects the encoder branch in DisplayTextAt and equals acp, except that it is 997
        /// (Unicode cells) on key-firmware LD960, LCM960 and TD620.
        /// </summary>
        int acp = 0; int reAcp = 0;
        #endregion "外掛 Command"

        /// <summary>
        /// Baud rate used for every reopen of the port: the registry value on the RS232 path, or
        /// 9600 once the USB search finds a port.
        /// </summary>
        int nBaud = 0;
        /// <summary>
        /// Protection is only reported through GetPropertyNumber. Customer selects the identity
        /// check and the port search: 0 for the RS232 adapter ProgID, 1 for the USB ProgID.
        /// </summary>
        int Protection, Customer = 0;
        /// <summary>
        /// DotType selects the default USB VID_PID pair and, when it is 0, the built-in code page
        /// table used if the device sends no list. MCUType chooses the fallback firmware query in
        /// ClaimDevice.
        /// </summary>
        int DotType = 0; int MCUType = 0;
        /// <summary>
        /// True when the firmware reports its own code page list (and for TD620 after claim); it
        /// suppresses the reset commands on CharacterSet changes and the fixed name lists in
        /// ClaimDevice.
        /// </summary>
        bool KeyFirmware = false;
        /// <summary>
        /// Loop flag for the port-watch thread; CloseService clears it to end the loop.
        /// </summary>
        bool bThread = false;
        /// <summary>
        /// TimerRunning is the re-entry guard of TimerRun. BlinkRun stays true while blinking cells
        /// exist. BlinkRun_show is the current blink phase; false means blinking cells are hidden
        /// in the frame that is sent.
        /// </summary>
        bool TimerRunning = false; bool BlinkRun = false; bool BlinkRun_show = false;
        /// <summary>
        /// Toggled by each CharacterSetList read, so successive reads alternate between the number
        /// list and the name list.
        /// </summary>
        bool getCSLTimes = false;
        /// <summary>
        /// True when DSR was high at claim time (never on LD220); the watch thread then derives
        /// PowerState from the DSR line.
        /// </summary>
        bool DSRsupport = false;
        string strDeviceModel;
        /// <summary>
        /// Code page lists built in ClaimDevice from entries with a positive code page: L1 holds
        /// names, L2 numbers, and L3 command byte and name pairs, each item followed by a comma.
        /// </summary>
        string CharSetL1; string CharSetL2; string CharSetL3;
        string ProtectionS;
        string sVidPid, sPort;
        int ResultCode;
        /// <summary>
        /// Background port-watch thread, started in ClaimDevice only when PortType is 1.
        /// </summary>
        Thread ThreadStatusEvent;
        CSerial serial;
        /// <summary>
        /// Event sink wrapping the dispatch object passed to OpenService; it stays null when none
        /// was given, and StatusUpdateEvent is then not raised.
        /// </summary>
        CSControlEvent FireStatusEvent;
        /// <summary>
        /// Time of the next blink phase change, checked by TimerRun.
        /// </summary>
        DateTime BlinkNext;
        /// <summary>
        /// 20 ms timer created on demand by blinking text or marquees; TimerRun disables and nulls
        /// it when no work remains.
        /// </summary>
        System.Timers.Timer LoopTimer = null;
        /// <summary>
        /// Twenty window slots. Slot 0 always covers the whole screen; slots 1 to 19 are created by
        /// CreateWindow.
        /// </summary>
        CSWINDOW[] CSwin;
        /// <summary>
        /// Frame buffers sized Rows by Columns by ByteL. New_Display_Data holds the composed frame
        /// with every cell. Temp_Display_Data is the frame to send, with blinking cells blanked
        /// during the hidden phase.
        /// </summary>
        byte[, ,] New_Display_Data, Temp_Display_Data, Scr_Display_Data;
        /// <summary>
        /// Last_Display_Data mirrors the frame last sent, so RefreshDisplay transmits only changed
        /// cells. white_Display_Data stays blank and is the baseline for a full redraw.
        /// </summary>
        byte[, ,] Last_Display_Data, white_Display_Data;
        /// <summary>
        /// Template for an empty cell: a space in byte 0 and zeros in the remaining bytes,
        /// including the attribute byte.
        /// </summary>
        byte[] ClearByte;
        #region "值"
        string[] CountryMap;
        /// <summary>
        /// Slot table parallel to CSwin: -1 marks a free slot, otherwise the slot holds its own
        /// index. Slot 0 is never freed.
        /// </summary>
        int[] CSwin_arr;
        /// <summary>
        /// Parallel tables indexed by list position. CommandMap holds the byte the device uses to
        /// select a code page and CodepageMap the code page number; entries whose code page is 0 or
        /// less count as empty.
        /// </summary>
        int[] CommandMap, CodepageMap;
        bool Claimed, DeviceEnabled, FreezeEvents, MapCharacterSet;
        bool CursorUpdate, CapBrightness, CapDescriptors, CapHMarquee, CapICharWait;
        bool CapVMarquee, CapBlinkRate, CapCustomGlyph, CapBitmap, CapMapCharacterSet;
        bool CapScreenMode, CapStatisticsReporting, CapUpdateStatistics, CapCompareFirmwareVersion, CapUpdateFirmware;
        int Rows, Columns, CursorRow, CursorColumn, DeviceRows, DeviceColumns;
        int CurrentWindow, DeviceWindows;
        int MarqueeFormat, MarqueeRepeatWait, MarqueeType, MarqueeUnitWait;
        int InterCharacterWait, BlinkRate, CapPowerReporting, PowerNotify, PowerState, State;
        int BinaryConversion, ServiceObjectVersion, ResultCodeExtended, DeviceServiceVersion;
        int CapBlink, CapCharacterSet, DeviceDescriptors, CharacterSet, DeviceBrightness, MaximumX, MaximumY;
        int ScreenMode, CapCursorType, CapReadBack, CapReverse, CursorType, GlyphHeight, GlyphWidth;
        string CheckHealthText, CustomGlyphList, DeviceDescription, DeviceName, ScreenModeList;
        #endregion

        /// <summary>
        /// Finalizer: fetches statistics (discarded) and closes the service. Exceptions are
        /// swallowed because nothing could report them here.
        /// </summary>
        ~POSLDisplay()
        {
            try
            {
                string statistics = "";
                RetrieveStatistics(ref statistics);
                CloseService();
            }
            catch
            {
            }
        }

        #region public int OpenService()
        /// <summary>
        /// The OpenService method enables an application to create a path between itself and a device through an SO and enables a device to have events sent to a specified object.
        /// </summary>
        /// <param name="DeviceClass">Specifies the class name of the device. For this class, the value of deviceclass is "LineDisplay".</param>
        /// <param name="DeviceName">Specifies the logical name of the device to be opened. The logical name is the name of the device as it appears in the Device Category. To determine the available OPOS devices, retrieve the list of logical names from the registry key HKLM\SOFTWARE\OLEforRetail\ServiceOPOS.</param>
        /// <param name="pDispatch">Specifies an object for device events.</param>
        /// <returns></returns>
        public int OpenService(string DeviceClass, string inDeviceName, ref object pDispatch)
        {
            string sClsid = "";

            DeviceName = inDeviceName;
            // The device entry's default value holds the service ProgID. The older ProgID is
            // folded into the RS232 adapter ProgID so that both take the same branch below.
            sClsid = OPOSReg.GetDeviceReg(DeviceName, "");    //如果沒有註冊會報錯
            if (sClsid == "LDisplay.POSLDisplay.1") sClsid = "DORDEMEX.POSLDisplay.1";
            sVidPid = OPOSReg.GetDeviceReg(DeviceName, "Vid_Pid");
            // Lower-cased because the port lists searched below are lower-cased too.
            sVidPid = sVidPid.ToLower();
            DeviceRows = PosDisplayTools.ToInt(OPOSReg.GetDeviceReg(DeviceName, "DeviceRows"));
            DeviceColumns = PosDisplayTools.ToInt(OPOSReg.GetDeviceReg(DeviceName, "DeviceColumns"));
            strDeviceModel = OPOSReg.GetDeviceReg(DeviceName, "DeviceModel");
            //使用 RS232 轉接頭
            if (sClsid == "DORDEMEX.POSLDisplay.1")
            {
                Customer = 0;
                sPort = OPOSReg.GetDeviceReg(DeviceName, "Port");
                // A value containing both '.' and ':' is kept as is. Any other value is rebuilt as
                // COM plus the number parsed after its first three characters, so a value that
                // parses to 0 becomes COM0 and is rejected.
                if (sPort.Contains(".") && sPort.Contains(":"))
                { }
                else sPort = "COM" + PosDisplayTools.ToInt(sPort.Substring(3));
                if (sPort == "COM0")
                {
                    ResultCodeExtended = 10101;   //指定COM失敗
                    return ResultCode = (int)Constant.OposResults.OPOS_E_FAILURE;
                }
                // A missing or zero baud rate fails with extended code 10102.
                nBaud = PosDisplayTools.ToInt(OPOSReg.GetDeviceReg(DeviceName, "BaudRate"));
                if (nBaud == 0)
                {
                    ResultCodeExtended = 10102;   //找不到指定的Baud Rate
                    return ResultCode = (int)Constant.OposResults.OPOS_E_FAILURE;
                }
            }//使用USB 直通型
            else if (sClsid == "IXVEVO.POSLDisplay.1")
            {
                Customer = 1;
            }// 找不到指定的裝置
            else return ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;
            // The model is looked up from the DeviceModel value, then from the logical name, then
            // from the VID_PID string, stopping at the first non-empty result.
            strDeviceModel = PosDisplayTools.CheckDeviceModel(strDeviceModel);
            if (strDeviceModel == "") strDeviceModel = PosDisplayTools.CheckDeviceModel(DeviceName);
            if (strDeviceModel == "") strDeviceModel = PosDisplayTools.CheckDeviceModel(sVidPid);
            
            // Default marquee and blink timing is 300 ms; the LCM220 and LCM960-family branches
            // raise it to 600.
            MarqueeRepeatWait = MarqueeUnitWait = BlinkRate = 300;
            // Per-model settings. DotType and MCUType drive later choices, MaximumX and MaximumY
            // size bitmaps, and ScreenModeList is reported as is. Only LD380 keeps the registry
            // rows and columns; an unknown model gets the 2x20 defaults of the last branch.
            if (strDeviceModel == "LD380")
            {
                DotType = 2;
                MaximumX = 256;
                MaximumY = 64;
                MCUType = 2;
                ScreenModeList = "3x32,4x32,2x20";
            } else if (strDeviceModel == "LM300")
            {
                DeviceRows = 2;
                DeviceColumns = 20;
                DotType = 2;
                MaximumX = 256;
                MaximumY = 64;
                MCUType = 2;
                ScreenModeList = "2x20";
            } else if (strDeviceModel == "LCM220")
            {
                DeviceRows = 2;
                DeviceColumns = 20;
                DotType = 0;
                MaximumX = 100;
                MaximumY = 14;
                MCUType = 0;
                ScreenModeList = "2x20";
                MarqueeRepeatWait = MarqueeUnitWait = BlinkRate = 600;
            }
            else if (strDeviceModel == "LD960")
            {
                DeviceRows = 2;
                DeviceColumns = 20;
                DotType = 1;
                MaximumX = 320;
                MaximumY = 32;
                MCUType = 1;
                ScreenModeList = "2x20";
            }
            else if(strDeviceModel == "LCM960" || strDeviceModel == "LM930" || strDeviceModel == "LM730"
                || strDeviceModel == "LM920")//hex 0-1-2-6
            {
                DeviceRows = 2;
                DeviceColumns = 20;
                DotType = 1;
                MaximumX = 320;
                MaximumY = 32;
                MCUType = 2;
                ScreenModeList = "2x20";
                MarqueeRepeatWait = MarqueeUnitWait = BlinkRate = 600;
            }
            else if (strDeviceModel == "TD650")
            {
                DeviceRows = 2;
                DeviceColumns = 20;
                DotType = 0;
                MaximumX = 100;
                MaximumY = 14;
                MCUType = 0;
                ScreenModeList = "2x20,4x30,3x30,3x32,4x32";
            } else
            {
                DeviceRows = 2;
                DeviceColumns = 20;
                DotType = 0;
                MaximumX = 100;
                MaximumY = 14;
                MCUType = 0;
                ScreenModeList = "2x20";
            }

            // Statistics start enabled only for TD620; ClaimDevice also enables them for LCM960
            // firmware 16510 or later.
            CapStatisticsReporting = strDeviceModel == "TD620";
            // Models whose double-byte characters take two columns. DisplayTextAt and
            // RefreshWindow_ handle wide cells specially for them, and ClaimDevice clears the flag
            // when the screen mode turns out to be 2x20.
            bRDevice = strDeviceModel == "LM300" || strDeviceModel == "LD380"
                || strDeviceModel == "TD650";

            // Resets the runtime flags so a reopen starts from a clean state.
            getCSLTimes = BlinkRun = BlinkRun_show = bThread = KeyFirmware = TimerRunning = false;
            BlinkNext = DateTime.Now;

            serial = new CSerial();
            // ClearByte must exist before IniWin and iCSWINDOW run, since both fill buffers from
            // it.
            ClearByte = new byte[ByteL];
            CSwin = new CSWINDOW[20];
            CSwin_arr = new int[20];
            CommandMap = new int[256];
            CodepageMap = new int[256];
            CountryMap = new string[256];
            ClearByte[0] = (byte)' ';
            for (int i = 1; i < ByteL; i++) ClearByte[i] = 0;
            // The loop starts at 1, so slot 0 keeps its default 0 and counts as in use; every
            // other slot starts free.
            for (int i = 1; i < CSwin_arr.Length; i++) CSwin_arr[i] = -1;

            MapCharacterSet = FreezeEvents 
                = Claimed = DeviceEnabled = false;
            // Capability flags, reported through GetPropertyNumber as 0 or 1.
            CapVMarquee = CapUpdateStatistics = CapUpdateFirmware = CapScreenMode = CapCustomGlyph = CapCompareFirmwareVersion
                = CapBitmap = false;
            CursorUpdate = CapMapCharacterSet = CapICharWait = CapHMarquee = CapDescriptors = CapBrightness 
                = CapBlinkRate = true;

            sInc = "DORDELIN Technology Corp.";

            System.Version vs = typeof(POSLDisplay).Assembly.GetName().Version;
            // Description reported through GetPropertyString, built from the assembly version.
            ServiceObjectDescription = string.Format("LineDisplay OPOS SO version {0} [2019.05.3 by {1}]", vs.ToString(), sInc);
            TraceSpace = "\t".PadLeft(18);

            BinaryConversion = 0;
            CapBlink = 1;
            CapCharacterSet = 998;
            CapCursorType = 8;
            CapPowerReporting = 1;
            CapReadBack = 1;
            CapReverse = 1;
            CharacterSet = 0;
            CheckHealthText = "";
            Columns = DeviceColumns;
            CurrentWindow = 0;
            CursorColumn = 0;
            CursorRow = 0;
            CursorType = (int)Constant.CursorType.CursorOff;
            CustomGlyphList = "";
            // DeviceWindows is only reported; CreateWindow itself accepts up to 19 extra windows.
            DeviceWindows = 4;
            GlyphHeight = 7;
            GlyphWidth = 5;
            InterCharacterWait = 0;
            MarqueeFormat = 0;
            MarqueeType = 0;
            PowerNotify = 0;
            PowerState = 2000;
            Protection = 85;
            // Returned verbatim by GetPropertyString for the ProtectionS index.
            ProtectionS = "00110100010000110011010000110001001101000011001000110100001100010011010100110101";
            Rows = DeviceRows;
            ScreenMode = 0;
            ServiceObjectVersion = 1106091;
            State = (int)Constant.OposStates.OPOS_S_IDLE;
            DeviceBrightness = 0;
            DeviceDescription = "";
            
            //find ID port SerialnumberID
            string sIDandPort = OPOSReg.GetIDandPort_REG();
            string sPORTv = "";
            sIDandPort = sIDandPort.ToLower();
            string[] delimiterChars = { ",", ":" };
            string[] sPortList = sIDandPort.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            // RS232 path: PortType becomes 1 when the configured port appears in the list. That
            // later starts the port-watch thread and makes statistics report USB.
            if (Customer == 0)
            {
                for (int i = 0; i < sPortList.Length; i += 2)
                    if (string.Equals(sPortList[i], sPort, StringComparison.OrdinalIgnoreCase)) PortType = 1;
            }
            else
            {
                // USB path: up to four passes, ending at the first port that opens. Passes 0 and 1
                // use the registry list and passes 2 and 3 the Plug and Play list. Passes 0 and 2
                // look for the configured VID_PID, passes 1 and 3 for its paired alternative.
                // Example: with 03f0_3524 configured, passes 1 and 3 look for 03f0_4349.
                int int_vidType = 0; bool boolFind = false;
                // With no configured VID_PID, DotType 0 defaults to 03f0_3524 and other types to
                // 03f0_0b39.
                if (sVidPid == "") sVidPid = DotType == 0 ? "03f0_3524" : "03f0_0b39";
                while (int_vidType < 4 && boolFind == false)
                {
                    // From pass 2 on, the Plug and Play list replaces the registry list; pass 3
                    // keeps using it.
                    if (int_vidType == 2) sPortList = OPOSReg.GetIDandPort_PnP().Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                    if (int_vidType == 1 || int_vidType == 3)
                    {
                        if (sVidPid == "03f0_3524") sPORTv = "03f0_4349";
                        else if (sVidPid == "03f0_4349") sPORTv = "03f0_3524";
                        else if (sVidPid == "03f0_0b39") sPORTv = "03f0_4439";
                        else if (sVidPid == "03f0_4439") sPORTv = "03f0_0b39";
                    }
                    else sPORTv = sVidPid;
                    // Odd indices hold ids; the port name sits just before each one.
                    for (int i = 1; i < sPortList.Length; i += 2)
                    {
                        if (sPortList[i] == sPORTv)
                        {
                            // Opening at 9600 only proves the port is usable. It is closed again
                            // at once, and ClaimDevice reopens it.
                            if (serial.Open(PosDisplayTools.ToInt(sPortList[i - 1].Substring(3)), 9600))
                            {
                                serial.Close();
                                sPort = sPortList[i - 1];
                                sPort = "COM" + PosDisplayTools.ToInt(sPort.Substring(3));
                                boolFind = true;
                                nBaud = 9600;
                                PortType = 1;
                                break;
                            }
                        }
                    }
                    int_vidType++;
                }
                // No matching port that opens: OFFLINE with extended code 10103.
                if (boolFind == false)
                {
                    ResultCodeExtended = 10103;   //COM logical name
                    return ResultCode = (int)Constant.OposResults.OPOS_E_OFFLINE;
                }
            }
            // Events are raised only when a dispatch object was passed.
            if (pDispatch != null)
                FireStatusEvent = new CSControlEvent(ref pDispatch);
            // Success clears ResultCodeExtended. Claimed is still false, so ClaimDevice must come
            // next before any output method succeeds.
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int ClaimDevice()
        /// <summary>
        /// The ClaimDevice method gives the application exclusive access to the device or the guaranteed sharing of the device. An application must claim the device before enabling it and before performing any operations that modify device properties.
        /// </summary>
        /// <param name="Timeout"></param>
        /// <returns></returns>
        public int ClaimDevice(int Timeout)
        {
            bool claim_status;
            try
            {
                function = "ClaimDevice";
                
                // A second claim succeeds without touching the port.
                if (Claimed) return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
                ResultCodeExtended = 0;
                // The port and baud rate come from OpenService; a failed open reports 10201.
                if (!serial.Open(sPort, nBaud))
                {
                    ResultCodeExtended = 10201;   //定義的Port被占用
                    return ResultCode = (int)Constant.OposResults.OPOS_E_FAILURE;
                }
                // Pending input is discarded and a reset is sent before any query, so replies are
                // not mixed with stale bytes.
                serial.ClearComPortBuff();
                serial.SendData(PosDisplayTools.ToByteArray("1B40"), false);  //reset patch
                if (Customer == 0)   //使用 RS232 轉接頭
                {
                    // RS232 path, challenge and response: sixteen random bytes are sent after a
                    // query command, and the device must answer with the first 16 bytes of the KEY
                    // the helper computes from the same seed. A short or different reply throws.
                    // The catch then sets ResultCodeExtended to 90000 plus the last Win32 error,
                    // and the check after this block treats any nonzero value as failure.
                    try
                    {
                        byte[] ePC = new byte[16];
                        using (System.Security.Cryptography.RNGCryptoServiceProvider rnd = new System.Security.Cryptography.RNGCryptoServiceProvider())
                            rnd.GetBytes(ePC);
                        serial.SendData(PosDisplayTools.ToByteArray("1D49F0"), false);
                        serial.SendData(ePC, false);
                        // Waits up to 500 ms for at least one byte before collecting the reply.
                        serial.CheckComPortBuffSize(1, 500);
                        byte[] rPC = serial.TransferComplete(0, 999);
                        byte[] sP = new byte[16];
                        dordelinEncryt = new DordelinEncryt {SeedBytes = ePC};
                        for (int i = 0; i < 16; i++)
                            sP[i] = dordelinEncryt.KEY[i];
                        if (rPC.Length < 16 || BitConverter.ToString(rPC) != BitConverter.ToString(sP))
                            throw  new Exception("Error");
                    }
                    catch
                    {
                        ResultCodeExtended = 90000 + Marshal.GetLastWin32Error();
                    }
                }
                else//採用HID直通型裝置
                {
                    // USB path: only LD960 and LCM960 are asked for an identity string; other
                    // models pass this step unchecked.
                    string sProductID = "";
                    if (strDeviceModel == "LD960")
                    {
                        // The LD960 reply bytes become characters one by one and must equal the
                        // expected id. A mismatch gives 10202; no reply within 500 ms gives 10203.
                        serial.SendData(CMD.CheckDORDELIN_CMD, false);
                        if (serial.CheckComPortBuffSize(1, 500))
                        {
                            byte[] pProductID = serial.TransferComplete(0, 999);
                            for (int i = 0; i < pProductID.Length; i++)
                                sProductID += Convert.ToChar(pProductID[i]).ToString();
                            if (sProductID != "DORDEMEX960") ResultCodeExtended = 10202;  //DORDELIN-POS-VFD, Customer facing display
                        }
                        else ResultCodeExtended = 10203;
                    }
                    else if (strDeviceModel == "LCM960")
                    {
                        serial.SendData(CMD.GetManufacture, false);
                        if (serial.CheckComPortBuffSize(1, 500))
                        {
                            byte[] pProductID = serial.TransferComplete(0, 999);
                            if (pProductID.Length >= 10)
                            {
                                sProductID = Convert.ToChar(pProductID[0]).ToString()
                                    + Convert.ToChar(pProductID[5]).ToString()
                                    + Convert.ToChar(pProductID[6]).ToString()
                                    + Convert.ToChar(pProductID[7]).ToString()
                                    + Convert.ToChar(pProductID[8]).ToString()
                                    + Convert.ToChar(pProductID[9]).ToString();
                            }
                            // The whole reply, decoded as UTF-8, is what the comparison below
                            // tests. A mismatch gives 10204; no reply gives 10205.
                            sProductID = Encoding.UTF8.GetString(pProductID, 0, pProductID.Length);

                            if (sProductID != "WLABAU" && sProductID != "DORDELIN") ResultCodeExtended = 10204;  //DORDELIN-POS-LCM, Customer facing display
                        }
                        else ResultCodeExtended = 10205;
                    }
                }
                // ResultCodeExtended, cleared above, is still 0 here only when every identity
                // check passed.
                if (ResultCodeExtended != 0)
                {
                    Claimed = false;
                    serial.Close();
                    return ResultCode = (int)Constant.OposResults.OPOS_E_FAILURE;
                }

                // Firmware version query: the R-series command for bRDevice models, the plain one
                // otherwise. Without a reply in 500 ms, a second command chosen by MCUType is
                // tried.
                if (bRDevice) serial.SendData(CMD.GetFirmware_R, false);
                else serial.SendData(CMD.GetFirmware, false);
                claim_status = serial.CheckComPortBuffSize(1, 500);
                if(!claim_status)
                {
                    if(MCUType == 2)
                        serial.SendData(CMD.AskFirmware_CMD_03, false);
                    else
                        serial.SendData(CMD.AskFirmware_CMD_02, false);
                    claim_status = serial.CheckComPortBuffSize(1, 500);
                }
                if(claim_status)
                {
                    // The ASCII reply is parsed to an integer. Without any reply
                    // DeviceServiceVersion stays 0, and that value drives the firmware branches
                    // below.
                    string szServiceVersion = System.Text.Encoding.ASCII.GetString(serial.TransferComplete(0, 999));
                    DeviceServiceVersion = PosDisplayTools.ToInt(szServiceVersion);
                }
                if (strDeviceModel == "LCM960")
                {
                    if (DeviceServiceVersion >= 16510)
                        CapStatisticsReporting = true;
                }
                
                // KeyFirmware is set unless the model is LD380 or the inner condition holds. It
                // therefore becomes true on the RS232 path, for LM730 and TD620, for LCM960
                // versions from 15801 to 116999, for LD220 and LCM220 above 150000, and for LD960
                // below 206000. Example: a USB LCM960 at version 16510 takes this branch; LD380
                // never does.
                if (!(strDeviceModel == "LD380"
                    || (Customer != 0 && strDeviceModel != "LM730" && strDeviceModel != "TD620"
                        && ((strDeviceModel != "LCM960" || DeviceServiceVersion <= 15800 || DeviceServiceVersion >= 117000)
                        && ((strDeviceModel != "LD220" && strDeviceModel != "LCM220") || DeviceServiceVersion <= 150000)
                            && !(strDeviceModel == "LD960" && DeviceServiceVersion < 206000)))))//c30 版本
                {
                    KeyFirmware = true;
                    #region "CodepageMap"
                    // Reads the device's own list. Byte 0 of the reply is the currently selected
                    // command byte. Each entry is a command byte and a name ending at byte 10 or
                    // 11. The code page number is parsed from the name, with 9320 used for any
                    // name containing katakana.
                    serial.SendData(CMD.GetCodePagelist, false);
                    byte[] codepages = serial.TransferComplete(11, 999);
                    // fin chooses between two layouts. When false, an entry starts only at a byte
                    // followed by 13, and its name begins two bytes later. When true, every
                    // position starts an entry, and the name begins right after the command byte.
                    bool fin = PosDisplayTools.CheckCodepage0D(codepages);
                    int j = 0, ifin;
                    for (int i = 1; i < codepages.Length; i++)
                    {
                        if ((codepages[i + 1] == 13) | fin)
                        {
                            CommandMap[j] = codepages[i];
                            string sacp = "";
                            for (ifin = fin ? i + 1 : i + 2; ifin < codepages.Length && codepages[ifin] != 10 && codepages[ifin] != 11; ifin++)
                                sacp += Convert.ToChar(codepages[ifin]).ToString();
                            CountryMap[j] = sacp.ToLower();
                            CodepageMap[j] = CountryMap[j].Contains("katakana") ? 9320 : PosDisplayTools.ToInt(sacp);
                            // The entry whose command byte matches byte 0 sets acp, the active
                            // code page.
                            if (codepages[0] == codepages[i]) acp = CodepageMap[j];
                            // Jumps to the terminator; the loop's increment then moves past it.
                            i = ifin;
                            j++;
                        }
                    }
                    #endregion
                    #region "Old Codepage"
                }
                else
                {
                    // Older firmware uses a built-in table by model and version first. Each
                    // positive entry at index i maps command byte i to that code page.
                    int[] cpms = Df.GetCodepageMap(strDeviceModel, DeviceServiceVersion);
                    if (cpms != null)
                    {
                        for (int i = 0; i < cpms.Length; i++)
                        {
                            if (cpms[i] > 0)
                            {
                                CommandMap[i] = (byte)i;
                                CodepageMap[i] = cpms[i];
                                CountryMap[i] = PosDisplayTools.CheckCountry(CodepageMap[i]);
                            }
                        }
                    }
                    else
                    {
                        // Without a built-in table the list is read from the device. dTM1 is a
                        // state machine: 0 takes the command byte, 1 waits for byte 13, and 2
                        // collects the name until 10 (next entry) or 11 (end; state 4 stops the
                        // loop). The loop also stops when no byte arrives for 500 ms.
                        serial.ClearComPortBuff();
                        serial.SendData(CMD.Ask_Codepage, false);
                        byte bR = 255;
                        string sR = "";
                        bool bS = true;
                        int codepage = 0, iCodepage = 0, dTM1 = 0;
                        while (dTM1 < 4)
                        {
                            if (!serial.CheckComPortBuffSize(1, 500))
                            {
                                break;
                            }
                            byte[] sA = serial.TransferComplete(0, 999);
                            // On the first chunk, more than one byte 10 means the device sends the
                            // whole list at once. bS is then cleared and no continue command is
                            // sent per entry.
                            if (iCodepage == 0 & bS)
                            {
                                int N1 = 0, N0 = 0;
                                for (N0 = 0; N0 < sA.Length; N0++) N1 += sA[N0] == 10 ? 1 : 0;
                                if (N1 > 1) bS = false;
                            }
                            int i = 0;
                            for (; i < sA.Length; i++)
                            {
                                bR = sA[i];
                                if (dTM1 == 0)
                                {
                                    CommandMap[iCodepage] = bR;
                                    dTM1++;
                                }
                                else if (dTM1 == 1)
                                {
                                    if (bR == 13)
                                    {
                                        dTM1++;
                                    }
                                    else
                                    {
                                        dTM1 = 1;
                                    }
                                }
                                else if (dTM1 == 2)
                                {
                                    if (bR == 10 || bR == 11)
                                    {
                                        if (sR.Length > 0)
                                        {
                                            sR.Trim();
                                            if (sR[0] == 'K' && sR[1] == 'a')
                                            {
                                                codepage = 9320;
                                                sR = "Katakana";
                                            }
                                        }
                                        if (sR.Length > 1)
                                        {
                                            // Name normalisation: the first character is kept and
                                            // the rest lower-cased unless the second character is
                                            // a dot; then a few names get a fixed spelling.
                                            // Example: US ENGLISH becomes Us english and then US
                                            // English.
                                            if (sR[1] != '.') sR = sR[0] + sR.Substring(1).ToLower();
                                            if (sR == "Usenglish" || sR == "Us english") sR = "US English";
                                            else if (sR == "Int'lenglish") sR = "Int'l English";
                                            else if (sR == "850+eurosign" || sR == "850+euro sign") sR = "850+Euro sign";
                                            else if (sR == "Fr canadian") sR = "Fr Canadian";
                                            else if (sR == "Katakana") codepage = 9320;
                                            CountryMap[iCodepage] = sR;
                                            CodepageMap[iCodepage] = codepage;
                                            iCodepage++;
                                        }
                                        // Byte 11 ends the list. Byte 10 resets the entry state
                                        // and, in one-entry-at-a-time mode with no bytes waiting,
                                        // asks for the next entry (except on LD380).
                                        if (bR == 11) dTM1 = 4;
                                        else
                                        {
                                            sR = ""; codepage = 0; dTM1 = 0;
                                            if (bS && strDeviceModel != "LD380" && bR == 10 && serial.BytesToRead < 1)
                                                serial.SendData(CMD.Codepage_Continue, false);
                                        }
                                    }
                                    else
                                    {
                                        // Every ASCII digit anywhere in the name is accumulated,
                                        // so 850+Euro sign yields code page 850 and a name without
                                        // digits yields 0.
                                        if (bR < 58 && bR > 47) codepage = bR - 48 + codepage * 10;
                                        sR += Convert.ToChar(bR).ToString();
                                    }
                                    continue;
                                }
                            }
                        }
                        // bR still at 255 means no byte arrived at all, and for DotType 0 a fixed
                        // table is used instead. Otherwise a list that did not end on byte 11
                        // fails with 10206 and closes the port.
                        if (bR == 255 && DotType == 0)
                        {
                            CodepageMap[0] = 437; CommandMap[0] = 0x00;
                            CodepageMap[1] = 9320; CommandMap[1] = 0x01; CountryMap[1] = "Katakana";
                            CodepageMap[2] = 850; CommandMap[2] = 0x02;
                            CodepageMap[5] = 865; CommandMap[5] = 0x05;
                            CodepageMap[6] = 866; CommandMap[6] = 0x06;
                            CodepageMap[10] = 737; CommandMap[10] = 0x0A;
                            CodepageMap[11] = 852; CommandMap[11] = 0x0B;
                            CodepageMap[12] = 1257; CommandMap[12] = 0x0C;
                        }
                        else if (bR != 11)
                        {
                            ResultCodeExtended = 10206; //無法盡取CodePageList資訊
                            serial.Close();
                            return ResultCode = (int)Constant.OposResults.OPOS_E_FAILURE;
                        }
                    }
                }
                // Builds the three lists from all 256 slots, skipping empty entries. Example:
                // entries for 437 and 850 give CharSetL2 437,850, with the matching names in
                // CharSetL1 in the same order.
                CharSetL3 = CharSetL2 = CharSetL1 = "";
                for (int i = 0; i < 256; i++)
                {
                    if (CodepageMap[i] > 0)
                    {
                        CharSetL2 += CodepageMap[i] + ",";
                        CharSetL1 += CountryMap[i] + ",";
                        CharSetL3 += CommandMap[i].ToString() + ":" + CountryMap[i] + ",";
                    }
                }
                #endregion
                #region "CharacterSet List"
                // Key firmware keeps the names read from the device. Some older LD960 and LCM960
                // versions report fixed name lists instead, while CharSetL2 keeps the numbers.
                if (KeyFirmware) ;
                else if (strDeviceModel == "LD960" && DeviceServiceVersion > 250000)
                    CharSetL1 = "US English,Katakana,Spanish,Portuguese,Fr Canadian,Nordic,Turkish,Greek,German,Russian,Croatian,850+Euro sign,"
                    + "Thai,Estonian,Cyrilic,Icelandic,Hebrew,Arabic/Midedle East,Czech,"
                    + "Bulgaria,Greek,Turkish,Hebrew,Arabic,Estonian,Vietnamese,Traditional Chinese,Simplified Chinese,Korean,Japanese,Unicode,";
                else if ((strDeviceModel == "LD960" && DeviceServiceVersion >= 233000 && DeviceServiceVersion < 236000)
                        || (strDeviceModel == "LCM960" && DeviceServiceVersion >= 128000))
                {
                    CharSetL1 = "US English,Katakana,Multilingual (Latin-1),Portuguese,Fr Canadian,Nordic,Turkish,Greek,"
                    + "Danish,Russian,Bosnia,850+Euro Sign,Thai,Estonian/Latvian/Lithuanian,Cyrilic,Icelandic,Hebrew,Arabic/Midedle East,Czech,"
                    + "Bulgaria,Greek,Turkish,Hebrew,Arabic,Estonian,Vietnamese,Traditional Chinese,Simplified Chinese,Korean,Japanese,Unicode,";
                }
                #endregion
                #region "TD ModeList"
                // TD650 and LM300 report their screen modes. The current mode selects a row of
                // ScreenModeArray giving rows and columns. A 2x10 mode is handled as 2x20, and a
                // 2x20 mode clears bRDevice so cells are single width.
                if (strDeviceModel == "TD650" || strDeviceModel == "LM300")
                {
                    serial.SendData(PosDisplayTools.ToByteArray("00"), false);
                    serial.ClearComPortBuff();
                    serial.SendData(CMD.GetScreenModelist, false);
                    if (serial.CheckComPortBuffSize(1, 1000))
                    {
                        ScreenMode = PosDisplayTools.GetScreenMode(serial.TransferComplete(11, 999), ref ScreenModeArray, ref ScreenModeList);
                        for (int i = 0; i < ScreenModeArray.GetLength(0); i++)
                        {
                            if (ScreenModeArray[i, 0] == ScreenMode)
                            {
                                Rows = DeviceRows = ScreenModeArray[i, 1];
                                Columns = DeviceColumns = ScreenModeArray[i, 2];
                                if (Rows == 2 && Columns == 10)
                                {
                                    Rows = DeviceRows = 2;
                                    Columns = DeviceColumns = 20;
                                }
                                else if (Rows == 2 && Columns == 20)
                                {
                                    bRDevice = false;
                                }
                                break;
                            }
                        }
                    }
                }
                #endregion
                #region "reAcp"
                // Older LD960 sends a 13-byte settings reply. Byte 4 is the selected command byte,
                // mapped to a code page through CommandMap. Byte 12 values 1 to 4 override that
                // with 950, 936, 949 or 932. Example: byte 12 equal to 2 gives acp 936.
                if (!KeyFirmware && strDeviceModel == "LD960")
                {
                    serial.SendData(CMD.GetSetting_LD, false);
                    byte[] settings = new byte[13];
                    serial.ReadData(ref settings, settings.Length, 500);
                    for (int i = 0; i < 256; i++)
                    {
                        if (CommandMap[i] == settings[4])
                        {
                            acp = CodepageMap[i];
                            break;
                        }
                    }
                    switch (settings[12])
                    {
                        case 0x01: acp = 950; break;
                        case 0x02: acp = 936; break;
                        case 0x03: acp = 949; break;
                        case 0x04: acp = 932; break;
                    }
                    serial.TransferComplete(0, 999);
                }
                else if (!KeyFirmware && strDeviceModel == "LCM960")
                {
                    // Older LCM960 sends a 16-byte settings reply whose byte 15 is the selected
                    // command byte. The next 245 bytes are read to drain the rest of the reply.
                    serial.SendData(CMD.GetSetting_LCM, false);
                    byte[] settings = new byte[16];
                    serial.ReadData(ref settings, settings.Length, 500);
                    for (int i = 0; i < 256; i++)
                        if (CommandMap[i] == settings[15])
                        {
                            acp = CodepageMap[i];
                            break;
                        }

                    byte[] rS = new byte[245];
                    serial.ReadData(ref rS, rS.Length, 500);
                }
                else if (strDeviceModel == "LD380")
                {
                    serial.SendData(PosDisplayTools.ToByteArray("AA"), false);
                    serial.ClearComPortBuff();
                    serial.SendData(CMD.AskScreenModeList_LD380_LM300, false);
                    if (serial.CheckComPortBuffSize(1, 1000))
                        PosDisplayTools.GetScreenMode_LD380(serial.TransferComplete(0, 999), ref ScreenModeArray, ref ScreenModeList);

                    serial.ClearComPortBuff();
                    serial.SendData(CMD.GetSetting_LCM, false);
                    // Short pause before polling for the settings reply.
                    System.Threading.Thread.Sleep(30);
                    if (serial.CheckComPortBuffSize(1, 1000))
                    {
                        byte[] settings = serial.TransferComplete(0, 999);
                        ScreenMode = settings[13] - 48;
                        for (int i = 0; i < 8; i++)
                        {
                            if (ScreenModeArray[i, 0] == ScreenMode)
                            {
                                Rows = DeviceRows = ScreenModeArray[i, 1];
                                Columns = DeviceColumns = ScreenModeArray[i, 2];
                                if (Rows == 2 && Columns == 10)
                                {
                                    Rows = DeviceRows = 2;
                                    Columns = DeviceColumns = 20;
                                }
                                else if (Rows == 2 && Columns == 20)
                                {
                                    bRDevice = false;
                                }
                                break;
                            }
                        }
                        // Default used when byte 15 matches none of the cases below.
                        acp = CodepageMap[0];
                        
                        switch (settings[15])
                        {
                            case 97: acp = 950; break;
                            case 98: acp = 936; break;
                            case 99: acp = 949; break;
                            case 100: acp = 932; break;
                            case 101: acp = 997; break;
                            default:
                                for (int i = 0; i < 16; i++)
                                    if (CommandMap[i] == settings[15] - 48)
                                    {
                                        acp = CodepageMap[i];
                                        break;
                                    }
                                break;
                        }
                    }
                }
                #endregion
                // Geometry still at zero falls back to 2x20 before the buffers are built.
                if (Rows == 0) Rows = DeviceRows = 2;
                if (Columns == 0) Columns = DeviceColumns = 20;
                // The screen is cleared before IniWin, so the blank Last_Display_Data baseline
                // matches the device.
                serial.SendData(PosDisplayTools.ToByteArray("0C"), false);
                serial.ClearComPortBuff();
                IniWin();
                // The port-watch thread runs only when the port was found in a port list. It is a
                // background thread, so it does not keep the process alive.
                if (PortType == 1)
                {
                    DSRsupport = serial.DsrHolding && strDeviceModel != "LD220";
                    ThreadStatusEvent = new Thread(new ParameterizedThreadStart(_ThreadStatusEvent));
                    bThread = ThreadStatusEvent.IsBackground = true;
                    ThreadStatusEvent.Start();
                }

                //25.09.2012 encoding enabling
                try
                {
                    if (acp == 9320) Encoding.GetEncoding(932);
                    else Encoding.GetEncoding(acp);
                }
                catch { acp = 437; }
                // Arabic and Hebrew code pages turn on right-to-left handling in OutByteArray,
                // RefreshWindow_ and the marquee code.
                bR2L_Out = (acp == 1256 || acp == 1255 || acp == 720 || acp == 864 || acp == 862);
                CharacterSet = reAcp = acp;
                // Key-firmware LD960, LCM960 and TD620 receive Unicode cells (reAcp 997) whatever
                // acp is, while CharacterSet reports acp.
                reAcp = KeyFirmware && (strDeviceModel == "LD960" || strDeviceModel == "LCM960" || strDeviceModel == "TD620") ? 997 : acp;
                bUnicode = reAcp == 997;
                // Claimed is set only here, after every step succeeded; an exception above reaches
                // the catch with it still false.
                Claimed = true;
                // TD620 is marked as key firmware only after its code pages were set up, so later
                // CharacterSet changes skip the reset commands.
                if (strDeviceModel == "TD620") KeyFirmware = true; //because key firmware is zero.
                // Reapplies the code page and screen contents after the system resumes;
                // CloseService unregisters the handler.
                Microsoft.Win32.SystemEvents.PowerModeChanged += 
                    new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            }
            catch
            {
                // Any exception while claiming closes the port and reports FAILURE.
                serial.Close();
                return ResultCode = (int)Constant.OposResults.OPOS_E_FAILURE;
            }
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }

        #endregion
        public void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only resume events act. The 3.5 s wait gives the device time to come back.
            if (e.Mode.ToString().ToLower().Contains("resume"))
            {
                // Holding myLock keeps timer ticks and refreshes out while the device is
                // reprogrammed. The lock is reentrant, so nested RefreshWindow calls on this
                // thread do not block.
                lock (myLock)
                {
                    Thread.Sleep(3500);
                    int bd = acp;
                    // SetPropertyNumber ignores an unchanged CharacterSet, so the value is
                    // switched to another one and back to make the code page command go out again.
                    // Example: with acp 437 the sequence is 9320, then 437.
                    SetPropertyNumber((int)Constant.PropertyNumber.CharacterSet, acp == 437 ? 9320 : 437);
                    Thread.Sleep(200);
                    SetPropertyNumber((int)Constant.PropertyNumber.CharacterSet, bd);
                    Thread.Sleep(200);
                    // Right-to-left Unicode windows with a horizontal marquee get their marquee
                    // type set again to restore the device state.
                    for(int i = 1; i <= nWindow; i++)
                        if (bUnicode && bR2L_Out && (CSwin[i].MarqueeType == 3 || CSwin[i].MarqueeType == 4))
                            SetPropertyNumber((int)Constant.PropertyNumber.MarqueeType, CSwin[i].MarqueeType);
                    // ReWinShow makes the next RefreshDisplay clear the device and send the whole
                    // frame instead of only the differences.
                    ReWinShow = true;
                    RefreshDisplay(Temp_Display_Data);
                }
            }
        }

        #region public int CloseService()
        /// <summary>
        /// The CloseService method ends access to a previously opened SO.
        /// </summary>
        /// <returns></returns>
        public int CloseService()
        {
            try
            {
                // Teardown order: the thread flag goes first so the watch loop ends, then the port
                // is closed, the resume handler removed and the timer disabled. The thread is
                // aborted only if it is still alive after a claim.
                bThread = false;
                serial.Close();
                Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                if (LoopTimer != null) LoopTimer.Enabled = false;
                if (Claimed && ThreadStatusEvent != null && ThreadStatusEvent.IsAlive) ThreadStatusEvent.Abort();
                ThreadStatusEvent = null;
            }
            catch
            {
            }
            // Always reports success; errors during teardown are ignored.
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int ReleaseDevice()
        /// <summary>
        /// The ReleaseDevice method gives up access (or sharing) of the device but retains the claimed device's resources (for example, event buffering).
        /// </summary>
        /// <returns></returns>
        public int ReleaseDevice()
        {
            // Releasing also runs the full CloseService teardown, so the port-watch thread and the
            // timer stop as well.
            serial.Close();
            Claimed = false;
            return CloseService();
        }
        #endregion
        #region "Display String"
        #region public int DisplayTextAt(int Row, int Column, string Data, int Attribute)
        /// <summary>
        /// The DisplayTextAt method shows the input text starting at the specified row and column location.
        /// </summary>
        /// <param name="Row"></param>
        /// <param name="Column"></param>
        /// <param name="Data"></param>
        /// <param name="Attribute"></param>
        /// <returns></returns>
        public int DisplayTextAt(int Row, int Column, string Data, int Attribute)
        {
            // Works on the current window only; s_Win pins it for the whole call.
            int s_Win = CurrentWindow;
            StringBuilder sbData; int ml, j;
            byte[,] Cell_Data;
            Encoding Eng; byte[] Temp_Eng;
            int cellCount, k, i;
            List<byte> Write_Data_O;
            byte[,] Write_Array;
            int iLength = 0, iRow = 0, iColumn = 0; // used to control the loop
            int win_row, win_column, LoopIndex;
            bool spacebar_supplement;
            if (!Claimed) return ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
            if (!DeviceEnabled) return ResultCode = (int)Constant.OposResults.OPOS_E_DISABLED;
            // Row must lie inside the window. Column may equal the width, in which case the first
            // character wraps to the next row.
            if (Row >= CSwin[s_Win].Rows || Column > CSwin[s_Win].Columns) return ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;
            // Only marquee types 0 and 5 accept text; other types give ILLEGAL with 10301.
            if (!(CSwin[s_Win].MarqueeType == 0 || CSwin[s_Win].MarqueeType == 5))
            {
                ResultCodeExtended = 10301;
                return ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;
            }
            // The first line break splits the text into two recursive calls, and the result is
            // that of the second. After '\n' the rest goes one row down at the same Column,
            // wrapping from the last row to row 0; after '\r' it restarts at column 0 of the same
            // row. Example: AB\nCD at (0,3) writes AB at (0,3) and CD at (1,3).
            for (int Loop = 0; Loop < Data.Length; Loop++)
            {
                if (Data[Loop] == '\n')
                {
                    string st = Data.Substring(0, Loop), st2 = Data.Substring(Loop + 1, Data.Length - Loop - 1);
                    ml = DisplayTextAt(Row, Column, st, Attribute);

                    if (Row == Rows - 1)
                        ml = DisplayTextAt(0, Column, st2, Attribute);
                    else
                        ml = DisplayTextAt(Row + 1, Column, st2, Attribute);
                    ResultCodeExtended = 10302;  //String text with \n inside
                    return ResultCode = ml;
                }
                if (Data[Loop] == '\r')
                {
                    string st = Data.Substring(0, Loop), st2 = Data.Substring(Loop + 1, Data.Length - Loop - 1);
                    ml = DisplayTextAt(Row, Column, st, Attribute);
                    ml = DisplayTextAt(Row, 0, st2, Attribute);
                    ResultCodeExtended = 10303;  //String text with \r inside
                    return ResultCode = ml;
                }
            }
            // Hebrew code pages on LD220 and LCM220 are reordered for right-to-left display before
            // encoding.
            if ((strDeviceModel == "LD220" || strDeviceModel == "LCM220") && (acp == 1255 || acp == 862))
                Data = BIDI.GetRTL(Data);
            
            sbData = new StringBuilder(Data);
            // Older LD960 and LCM960 firmware using 1258, 1255 or 852 needs characters remapped
            // first. 1258 goes through the Df.VISCII table (the last matching index wins) and 1255
            // through Df.CP1255 to 128 plus the index. For all three, four comma-below letters
            // become their cedilla forms; for example 537 (U+0219) becomes 351 (U+015F).
            if(!KeyFirmware)
                if ((CharacterSet == 1258 || CharacterSet == 1255 || CharacterSet == 852)
                    && ((strDeviceModel == "LD960" && DeviceServiceVersion >= 233000)
                    || (strDeviceModel == "LCM960" && DeviceServiceVersion >= 128000)))
            {
                for (i = 0; i < Data.Length; i++)
                {
                    int ci = sbData[i];
                    if (CharacterSet == 1258)
                    {
                        for (j = 0; j < 256; j++)
                            if (ci == Df.VISCII[j])
                                sbData[i] = Convert.ToChar(j);
                    }
                    else if (CharacterSet == 1255)
                    {
                        for (j = 0; j < 128; j++)
                            if (ci == Df.CP1255[j])
                                sbData[i] = Convert.ToChar(j + 128);
                    }
                    switch (ci)
                    {
                        //1255 to 1254
                        case 538: sbData[i] = Convert.ToChar(354); break;
                        case 539: sbData[i] = Convert.ToChar(355); break;
                        case 536: sbData[i] = Convert.ToChar(350); break;  //Ş => S
                        case 537: sbData[i] = Convert.ToChar(351); break;
                    }
                }
            }
            // cellCount counts produced cells. Combining marks join the previous cell, so it can end
            // below Data.Length. The array rows past cellCount stay zero and are ignored.
            cellCount = 0; ml = Data.Length; j = ByteL; Cell_Data = new byte[Data.Length, ByteL];
            for (i = 0; i < ml; i++) for (k = 0; k < j; k++) Cell_Data[i, k] = 0;
            // Tabs become spaces so that each takes one cell.
            for (i = 0; i < Data.Length; i++) if (sbData[i] == '\t') sbData[i] = Convert.ToChar(32);
                // Encoding branch chosen by reAcp. Each branch fills one cell per produced
                // character and writes Attribute into byte ByteW.
                switch (reAcp)
                {
                    // Japanese 9320: double-byte Shift-JIS results are turned into a single byte
                    // by PosDisplayTools.toKatakana; single-byte results are copied as is.
                    case 9320: //日本
                        Eng = Encoding.GetEncoding(932);
                        int K4 = 0;
                        while (K4 < Data.Length)
                        {
                            Temp_Eng = Eng.GetBytes(sbData[K4].ToString());
                            if(Temp_Eng.Length > 1)
                                Cell_Data[cellCount, 0] = PosDisplayTools.toKatakana((char)(Temp_Eng[0] * 0x100 + Temp_Eng[1]));
                            else for (j = 0; j < Temp_Eng.Length; j++) Cell_Data[cellCount, j] = Temp_Eng[j];
                            Cell_Data[cellCount, ByteW] = (byte)Attribute;
                            K4++; cellCount++;
                        }
                        break;

                    // 858: characters below 0x80 are their own byte; all others go through
                    // PosDisplayTools.UnicodeToCp858.
                    case 858:
                        int K1 = 0;
                        while (K1 < Data.Length)
                        {
                            char cw = sbData[K1];
                            byte nc = (byte)(cw & 0xFF);
                            Cell_Data[cellCount, 0] = (cw < 0x80) ? nc : PosDisplayTools.UnicodeToCp858(cw);
                            Cell_Data[cellCount, ByteW] = (byte)Attribute;
                            K1++;
                            cellCount++;
                        }
                        break;

                    // 1255: characters above 64256 (0xFB00) are stored as their two UTF-16 bytes.
                    // Other characters take one encoded byte, and a following combining mark is
                    // folded into byte 1 of the same cell, so each folded mark leaves one cell
                    // fewer.
                    case 1255:
                        Eng = Encoding.GetEncoding(acp);
                        int K2 = 0;
                        while(K2 < Data.Length)
                        {
                            char ch = sbData[K2];
                            if(ch > 64256)
                            {
                                Cell_Data[cellCount, 0] = (byte)(ch >> 8);
                                Cell_Data[cellCount, 1] = (byte)(ch & 0xFF);
                            }
                            else
                            {
                                Cell_Data[cellCount, 0] = Eng.GetBytes(sbData[K2].ToString())[0];
                                if (K2 + 1 < Data.Length && PosDisplayTools.CheckCombineWord(sbData[K2 + 1]))
                                    Cell_Data[cellCount, 1] = Eng.GetBytes(sbData[++K2].ToString())[0];
                            }
                            Cell_Data[cellCount, ByteW] = (byte)Attribute;
                            K2++; cellCount++;
                        }
                        break;

                    // 1258: PosDisplayTools.CheckVietnam decides the layout from the low and high
                    // byte. Result 2 stores both UTF-16 bytes, 3 stores 0xEE with the low byte,
                    // and anything else stores one encoded byte.
                    case 1258: //Vietnam
                        Eng = Encoding.GetEncoding(acp);
                        int K3 = 0;
                        while (K3 < Data.Length)
                        {
                            char cv = sbData[K3];
                            byte c1 = (byte)(cv >> 8);
                            byte c2 = (byte)(cv & 0xFF);
                            switch (PosDisplayTools.CheckVietnam(c2, c1))
                            {
                                case 2:
                                    Cell_Data[cellCount, 0] = c1;
                                    Cell_Data[cellCount, 1] = c2;
                                    break;
                                case 3:
                                    Cell_Data[cellCount, 0] = 0xEE;
                                    Cell_Data[cellCount, 1] = c2;
                                    break;
                                default:
                                    Cell_Data[cellCount, 0] = Eng.GetBytes(sbData[K3].ToString())[0];
                                    break;
                            }
                            Cell_Data[cellCount, ByteW] = (byte)Attribute;
                            K3++; cellCount++;
                        }
                        break;

                    // 874 Thai: up to two following combining marks are stacked into bytes 1 and 2
                    // of the base character's cell.
                    case 874://Thailand
                        Eng = Encoding.GetEncoding(acp);
                        int K5 = 0;
                        while (K5 < Data.Length)
                        {
                            Cell_Data[cellCount, 0] = Eng.GetBytes(sbData[K5].ToString())[0];
                            if (K5 + 1 < Data.Length && PosDisplayTools.CheckCombineWord(sbData[K5 + 1]))
                            {
                                Cell_Data[cellCount, 1] = Eng.GetBytes(sbData[++K5].ToString())[0];
                                if (K5 + 1 < Data.Length && PosDisplayTools.CheckCombineWord(sbData[K5 + 1]))
                                    Cell_Data[cellCount, 2] = Eng.GetBytes(sbData[++K5].ToString())[0];
                            }
                            Cell_Data[cellCount, ByteW] = (byte)Attribute;
                            K5++; cellCount++;
                        }
                        break;

                    // 997 Unicode: the UTF-16 code unit is stored low byte first in bytes 0 and 1,
                    // with up to two following combining marks in bytes 2-3 and 4-5. Example: 'A'
                    // gives 41 00.
                    case 997:   //Unicode
                        int K6 = 0;
                        while(K6 < Data.Length)
                        {
                            char cu = sbData[K6];
                            Cell_Data[cellCount, 1] = (byte)(cu >> 8);
                            Cell_Data[cellCount, 0] = (byte)(cu & 0xFF);
                            if (K6 + 1 < Data.Length && PosDisplayTools.CheckCombineWord(sbData[K6 + 1]))
                            {
                                cu = sbData[++K6];
                                Cell_Data[cellCount, 3] = (byte)(cu >> 8);
                                Cell_Data[cellCount, 2] = (byte)(cu & 0xFF);
                                if (K6 + 1 < Data.Length && PosDisplayTools.CheckCombineWord(sbData[K6 + 1]))
                                {
                                    cu = sbData[++K6];
                                    Cell_Data[cellCount, 5] = (byte)(cu >> 8);
                                    Cell_Data[cellCount, 4] = (byte)(cu & 0xFF);
                                }
                            }
                            Cell_Data[cellCount, ByteW] = (byte)Attribute;
                            K6++; cellCount++;
                        }
                        break;

                    // Other code pages: every byte the encoding produces for the character is
                    // copied into the cell.
                    default:    //other language 
                        Eng = Encoding.GetEncoding(acp);
                        int K7 = 0;
                        while(K7 < Data.Length)
                        {
                            Temp_Eng = Eng.GetBytes(sbData[K7].ToString());
                            for (j = 0; j < Temp_Eng.Length; j++) Cell_Data[cellCount, j] = Temp_Eng[j];
                            Cell_Data[cellCount, ByteW] = (byte)Attribute;
                            K7++; cellCount++;
                        }
                        break;
            }

            // iRow is the allocated row count, which is Data.Length even when cellCount is
            // smaller.
            iRow = Cell_Data.GetLength(0);
            iColumn = Cell_Data.GetLength(1);
            Write_Data_O = new List<byte>();
            // BinaryConversion 1 and 2 treat the text as ASCII digits. Only byte 0 of each group
            // is converted; the other bytes and the attribute come from the group's first cell,
            // and cellCount becomes the group count. A trailing incomplete group is dropped.
            if (BinaryConversion != 0)
            {
                switch (BinaryConversion)
                {
                    // Nibble mode: each pair of hex digits forms one byte. Example: the cells '4'
                    // and '1' give 0x41.
                    case 1: // nibble 
                        iRow = Cell_Data.GetLength(0) / 2;  
                        for (i = 0; i < iRow; i++)
                        {
                            for (j = 0; j < iColumn; j++)
                            {
                                if(j == 0)
                                {
                                    Write_Data_O.Add(BinaryConversionNibble(Cell_Data[2 * i, j],
                                        Cell_Data[2 * i + 1, j]));
                                }
                                else 
                                {
                                    Write_Data_O.Add(Cell_Data[2 * i, j]);                                
                                }
                            }
                        }
                        cellCount = iRow;
                        break;
                    // Decimal mode: each triple of digits forms one byte. Example: '0', '6', '5'
                    // gives 65.
                    case 2: // decimal
                        iRow = Cell_Data.GetLength(0) / 3;
                        for (i = 0; i < iRow; i++)
                        {
                            for (j = 0; j < iColumn; j++)
                            {
                                if (j == 0)
                                {
                                    Write_Data_O.Add(
                                        BinaryConversionDecimal(Cell_Data[3 * i, j], Cell_Data[3 * i+1, j], Cell_Data[3 * i+2, j])  
                                        );
                                }
                                else
                                {
                                    Write_Data_O.Add(Cell_Data[3 * i, j]);
                                }
                            }
                    }
                    cellCount = iRow;
                        break;
                }
            }
            else
            {
                for (i = 0; i < iRow; i++)
                {
                    for (j = 0; j < iColumn; j++)
                    {
                        Write_Data_O.Add(Cell_Data[i, j]);
                    }
                }
            }
            // Rebuilds a two-dimensional cell array from the flat list, with a row stride of
            // iColumn (ByteL).
            Write_Array = new byte[iRow, iColumn];
            for (int i1 = 0; i1 < iRow; i1++)
            {
                for (j = 0; j < iColumn; j++)
                {
                    Write_Array[i1, j] = Write_Data_O[i1 * iColumn + j];
                }
            }
            win_row = CSwin[s_Win].Data.GetLength(0);
            win_column = CSwin[s_Win].Data.GetLength(1);
            // Cells are written into the window buffer starting at (Row, Column); the locals iRow,
            // iColumn and iLength are reused as scroll loop counters.
            iLength = 0; iRow = 0; iColumn = 0; LoopIndex = cellCount - 1; spacebar_supplement = false;
            for (i = 0; i < cellCount; i++, Column++)        //看長度
            {
                // Past the last column the text wraps to column 0 of the next row. Past the last
                // row the whole window moves up one row and the bottom row is cleared. Example: 25
                // characters at (1,0) in a 2x20 window fill row 1, shift it up to row 0, then
                // place the last 5 at (1,0) to (1,4).
                if (Column >= win_column)
                {
                    #region 拉下一排當做第一排
                    if (++Row == win_row)
                    {
                        Row--; 
                        //181002 scroll rows for every ordinary characters
                        iLength = 0;
                        while (iLength < Row)
                        {
                            iRow = 0;
                            while (iRow < win_column)
                            {
                                j = 0;
                                for (; j < ByteL; j++)
                                    CSwin[s_Win].Data[iLength, iRow, j] = CSwin[s_Win].Data[iLength + 1, iRow, j];
                                iRow++;
                            }
                            iLength++;
                        }
                        iRow = 0;
                        while (iRow < win_column)
                        {
                            j = 0;
                            for (; j < ByteL; j++)
                                CSwin[s_Win].Data[Row, iRow, j] = ClearByte[j];
                            iRow++;
                        }
                    }
                    #endregion
                    Column = 0; 
                }
                // Records where the first cell lands, plus the hex forms of the second cell's
                // 1-based row and 0-based column, which RefreshDisplay uses on TD650.
                if (i == 0) { this.iRow = Row; this.iColumn = Column; }
                else if (i == 1) { sRow = PosDisplayTools.ToHexS(Row + 1); sColumn = PosDisplayTools.ToHexS(Column); }
                // Wide-cell models: a single-byte cell fills one column. Any other cell takes two
                // columns: a cleared left half carrying only the attribute, and a right half
                // holding the bytes.
                if (bRDevice)
                {
                    if (Write_Array[i, 0] != 0 && Write_Array[i, 1] == 0)
                    {
                        for (j = 0; j < ByteL; j++) CSwin[s_Win].Data[Row, Column, j] = Write_Array[i, j];
                    }
                    else
                    {
                        // A wide cell that would start on the last column is retried through i--,
                        // so the next pass wraps it to the next row.
                        if (++Column == win_column)
                        {
                            i--;
                        }
                        else
                        {
                            // If the first cell overwrites the right half of an older wide
                            // character, that character's left half becomes a space. If the last
                            // cell ends just before an older right half, that half becomes a
                            // space. Either way no half character remains.
                            if (i == 0 && Column > 1 && CSwin[s_Win].Data[Row, Column - 1, 1] != 0)
                            {
                                CSwin[s_Win].Data[Row, Column - 2, 0] = 0x20;
                            }
                            else if (i == LoopIndex && Column < win_column - 1 && CSwin[s_Win].Data[Row, Column + 1, 1] != 0)
                            {
                                CSwin[s_Win].Data[Row, Column + 1, 0] = 0x20;
                                CSwin[s_Win].Data[Row, Column + 1, 1] = 0x00;
                            }

                            CSwin[s_Win].Data[Row, Column - 1, 0] = 0;
                            CSwin[s_Win].Data[Row, Column - 1, 1] = 0;

                            CSwin[s_Win].Data[Row, Column - 1, ByteW] =
                                Write_Array[i, ByteW];
                            CSwin[s_Win].Data[Row, Column, 0] =
                                Write_Array[i, 0];
                            CSwin[s_Win].Data[Row, Column, 1] =
                                Write_Array[i, 1];
                            CSwin[s_Win].Data[Row, Column, ByteW] =
                                Write_Array[i, ByteW];
                        }
                    }
                }
                else if ((strDeviceModel == "LD220" || strDeviceModel == "LCM220")
                    && (acp == 1255 || acp == 862)
                    && Write_Array[i, 1] != 0)
                {
                    for (j = 0; j < ByteL; j++)
                        CSwin[s_Win].Data[Row, Column, j] = Write_Array[i, j];

                    if (spacebar_supplement)
                    {
                        spacebar_supplement = false;
                        CSwin[s_Win].Data[Row, Column, 0] = CSwin[s_Win].Data[Row, Column, 1];
                        CSwin[s_Win].Data[Row, Column, 1] = 0;
                    }
                    else
                    {
                        i--;
                        spacebar_supplement = true;
                        CSwin[s_Win].Data[Row, Column, 1] = 0;
                    }
                }
                else
                {
                    for (j = 0; j < ByteL; j++)
                        CSwin[s_Win].Data[Row, Column, j] = Write_Array[i, j];
                }
            }
            // The window cursor is left after the last cell. Its column may equal the window
            // width, so the next DisplayText wraps first.
            CSwin[s_Win].CursorRow = Row; CSwin[s_Win].CursorColumn = Column; 
            RefreshWindow(s_Win);
            // Attributes 1 and 3 blink, and OutByteArray treats values above 1 as reverse video.
            // Blinking starts the 20 ms timer if none exists; setting BlinkNext to now makes the
            // first tick toggle at once.
            if (Attribute == 1 || Attribute == 3)
            {
                BlinkRun = true;
                function = "TimerRunning";
                BlinkNext = DateTime.Now;
                bDoTimer = TimerRunning = true;
                if (LoopTimer == null)
                {
                    bDoTimer = TimerRunning = true;
                    LoopTimer = new System.Timers.Timer();
                    LoopTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerRun);
                    LoopTimer.Interval = 20; LoopTimer.AutoReset = LoopTimer.Enabled = true;
                }
            }
            return ResultCode = ResultCodeExtended = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int DisplayText(string Data, int Attribute)
        /// <summary>
        /// The DisplayText method shows the input text beginning at the current row and column location.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Attribute"></param>
        /// <returns></returns>
        public int DisplayText(string Data, int Attribute)
        {
            // Continues at the current window's cursor, which DisplayTextAt leaves after its last
            // cell.
            return DisplayTextAt(CSwin[CurrentWindow].CursorRow, CSwin[CurrentWindow].CursorColumn, Data, Attribute);
        }
        #endregion
        #region public int ScrollText(int Direction, int Units)
        /// <summary>
        /// The ScrollText method moves the currently displayed data by the specified amount in the specified direction.
        /// </summary>
        /// <param name="Direction"></param>
        /// <param name="Units"></param>
        /// <returns></returns>
        public int ScrollText(int Direction, int Units)
        {
            function = "ScrollText";
            if (!Claimed) return ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
            if (!DeviceEnabled) return ResultCode = (int)Constant.OposResults.OPOS_E_DISABLED;
            int cWin = CurrentWindow;
            if (!((CSwin[cWin].MarqueeType == 0) || (CSwin[cWin].MarqueeType == 5)))
            {
                ResultCodeExtended = 10401;
                return ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;
            }
            // Directions outside 1 to 4 do nothing but still report success; valid ones refresh
            // the window and send it.
            if (Direction > 0 && Direction < 5) ScrollText_Win(CurrentWindow, Direction, Units, bOut:true);
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int ClearText()
        /// <summary>
        /// The ClearText method removes all data in the device display window or video
        /// memory and resets the column and row to 0, 0 (upper-left corner).
        /// </summary>
        /// <returns></returns>
        public int ClearText()
        {
            function = "ClearText";
            if (!Claimed) return ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
            if (!DeviceEnabled) return ResultCode = (int)Constant.OposResults.OPOS_E_DISABLED;

            if (CSwin[CurrentWindow].MarqueeType != 5 && CSwin[CurrentWindow].MarqueeType != 0)
            {
                ResultCodeExtended = 10501;
                return ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;
            }
            // Clears the whole window buffer, not just the viewport, and homes the window cursor.
            for (int i = 0; i < CSwin[CurrentWindow].Rows; i++)
            {
                for (int j = 0; j < CSwin[CurrentWindow].Columns; j++)
                {
                    for(int z = 0; z < ByteL; z++)
                        CSwin[CurrentWindow].Data[i, j, z] = ClearByte[z];
                }
            }
            CSwin[CurrentWindow].CursorColumn = CSwin[CurrentWindow].CursorRow = 0;
            // A full-screen window is cleared with one device command. The frame is rebuilt and
            // copied into Last_Display_Data so later diffs start from blank, and the command is
            // sent under myLock so no tick interleaves. Smaller windows are redrawn normally.
            if (CurrentWindow == 0 || (CSwin[CurrentWindow].Rows == DeviceRows && CSwin[CurrentWindow].Columns == DeviceColumns))
            {
                lock (myLock)
                {
                    RefreshWindow_(CurrentWindow);
                    Buffer.BlockCopy(Temp_Display_Data, 0, Last_Display_Data, 0, Last_Display_Data.Length);
                    serial.SendData(PosDisplayTools.ToByteArray("0C"), false);
                }
            }
            else RefreshWindow(CurrentWindow);
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #endregion
        #region public void SetPropertyNumber(int PropIndex, int Number)
        /// <summary>
        /// Sets the value of a numeric property.
        /// 設置屬性值(數值型態)
        /// </summary>
        /// <param name="PropIndex"></param>
        /// <param name="Number"></param>
        public void SetPropertyNumber(int PropIndex, int Number)
        {
            // Every exception is swallowed, so a failing case, such as an out-of-range window
            // index, stops silently. Most cases leave ResultCode untouched.
            try
            {
                int i, j;
                switch (PropIndex)
                {
                    #region [無需通知設備]
                    case (int)Constant.PropertyNumber.PowerNotify:
                        PowerNotify = Number;
                        break;
                    // A blink rate below 100 ms is raised to 100.
                    case (int)Constant.PropertyNumber.BlinkRate:
                        if(Number < 100) Number = 100;
                        BlinkRate = Number;
                        break;
                    case (int)Constant.PropertyNumber.FreezeEvents:
                        FreezeEvents = (Number != 0);
                        break;
                    case (int)Constant.PropertyNumber.BinaryConversion:
                        BinaryConversion = Number;
                        break;
                    case (int)Constant.PropertyNumber.MapCharacterSet:
                        MapCharacterSet = (Number != 0);
                        break;
                    // The unit wait has a floor of 600 ms on LCM220 and LCM960 and 100 ms
                    // elsewhere. The value is stored both on the current window and globally.
                    case (int)Constant.PropertyNumber.MarqueeUnitWait:
                        if(Number < 600 && (strDeviceModel =="LCM220" || strDeviceModel == "LCM960"))
                            Number = 600;
                        if (Number < 100) Number = 100;
                        CSwin[CurrentWindow].MarqueeUnitWait = MarqueeUnitWait = Number;
                        break;
                    case (int)Constant.PropertyNumber.MarqueeRepeatWait:
                        if (Number < 100) Number = 100;
                        CSwin[CurrentWindow].MarqueeRepeatWait = MarqueeRepeatWait = Number;
                        break;
                    #endregion
                    #region [需通知設備]
                    // Only CursorOff and CursorBlink send a command; any other type is ignored and
                    // CursorType keeps its old value.
                    case (int)Constant.PropertyNumber.CursorType:
                        #region "游標"
                        if (Number == CursorType) break;
                        if (Number == (int)Constant.CursorType.CursorOff && CursorType != Number)
                        {
                            serial.SendData(CMD.Cursor_Off, false);
                            CursorType = Number;
                        }
                        else if (Number == (int)Constant.CursorType.CursorBlink)
                        {
                            serial.SendData(CMD.Cursor_On, false);
                            CursorType = Number;
                        }
                        #endregion
                        break;
                    // An unchanged CharacterSet returns at once. Without key firmware, leaving
                    // 1255 or 1256 resets the device, and leaving 932 on LD960 before version
                    // 236000 sends a mode command.
                    case (int)Constant.PropertyNumber.CharacterSet:
                        #region "CharacterSet"
                        if (CharacterSet == Number) break;
                        if (KeyFirmware);  //USB直通型
                        else if((CharacterSet == 1255 || CharacterSet == 1256) && Number != 1255 && Number != 1256)
                            serial.SendData(CMD.Reset, false);
                        else if (CharacterSet == 932 && strDeviceModel == "LD960" && DeviceServiceVersion < 236000)
                            serial.SendData(PosDisplayTools.ToByteArray("1C4300"), false);    //英文直行
                        #region "取得CharacterSet"
                        // 0 selects the first list entry. The encoding acp follows only when
                        // MapCharacterSet is on; otherwise CharacterSet changes while text keeps
                        // its encoding.
                        CharacterSet = Number == 0 ? CodepageMap[0] : Number;
                        acp = MapCharacterSet ? CharacterSet : acp;
                        try
                        {
                            if (acp == 9320) Encoding.GetEncoding(932);
                            else Encoding.GetEncoding(acp);
                        }
                        catch { acp = 437; }
                        bR2L_Out = (acp == 1256 || acp == 1255 || acp == 720 || acp == 864 || acp == 862);
                        reAcp = KeyFirmware && (strDeviceModel == "LD960" || strDeviceModel == "LCM960" || strDeviceModel == "TD620") ? 997 : acp;
                        bUnicode = reAcp == 997;

                        #endregion
                        // 932 on LD960 before version 236000 is selected by a separate mode
                        // command instead of a code page command.
                        if (!KeyFirmware && Number == 932 && strDeviceModel == "LD960" && DeviceServiceVersion < 236000)
                        {
                            serial.SendData(PosDisplayTools.ToByteArray("1C4301"), false);   //日本 橫向
                            break;
                        }
                        // Finds the command byte of the first entry matching acp; with no match,
                        // byte 0 is sent.
                        int iCS = 0;
                        for (int slen = 0; slen < CodepageMap.Length; slen++)
                        {
                            if (acp == CodepageMap[slen])
                            {
                                iCS = CommandMap[slen];
                                break;
                            }
                        }
                        byte[] sendCmd = CMD.TempCodepage;
                        // On LM300, LD380 and TD650 the CJK code pages use fixed selector bytes
                        // 0xF1 to 0xF4 instead of a list entry.
                        if (strDeviceModel == "LM300" || strDeviceModel == "LD380" || strDeviceModel == "TD650")
                        {
                            if (acp == 932) sendCmd[2] = 0xF4;
                            else if (acp == 950) sendCmd[2] = 0xF1;
                            else if (acp == 936) sendCmd[2] = 0xF2;
                            else if (acp == 949) sendCmd[2] = 0xF3;
                            else sendCmd[2] = (byte)iCS;
                        }
                        else sendCmd[2] = (byte)iCS;
                        serial.SendData(sendCmd, false);

                        // The inter-character setting is sent after every code page change, with
                        // byte 2 set to 8 for the Japanese pages.
                        byte[] interchar = CMD.TempInterChar;
                        if (acp == 932 || acp == 9320)
                        {
                            interchar[2] = 8;
                        }
                        serial.SendData(interchar, false);
                        #endregion
                        break;
                    // Sets ResultCode and returns. Enabling requires a claim; otherwise NOTCLAIMED
                    // is stored.
                    case (int)Constant.PropertyNumber.DeviceEnabled:
                        if (!Claimed) ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
                        else
                        {
                            DeviceEnabled = Number != 0;
                            ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
                        }
                        return;
                    // A free slot is ignored. Otherwise the window's properties are copied into
                    // the global ones that are reported and used later.
                    case (int)Constant.PropertyNumber.CurrentWindow:
                        #region "CurrentWindow"
                        if (CSwin_arr[Number] == -1)
                        {
                            break;
                        }
                        CurrentWindow = Number; Rows = CSwin[CurrentWindow].Rows; Columns = CSwin[CurrentWindow].Columns;
                        CursorRow = CSwin[CurrentWindow].CursorRow; CursorColumn = CSwin[CurrentWindow].CursorColumn;
                        InterCharacterWait = CSwin[CurrentWindow].InterCharacterWait;
                        MarqueeFormat = CSwin[CurrentWindow].MarqueeFormat;
                        MarqueeRepeatWait = CSwin[CurrentWindow].MarqueeRepeatWait;
                        MarqueeType = CSwin[CurrentWindow].MarqueeType;
                        MarqueeUnitWait = CSwin[CurrentWindow].MarqueeUnitWait;
                        #endregion
                        break;
                    // Vertical marquees (1, 2) need a window taller than its viewport, and
                    // horizontal ones (3, 4) a window wider than it; otherwise ILLEGAL with 10601.
                    // Example: a 1x40 window in a 1x10 viewport accepts 3 or 4 but not 1.
                    case (int)Constant.PropertyNumber.MarqueeType:
                        #region "MarqueeType"
                        i = CurrentWindow;
                        if (((Number == 1 || Number == 2) && CSwin[i].Rows == CSwin[i].ViewportHeight)
                            || ((Number == 3 || Number == 4) && CSwin[i].Columns == CSwin[i].ViewportWidth))
                        {
                            ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;
                            ResultCodeExtended = 10601; 
                            break;
                        }
                        // Leaving type 5 redraws the window. Entering 0 or 5 resets the scroll
                        // offsets so the window shows from its origin, then redraws it fully.
                        if(CSwin[i].MarqueeType == 5 && Number != 5)
                        {
                            RefreshWindow(i);
                        }
                        else if ((CSwin[i].MarqueeType != 5 && Number == 5) 
                                   || (CSwin[i].MarqueeType != 0 && Number == 0))
                        {
                            CSwin[i].Scroll[0] = CSwin[i].Scroll[1] = 0;
                            // Ending a right-to-left Unicode horizontal marquee sends a command
                            // chosen by whether the viewport is on row 0.
                            if(bUnicode && bR2L_Out && (CSwin[i].MarqueeType==3 || CSwin[i].MarqueeType==4))
                            {
                                if (CSwin[i].ViewportRow == 0)
                                    serial.SendData(PosDisplayTools.ToByteArray("0B18"), false);
                                else serial.SendData(PosDisplayTools.ToByteArray("1F24020118"), false);
                            }
                            CSwin[i].MarqueeType = Number;
                            ReWinShow = true;
                            RefreshWindow(i);
                        }
                        if (Number <= 5 && Number >= 0)
                        {
                            CSwin[i].MarqueeType = MarqueeType = Number;
                            // Unicode horizontal marquee: a viewport starting at window 0's column
                            // is scrolled by the device itself through UnicodeOneLineScroll.
                            // Elsewhere, Unicode spaces (20 00) in the buffer become 00 30, the
                            // code unit 0x3000 in the same low-byte-first layout.
                            if (bUnicode && (Number == 3 || Number == 4))
                            {
                                if (CSwin[i].ViewportColumn == CSwin[0].ViewportColumn)
                                {
                                    UnicodeOneLineScroll();
                                    break;  //do UnicodeOneLineScroll() only
                                }
                                byte[] s = { 0x20, 0x00 }; //Space for Unicode
                                for (int l = 0; l < CSwin[i].Rows; l++)
                                    for (j = 0; j < CSwin[i].Columns; j++) 
                                        if (CSwin[i].Data[l, j, 0] == s[0] && CSwin[i].Data[l, j, 1] == s[1])
                                        { CSwin[i].Data[l, j, 0] = 0x00; CSwin[i].Data[l, j, 1] = 0x30; }
                            }
                        }
                        // The next tick moves the marquee at once.
                        CSwin[i].MarqueeTimeNext = DateTime.Now;

                        // Types 1 to 4 need the timer, so one is created at 20 ms if none exists.
                        // TimerRun passes the marquee type to ScrollText_Win as the direction.
                        if (MarqueeType != 5 && MarqueeType != 0)
                        {
                            bDoTimer = TimerRunning = true;
                            if (LoopTimer == null)
                            {
                                LoopTimer = new System.Timers.Timer();
                                LoopTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerRun);
                                LoopTimer.Interval = 20; LoopTimer.AutoReset = LoopTimer.Enabled = true;
                            }
                        }
                        ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
                        #endregion
                        break;
                    // The caller's ScreenMode value is 1-based, and values below 1 become 0. The
                    // command is sent only when the mode is present in ScreenModeArray.
                    case (int)Constant.PropertyNumber.ScreenMode:
                        #region "改變螢幕的資料--Create"
                        Number = Number < 1 ? 0 : Number - 1;
                        CMD.SetScreenMode[4] = (byte)Number;
                        
                        for(i = 0; i< ScreenModeArray.GetLength(0); i++)
                            if (ScreenModeArray[i, 0] == Number)
                            {
                                serial.SendData(CMD.SetScreenMode, false);
                                ScreenMode = Number;
                                break;
                            }
                        //"reset" only for TD650
                        if (strDeviceModel == "TD650") serial.SendData(CMD.Reset_R, false);
                        // Every extra window is destroyed, and DestroyWindow makes window 0
                        // current each time. Geometry then comes from the mode's row, and the
                        // buffers and window 0 are rebuilt. A 2x10 mode is handled as 2x20.
                        for (j = 1; j < CSwin_arr.Length; j++)
                            if (CSwin_arr[j] != -1)
                            {
                                CurrentWindow = j;
                                DestroyWindow();
                            }
                        Rows = DeviceRows = ScreenModeArray[i, 1];
                        Columns = DeviceColumns = ScreenModeArray[i, 2];
                        if(Rows==2 && Columns == 10)
                        {
                            Rows = DeviceRows = 2; Columns = DeviceColumns = 20;
                        }
                        IniWin();
                        #endregion
                        break;
                        #endregion
                }
            }
            catch
            { ;}
        }
        #endregion
        #region public int GetPropertyNumber(int PropIndex)
        /// <summary>
        /// Indicates the value of a numeric property.
        /// </summary>
        /// <param name="PropIndex"></param>
        /// <returns></returns>
        public int GetPropertyNumber(int PropIndex)
        {
            // Window-related values come from the current window's record; unknown indices return
            // 0.
            switch (PropIndex)
            {
                #region 值
                case (int)Constant.PropertyNumber.Protection:
                    return Protection;
                case (int)Constant.PropertyNumber.BinaryConversion:
                    return BinaryConversion;
                case (int)Constant.PropertyNumber.CapPowerReporting:
                    return CapPowerReporting;
                case (int)Constant.PropertyNumber.PowerNotify:
                    return PowerNotify;
                case (int)Constant.PropertyNumber.PowerState:
                    return PowerState;
                case (int)Constant.PropertyNumber.ResultCode:
                    return ResultCode;
                case (int)Constant.PropertyNumber.ResultCodeExtended:
                    return ResultCodeExtended;
                case (int)Constant.PropertyNumber.ServiceObjectVersion:
                    return ServiceObjectVersion;
                case (int)Constant.PropertyNumber.State:
                    return State;
                case (int)Constant.PropertyNumber.CapStatisticsReporting:
                    return PosDisplayTools.ToInt(CapStatisticsReporting);
                case (int)Constant.PropertyNumber.BlinkRate:
                    return BlinkRate;
                case (int)Constant.PropertyNumber.CapBlink:
                    return CapBlink;
                case (int)Constant.PropertyNumber.CapCharacterSet:
                    return CapCharacterSet;
                case (int)Constant.PropertyNumber.CapCursorType:
                    return CapCursorType;
                case (int)Constant.PropertyNumber.CapReadback:
                    return CapReadBack;
                case (int)Constant.PropertyNumber.CapReverse:
                    return CapReverse;
                case (int)Constant.PropertyNumber.CharacterSet:
                    return CharacterSet;
                case (int)Constant.PropertyNumber.Columns:
                    return CSwin[CurrentWindow].Columns;
                case (int)Constant.PropertyNumber.CurrentWindow:     
                    return CurrentWindow;
                case (int)Constant.PropertyNumber.CursorColumn:
                    return CSwin[CurrentWindow].CursorColumn;
                case (int)Constant.PropertyNumber.CursorRow:
                    return CSwin[CurrentWindow].CursorRow;
                case (int)Constant.PropertyNumber.CursorType:
                    return CursorType;
                case (int)Constant.PropertyNumber.DeviceBrightness:
                    return DeviceBrightness;
                case (int)Constant.PropertyNumber.DeviceColumns:
                    return DeviceColumns;
                // DeviceDescriptors reports the firmware version read at claim time.
                case (int)Constant.PropertyNumber.DeviceDescriptors:
                    return DeviceDescriptors = DeviceServiceVersion;
                case (int)Constant.PropertyNumber.DeviceRows:
                    return DeviceRows;
                case (int)Constant.PropertyNumber.DeviceWindows:
                    return DeviceWindows;
                case (int)Constant.PropertyNumber.GlyphHeight:
                    return GlyphHeight;
                case (int)Constant.PropertyNumber.GlyphWidth:
                    return GlyphWidth;
                case (int)Constant.PropertyNumber.InterCharacterWait:
                    return CSwin[CurrentWindow].InterCharacterWait;
                case (int)Constant.PropertyNumber.MarqueeFormat:
                    return CSwin[CurrentWindow].MarqueeFormat;
                case (int)Constant.PropertyNumber.MarqueeRepeatWait:
                    return CSwin[CurrentWindow].MarqueeRepeatWait;
                case (int)Constant.PropertyNumber.MarqueeType:
                    return CSwin[CurrentWindow].MarqueeType;
                case (int)Constant.PropertyNumber.MarqueeUnitWait:
                    return CSwin[CurrentWindow].MarqueeUnitWait;
                case (int)Constant.PropertyNumber.MaximumX:
                    return MaximumX;
                case (int)Constant.PropertyNumber.MaximumY:
                    return MaximumY;
                case (int)Constant.PropertyNumber.Rows:
                    return CSwin[CurrentWindow].Rows;
                case (int)Constant.PropertyNumber.ScreenMode:
                    return ScreenMode;
                case (int)Constant.PropertyNumber.Claimed:
                    return PosDisplayTools.ToInt(Claimed);
                case (int)Constant.PropertyNumber.DeviceEnabled:// 3
                    return PosDisplayTools.ToInt(DeviceEnabled);
                case (int)Constant.PropertyNumber.FreezeEvents:// 4
                    return PosDisplayTools.ToInt(FreezeEvents);
                case (int)Constant.PropertyNumber.CapBlinkRate:
                    return PosDisplayTools.ToInt(CapBlinkRate);
                case (int)Constant.PropertyNumber.CapBrightness:
                    return PosDisplayTools.ToInt(CapBrightness);
                case (int)Constant.PropertyNumber.CapCustomGlyph:
                    return PosDisplayTools.ToInt(CapCustomGlyph);
                case (int)Constant.PropertyNumber.CapDescriptors:
                    return PosDisplayTools.ToInt(CapDescriptors);
                case (int)Constant.PropertyNumber.CapHMarquee:
                    return PosDisplayTools.ToInt(CapHMarquee);
                case (int)Constant.PropertyNumber.CapICharWait:
                    return PosDisplayTools.ToInt(CapICharWait);
                case (int)Constant.PropertyNumber.CapVMarquee:
                    return PosDisplayTools.ToInt(CapVMarquee);
                case (int)Constant.PropertyNumber.CursorUpdate:
                    return PosDisplayTools.ToInt(CursorUpdate);
                    #endregion
            }
            return 0;
        }
        #endregion
        #region public string GetPropertyString(int PropIndex)
        /// <summary>
        /// Indicates the value of a string property.
        /// 獲得字串型別的屬性值
        /// </summary>
        /// <param name="PropIndex"></param>
        /// <returns></returns>
        public string GetPropertyString(int PropIndex)
        {
            switch (PropIndex)
            {
                case (int)Constant.PropertyString.ProtectionS:
                    return ProtectionS;
                case (int)Constant.PropertyString.CheckHealthText:
                    return CheckHealthText;
                case (int)Constant.PropertyString.DeviceDescription:
                    return DeviceDescription;
                case (int)Constant.PropertyString.DeviceName:
                    return DeviceName;
                case (int)Constant.PropertyString.ServiceObjectDescription:
                    return ServiceObjectDescription;
                case (int)Constant.PropertyString.CharacterSetList: 
                    // Alternates on every read: the first read returns the code page numbers, the
                    // next the names, and so on. Example: two reads in a row return CharSetL2,
                    // then CharSetL1.
                    return (getCSLTimes = !getCSLTimes) ? CharSetL2: CharSetL1;
                case (int)Constant.PropertyString.CustomGlyphList:
                    return CustomGlyphList;
                case (int)Constant.PropertyString.ScreenModeList:
                    return ScreenModeList;
            }
            // Unknown indices return the string "0".
            return "0";
        }
        #endregion
        #region "Window operation"
        #region public int CreateWindow(int ViewportRow, int ViewportColumn, int ViewportHeight, int ViewportWidth, int WindowHeight, int WindowWidth)
        /// <summary>
        /// The CreateWindow method defines the viewport and resolution (window height and width) of the viewport in the device display window or video memory.
        /// </summary>
        /// <param name="ViewportRow"></param>
        /// <param name="ViewportColumn"></param>
        /// <param name="ViewportHeight"></param>
        /// <param name="ViewportWidth"></param>
        /// <param name="WindowHeight"></param>
        /// <param name="WindowWidth"></param>
        /// <returns></returns>
        public int CreateWindow(int ViewportRow, int ViewportColumn, int ViewportHeight, int ViewportWidth, int WindowHeight, int WindowWidth)
        {
            if (!Claimed) return ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
            if (!DeviceEnabled) return ResultCode = (int)Constant.OposResults.OPOS_E_DISABLED;

            // The viewport must fit on window 0 and inside the window. The window may be larger in
            // only one direction, which is the marquee axis. No free slot from 1 to 19 also fails.
            if ((ViewportRow + ViewportHeight > CSwin[0].Rows || ViewportColumn + ViewportWidth > CSwin[0].Columns
                || ViewportHeight > WindowHeight || ViewportWidth > WindowWidth)
                || ((WindowHeight > ViewportHeight) && (WindowWidth > ViewportWidth)) || Array.IndexOf(CSwin_arr, -1) < 0)
            {
                return  ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;
            }
            // Takes the first free slot from 1 on; the check above guarantees one exists. The new
            // window becomes current.
            CurrentWindow = 1;
            for (; CurrentWindow < CSwin_arr.Length; CurrentWindow++)
            {
                if (CSwin_arr[CurrentWindow] == -1)
                {
                    CSwin_arr[CurrentWindow] = CurrentWindow;
                    break;
                }
            }
            // nWindow is the highest slot ever used. TimerRun, the resume handler and
            // RefreshWindow loop or check up to it, and it never decreases.
            nWindow = nWindow < CurrentWindow ? CurrentWindow : nWindow;
            // The viewport is placed on window 0's grid, and marquee settings start at type 0 with
            // 500 ms waits. Example: (0, 0, 1, 10, 1, 40) gives a one-row, 40-column window shown
            // 10 columns at a time.
            iCSWINDOW(ref CSwin[CurrentWindow], ViewportRow, ViewportColumn, ViewportHeight, ViewportWidth, WindowHeight, WindowWidth);
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int DestroyWindow()
        /// <summary>
        /// The DestroyWindow methodremoves an existing current window definition.
        /// </summary>
        /// <returns></returns>
        public int DestroyWindow()
        {
            function = "DestroyWindow";
            if (!Claimed) return ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
            if (!DeviceEnabled) return ResultCode = (int)Constant.OposResults.OPOS_E_DISABLED;
            // Window 0 cannot be destroyed.
            if (CurrentWindow == 0) return ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;

            // Frees the slot and drops its buffers, then makes window 0 current through
            // SetPropertyNumber so the global properties follow.
            CSwin_arr[CurrentWindow] = -1;
            CSwin[CurrentWindow].BorderScroll = CSwin[CurrentWindow].IniScroll = CSwin[CurrentWindow].Scroll = null;
            CSwin[CurrentWindow].Data = null;
            SetPropertyNumber((int)Constant.PropertyNumber.CurrentWindow, 0);
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int RefreshWindow(int Window)
        /// <summary>
        /// The RefreshWindow method displays the contents of the specified device window or video memory in the viewable area. This overwrites anything that was previously displayed in the viewable area.
        /// </summary>
        /// <param name="Window"></param>
        /// <returns></returns>
        public int RefreshWindow(int Window)
        {
            function = "RefreshWindow";
            if (!Claimed) return ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
            if (!DeviceEnabled) return ResultCode = (int)Constant.OposResults.OPOS_E_DISABLED;
            // Window is only range-checked against nWindow; the current window is the one that
            // gets composed and sent.
            if (Window > nWindow) return ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;
            // Composing and sending happen under myLock, so a timer tick cannot send a half-built
            // frame.
            lock (myLock) { RefreshWindow_(CurrentWindow); RefreshDisplay(Temp_Display_Data); }
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #endregion
        #region public int UpdateFirmware(string FirmwareFileName)
        /// <summary>
        /// The UpdateFirmware method updates the device your application is using to a newer firmware version. To use this method you need to get the latest firmware for your device.
        /// </summary>
        /// <param name="FirmwareFileName"></param>
        /// <returns></returns>
        public int UpdateFirmware(string FirmwareFileName)
        {
            if (!Claimed) return ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
            if (!DeviceEnabled) return ResultCode = (int)Constant.OposResults.OPOS_E_DISABLED;
            if (!System.IO.File.Exists(FirmwareFileName)) return ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;

            // The whole image is read into memory; the flash routines index it at fixed offsets.
            FileStream fs = new FileStream(FirmwareFileName, FileMode.Open);
            byte[] D = new byte[fs.Length];
            fs.Read(D, 0, D.Length); fs.Close();
            // deviceFW is Complex_2015 for key firmware, which flashes directly, and
            // LD960_Before2015 for older firmware. fileFW reads the version stored at a fixed
            // offset of the image. An old device receiving a new image first jumps to the newer
            // bootloader.
            bool bV = true; int deviceFW = KeyFirmware ? FWVer.Complex_2015 : FWVer.LD960_Before2015;
            byte[] ver = new byte[10];
            int fileFW = FWVer.Complex_2015;
            if (strDeviceModel == "LD960")
            {
                // LD960: the 10 bytes at offset 0xE5EC hold the image's version, and a value above
                // 100 marks an old-format image.
                for (int i = 0; i < 10; i++) ver[i] = D[0xE5EC + i];
                fileFW = PosDisplayTools.ToInt(ver) > 100 ? FWVer.LD960_Before2015 : FWVer.Complex_2015;
                if (deviceFW == FWVer.Complex_2015) bV = UpdateLD960(D);
                else if (deviceFW == FWVer.LD960_Before2015 && fileFW == FWVer.Complex_2015)
                {
                    bV = JumpToLD960_V3();
                    if (bV)
                    {
                        Thread.Sleep(1500);
                        bV = UpdateLD960(D);
                    }
                }
                else if (deviceFW == FWVer.LD960_Before2015) bV = UpdateLD960_V2(D);
                // After a new-format flash the port is reopened after 5 s and the vendor id is
                // queried. If the reply contains neither accepted id, the USB descriptors are
                // rewritten through Down_advSet. Example: sVidPid 03f0_3524 becomes the fields
                // 03F0 and 3524.
                if (bV && fileFW == FWVer.Complex_2015)  //LD960 v3.1 復歸有問題
                {
                    serial.Close();
                    Thread.Sleep(5000);
                    serial.Open(sPort, nBaud);
                    serial.SendData(CMD.GetVID, false);
                    serial.CheckComPortBuffSize(1, 2000);
                    string sREG = System.Text.Encoding.ASCII.GetString(serial.TransferComplete(0, 999)).ToUpper();
                    if (!sREG.Contains("03F0") && !sREG.Contains("067B"))
                    {
                        string sADV = sVidPid.ToUpper().Replace("_", "@@@") + "@@@"
                            + "DORDELIN POS VFD" + "@@@"
                            + strDeviceModel + "@@@"
                            + "0000-0000-0000-0000";
                        Down_advSet(sADV);
                    }
                }
            }
            else if (strDeviceModel == "LCM960")
            {
                bool bD = false;
                bV = UpdateLCM960(D);
                // LCM960: finds PID in the first half of the image, then the first run of three
                // ASCII digits 8 to 79 bytes after it; ten bytes from there form the version. A
                // version from 15801 to 116999 marks a new-format image.
                for (int i = 0; i < D.Length/2; i++)
                {
                    if (D[i] == 'P' && D[i + 1] == 'I' && D[i + 2] == 'D')
                    {
                        for (int j = 8; j < 80; j++)
                        {
                            if ((D[i + j] >= 48 && D[i + j] <= 57)
                                && (D[i + j + 1] >= 48 && D[i + j + 1] <= 57)
                                && (D[i + j + 2] >= 48 && D[i + j + 2] <= 57))
                            {
                                for (int k = 0; k < 10; k++) ver[k] = D[i + j + k];
                                bD = true;
                                break;
                            }
                        }
                    }
                    if (bD) break;
                }
                fileFW = FWVer.LM960_Before2015;int verIN = PosDisplayTools.ToInt(ver);
                if ((verIN > 15800 && verIN < 117000)
                    ) fileFW = FWVer.Complex_2015;
                if (bV && fileFW == FWVer.Complex_2015)
                {
                    serial.Close();
                    Thread.Sleep(5000);
                    serial.Open(sPort, nBaud);
                    serial.SendData(CMD.GetVID, false);
                    serial.CheckComPortBuffSize(1, 2000);
                    string sREG = System.Text.Encoding.ASCII.GetString(serial.TransferComplete(0, 999)).ToUpper();
                    if (!sREG.Contains("03F0") && !sREG.Contains("067B"))
                    {
                        string sADV = sVidPid.ToUpper().Replace("_", "@@@") + "@@@"
                            + "DORDELIN POS LCM" + "@@@"
                            + strDeviceModel + "@@@"
                            + "0000-0000-0000-0000";
                        Down_advSet(sADV);
                    }
                }
            }
            else
                bV = UpdateLD220(D);
            // A failed update is reported as FAILURE.
            D = null; GC.Collect();
            Application.DoEvents();
            // ResultCodeExtended is cleared whatever the outcome.
            ResultCodeExtended = 0;
            return ResultCode = (int)(bV ? Constant.OposResults.OPOS_SUCCESS : Constant.OposResults.OPOS_E_FAILURE);
        }
        #endregion
        #region public int DisplayBitmap(string FileName, int Width, int AlignmentX, int AlignmentY) 
        /// <summary>
        /// The DisplayBitmap method displays bitmaps to the device display (POS Advanced Display ONLY).
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="Width"></param>
        /// <param name="AlignmentX"></param>
        /// <param name="AlignmentY"></param>
        /// <returns></returns>
        public int DisplayBitmap(string FileName, int Width, int AlignmentX, int AlignmentY)
        {
            if (!Claimed) return ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
            if (!DeviceEnabled) return ResultCode = (int)Constant.OposResults.OPOS_E_DISABLED;
            // The current text window is cleared first. ClearText returns ILLEGAL on a marquee
            // window, and the bitmap is drawn anyway.
            ClearText();
            // Loading from the file throws to the caller when the file cannot be read as an image.
            Bitmap O = new Bitmap(FileName);
            if (strDeviceModel == "TD650")
            {
                // TD650: the image is scaled to 480x120 without keeping its aspect ratio, and each
                // pixel is packed into RGB565, low byte first in dReD. Example: opaque red
                // 0xFFFF0000 becomes 0xF800.
                Bitmap F = O; O = new Bitmap(F, 480, 120); F.Dispose();
                BitmapData SD = O.LockBits(new Rectangle(0, 0, O.Width, O.Height),
                    ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                byte[] dReD = new byte[O.Height * O.Width * 2];
                byte[] send_2 = new byte[960];
                byte[] bRead = new byte[1];
                //copy values from bitmap to byte[], packed to RGB565 here since Mono's GDI+ cannot lock 16-bit formats
                int[] argb = new int[O.Height * O.Width];
                Marshal.Copy(SD.Scan0, argb, 0, argb.Length);
                for (int p = 0; p < argb.Length; p++)
                {
                    int c565 = (argb[p] >> 8 & 0xF800) | (argb[p] >> 5 & 0x07E0) | (argb[p] >> 3 & 0x1F);
                    dReD[2 * p] = (byte)c565;
                    dReD[2 * p + 1] = (byte)(c565 >> 8);
                }
                O.UnlockBits(SD);
                // The baud list reply supplies the packet size (the byte after 0x0A) and, in byte
                // 0, the value restored afterwards. The display then switches to 115200 for the
                // transfer.
                serial.SendData(CMD.GetBaudRatelist, false);
                byte[] ImmBaud_TD650 = serial.TransferComplete(0, 999);
                int BaudRate_1 = ImmBaud_TD650[0];int packetsize = 1;int j1 = 0;
                for (; j1 < ImmBaud_TD650.Length; j1++) 
                    if (ImmBaud_TD650[j1] == 0xA) packetsize = ImmBaud_TD650[j1 + 1];
                CMD.ImmBaud_TD650[3] = (byte)packetsize;
                serial.SendData(CMD.ImmBaud_TD650, false);
                serial.Close();
                serial.Open(sPort, 115200);
                serial.ReadData(ref bRead, 1, 500);
                serial.SendData(PosDisplayTools.ToByteArray("1F2846 3635 0530 0101 E0017800"), false);
                //transfer byte value to controller
                int jj = 0;
                // Sends 960-byte packets, one 480-pixel row each, with each pixel's two bytes
                // swapped to high byte first; 120 packets in all.
                while (jj < dReD.Length)
                {
                    for (int j = 0; j < 960; jj += 2, j += 2)
                    {
                        send_2[j] = dReD[jj + 1];
                        send_2[j + 1] = dReD[jj];
                    }
                    serial.SendData(send_2, false);
                }
                CMD.ImmBaud_TD650[3] = (byte)BaudRate_1;
                serial.SendData(CMD.ImmBaud_TD650, false);
                serial.Close();
                serial.Open(sPort, nBaud);
                serial.ReadData(ref bRead, 1, 500);
            }
            else 
            {
                // Other models: the image is scaled to fit MaximumX by MaximumY while keeping its
                // aspect ratio. Example on 256x64: 512x128 gives 256x64, and 512x64 gives 256x32.
                double sh = (double)O.Height / MaximumY; double sw = (double)O.Width / MaximumX;
                int N3, N2;
                if (sh > sw) { N3 = MaximumY; N2 = (int)(O.Width / sh); }
                else { N3 = (int)(O.Height / sw); N2 = MaximumX; }
                //bitmap select to send data
                Bitmap F = O; O = new Bitmap(F, N2, N3); F.Dispose();
                byte[] dReD = new byte[O.Height * O.Width * 3];
                //rotate 90
                O.RotateFlip(RotateFlipType.Rotate90FlipNone);
                int xWidth = O.Height * 3 * O.Width;
                int thresM = 50; byte[] send_2 = new byte[O.Height * O.Width / 8];
                System.Drawing.Imaging.BitmapData SD = O.LockBits(new Rectangle(0, 0, O.Width, O.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                //copy values from bitmap to byte[]
                Marshal.Copy(SD.Scan0, dReD, 0, dReD.Length);

                #region 依照灰階閥值把黑白轉換
                // Each pixel becomes its luminance (0.299 R + 0.587 G + 0.114 B), and a histogram
                // counts the levels.
                double RGB_SUM = 0;
                double nP =0;
                int[] CtR = new int[256]; Array.Clear(CtR, 0, 256);
                for (int j = 0; j < dReD.Length; j += 3)
                {
                    //dReD[j] 藍,dReD[j + 1] 綠,dReD[j + 2] 紅 每3的倍數皆是一點
                    nP = dReD[j + 2] * 0.299 + dReD[j + 1] * 0.587 + dReD[j] * 0.114;
                    RGB_SUM += nP;
                    dReD[j + 2] = dReD[j + 1] = dReD[j] = (byte)nP;
                    CtR[dReD[j]]++;
                }
                // Threshold: dMN is half the number of pixels that are not pure white. The first
                // level whose cumulative count exceeds dMN, plus 1, becomes the threshold; it
                // stays 50 if no level does.
                int dMN = (O.Height * O.Width - CtR[255]) / 2;
                for (int j = 0, jk = 0; j < 255; j++) 
                { jk += CtR[j]; if (jk > dMN) { thresM = j + 1; break; } }
                byte[] BBV = { 1, 2, 4, 8, 16, 32, 64, 128 };
                // Pixels darker than the threshold set bits, eight pixels per byte, most
                // significant bit first.
                for (int j = 0, kj = 7, dA = 0; j < dReD.Length; j += 3, kj--)
                {
                    if (kj < 0) { kj = 7;  dA++; }
                    if (dReD[j] < thresM)
                    {
                        send_2[dA] |= BBV[kj];
                        dReD[j + 2] = dReD[j + 1] = dReD[j] = 0;
                    }
                    else
                        dReD[j + 2] = dReD[j + 1] = dReD[j] = 255;
                }
                #endregion
                O.UnlockBits(SD);
                serial.SendData(CMD.T_1C37, false);
                string mmcmd = "";
                // Zero padding of 640 minus half the data length goes before and after the bits,
                // centring them in about 1280 bytes; there is no padding when the data is 1280
                // bytes or more.
                for (int j = send_2.Length / 2; j < 640; j++) mmcmd += "00";
                serial.SendData(PosDisplayTools.ToByteArray(mmcmd), false);
                serial.SendData(send_2, false);
                serial.SendData(PosDisplayTools.ToByteArray(mmcmd), false);
                serial.SendData(PosDisplayTools.ToByteArray("0D"), false);
            }
            O.Dispose();
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion

        #region public int DirectIO(int Command, ref int pData, ref string pString)
        /// <summary>
        /// The DirectIO method is the means by which applications can communicate directly with a device driver or service object.
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="pData"></param>
        /// <param name="pString"></param>
        /// <returns></returns>
        public int DirectIO(int Command, ref int pData, ref string pString)
        {
            // Accepts any command and reports success without device traffic.
            function = "DirectIO";
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int ReadCharacterAtCursor(ref int pChar)
        /// <summary>
        /// The ReadCharacterAtCursor method returns the character currently displayed in the device display window or video memory at the row and column location specified by the values of the CursorRow andCursorColumn properties.
        /// </summary>
        /// <param name="pChar"></param>
        /// <returns></returns>
        public int ReadCharacterAtCursor(ref int pChar)
        {
            function = "ReadCharacterAtCursor";

            if (!Claimed) return ResultCode = (int)Constant.OposResults.OPOS_E_NOTCLAIMED;
            if (!DeviceEnabled) return ResultCode = (int)Constant.OposResults.OPOS_E_DISABLED;
            // Returns byte 0 of the cell at the window cursor, which is only the first encoded
            // byte of that cell.
            pChar = CSwin[CurrentWindow].Data[CSwin[CurrentWindow].CursorRow, CSwin[CurrentWindow].CursorColumn, 0];
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int ClearDescriptors()
        /// <summary>
        /// The ClearDescriptors method resets the state of the device descriptors to off.
        /// </summary>
        /// <returns></returns>
        public int ClearDescriptors()
        {
            // Reports success without device traffic.
            function = "ClearDescriptors";
            
            return ResultCodeExtended =ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int CheckHealth(int Level)
        /// <summary>
        /// The CheckHealth method verifies that there is physical communication between the SO and the device. The state of the device is not checked.
        /// </summary>
        /// <param name="Level"></param>
        /// <returns></returns>
        public int CheckHealth( int Level)
        {
            function = "CheckHealth";
            // The identity reply decides the result: one of two accepted strings gives SUCCESS,
            // anything else FAILURE with 10901.
            string reSS = GetInfoFromDisplay(CMD.GetManufacture);//get productID
            if (reSS != "WLABAU" && reSS != "_DORDELIN\0") { ResultCode = (int)Constant.OposResults.OPOS_E_FAILURE; ResultCodeExtended = 10901; }
            else { ResultCode = (int)Constant.OposResults.OPOS_SUCCESS; ResultCodeExtended = 0; }
            switch (Level)
            {
                case 1:
                    CheckHealthText = "Internal HCheck: Complete";
                    break;
                case 2:
                    if(ResultCode == (int)Constant.OposResults.OPOS_SUCCESS)
                    {
                        // Level 2 writes a test message to the display only when the identity
                        // check passed.
                        serial.SendData("Exteractive HCheck!!\rDevice=" + DeviceName);
                    }
                    CheckHealthText = "External HCheck: Complete";
                    break;
                // Level 3 is not supported and returns ILLEGAL.
                case 3:
                    CheckHealthText = "Interactive HCheck: ILLEGAL";
                    ResultCode = (int)Constant.OposResults.OPOS_E_ILLEGAL;
                    break;
                
            }
            return ResultCode;
        }
        #endregion
        #region public int SetDescriptor(int Descriptor, int Attribute)
        /// <summary>
        /// The SetDescriptor method sets state attributes for any of the settable status descriptors supported by the device. These descriptors indicate status only. They are not part of output data.
        /// </summary>
        /// <param name="Descriptor"></param>
        /// <param name="Attribute"></param>
        /// <returns></returns>
        public int SetDescriptor(int Descriptor, int Attribute)
        {
            // Reports success without device traffic.
            function = "SetDescriptor";
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int DefineGlyph(int GlyphCode, string Glyph)
        /// <summary>
        /// The DefineGlyph method defines glyphs (custom characters) to the device. Glyphs are included in displayed text using the DisplayText or DisplayTextAt methods. Each device sets a maximum for the number of glyphs it can contain.
        /// </summary>
        /// <param name="GlyphCode"></param>
        /// <param name="Glyph"></param>
        /// <returns></returns>
        public int DefineGlyph(int GlyphCode, string Glyph)
        {
            // Reports success without defining any glyph.
            function = "DefineGlyph";
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int COFreezeEvents(bool Freeze)
        /// <summary>
        /// The COFreezeEvents method enables and disables events.
        /// </summary>
        /// <param name="Freeze"></param>
        /// <returns></returns>
        public int COFreezeEvents(bool Freeze)
        {
            // Reports success; the FreezeEvents property is set through SetPropertyNumber instead.
            function = "COFreezeEvents";
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int CompareFirmwareVersion(string FirmwareFileName)
        /// <summary>
        /// The CompareFirmwareVersion method compares firmware on the device against the firmware contained in the specified file.
        /// </summary>
        /// <param name="FirmwareFileName"></param>
        /// <returns></returns>
        public int CompareFirmwareVersion(string FirmwareFileName)
        {
            function = "CompareFirmwareVersion";
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int ResetStatistics(string StatisticsBuffer)
        /// <summary>
        /// The ResetStatistics method sets one or more of the statistics.
        /// </summary>
        /// <param name="StatisticsBuffer"></param>
        /// <returns></returns>
        public int ResetStatistics(string StatisticsBuffer)
        {
            function = "ResetStatistics";
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int UpdateStatistics(string StatisticsBuffer)
        /// <summary>
        /// The UpdateStatistics method retrieves one or more of the statistics.
        /// </summary>
        /// <param name="StatisticsBuffer"></param>
        /// <returns></returns>
        public int UpdateStatistics(string StatisticsBuffer)
        {
            function = "UpdateStatistics";
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public int SetBitmap(int BitmapNumber, string FileName, int Width, int AlignmentX, int AlignmentY)
        /// <summary>
        /// The SetBitmap method copies a bitmap to the specified NVRAM.
        /// </summary>
        /// <param name="BitmapNumber"></param>
        /// <param name="FileName"></param>
        /// <param name="Width"></param>
        /// <param name="AlignmentX"></param>
        /// <param name="AlignmentY"></param>
        /// <returns></returns>
        public int SetBitmap(int BitmapNumber, string FileName, int Width, int AlignmentX, int AlignmentY)
        {
            function = "SetBitmap";
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        #endregion
        #region public void SetPropertyString(int PropIndex, string String)
        /// <summary>
        /// The SetPropertyString method sets a property value.
        /// </summary>
        /// <param name="PropIndex"></param>
        /// <param name="String"></param>
        
        public void SetPropertyString(int PropIndex, string String)
        {
            function = "SetPropertyString";
            return;
        }
        #endregion
        #region public void StatusUpdateEvent(int Status)
        /// <summary>
        /// A Service Object (SO) uses the StatusUpdateEvent method to indicate a change in the PowerState property value.
        /// </summary>
        /// <param name="Status"></param>
        
        public void StatusUpdateEvent(int Status)
        {
            function = "StatusUpdateEvent";
        }
        #endregion
        #region public void RetrieveStatistics(ref string pStatisticsBuffer)
        /// <summary>
        /// The RetrieveStatistics method retrieves the device statistics.
        /// </summary>
        /// <param name="pStatisticsBuffer"></param>
        public void RetrieveStatistics(ref string pStatisticsBuffer)
        {
            function = "RetrieveStatistics";
            if (!Claimed) return;
            if (!DeviceEnabled) return;
            // Without a claim, an enabled device and statistics support, the buffer is left
            // unchanged.
            if (!CapStatisticsReporting) return;

            int reHours = 0;
            string s = "";
            try
            {
                serial.SendData(CMD.Get_HoursPoweredCount, false);
                byte[] Battery = serial.TransferComplete(0, 999);
                // Bytes 1 to 4 are two-digit groups. Example: 0, 1, 23, 45 give 12345 hours. A
                // short or missing reply gives 0.
                reHours = Battery[1] * 1000000 + Battery[2] * 10000 + Battery[3] * 100 + Battery[4];
            }
            catch { reHours = 0; }
            // Builds a fixed UnifiedPOS statistics document holding the hour count and the
            // equipment data.
            s += "<?xml version=\"1.0\" ?>" + "\r\n";
            s += "<UPOSStat version=\"1.13.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://www.nrf-arts.org/UnifiedPOS/namespace/\" xsi:schemaLocation=\"http://www.nrf-arts.org/UnifiedPOS/namespace/ UPOSStat.xsd\">";
            s += "<Event>";
            s += "<Parameter>";
            s += "<Name>HoursPoweredCount</Name>";
            s += "<Value>" + reHours.ToString() + "</Value>";
            s += "</Parameter>";
            s += "</Event>";
            s += "<Equipment>";
            s += " <UnifiedPOSVersion>1.141</UnifiedPOSVersion>";
            s += "<DeviceCategory UPOS=\"LineDisplay\"/>";
            s += "<ManufacturerName>" + sInc + " Inc.</ManufacturerName>";
            s += "<ModelName>" + strDeviceModel + "</ModelName>";
            s += "<SerialNumber>Unknown</SerialNumber>";
            s += "<FirmwareRevision>" + DeviceServiceVersion.ToString() + "</FirmwareRevision>";
            // PortType 1 is reported as USB, 0 as RS232.
            s += "<Interface>" + (PortType == 0 ? "RS232" : "USB") + "</Interface>";
            s += "</Equipment>";
            s += "</UPOSStat>" + "\r\n";
            pStatisticsBuffer = s;
        }
        #endregion
        #region public bool SendStatusUpdate(int Data)
        /// <summary>
        /// A Device Service (DS) uses the SendStatusUpdate method to indicate a change in the PowerState property value.
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public bool SendStatusUpdate(int Data)
        {
            function = "SendStatusUpdate";
            return true;
        }
        #endregion
        #region "subroutine"
        //PortStatusEvent
        [ComVisible(false)]
        private void _ThreadStatusEvent(object obj)
        {
            // PortOld starts as online, so the first later change of PowerState raises an event
            // and the initial state raises none.
            string _port = sPort;int PortOld = (int)Constant.State.State_PowerOnline;
            PowerState = State = (int)Constant.State.State_PowerOnline;
            while (bThread)
            {
                // On each pass, about every 200 ms, the thread asks which port the device is on;
                // COM0 means none.
                string sPortNew = "COM" + OPOSReg.CheckConnectedPort(sPort);
                if (_port != sPortNew)
                {
                    _port = sPortNew;
                    // Back on a port: waits about 500 ms while the flag stays set, then retries
                    // the open every 100 ms until it succeeds.
                    if (sPortNew != "COM0")
                    {
                        PowerState = (int)Constant.State.State_PowerOnline;
                        for (int i = 0; i < 50 && bThread; i++) { System.Threading.Thread.Sleep(10); Application.DoEvents(); }
                        try
                        {
                            if (!serial.IsOpen) while (!serial.Open(sPortNew, nBaud)) Thread.Sleep(100);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("{0} Exception caught.", e);
                        }
                    }
                    else
                    {
                        // Gone: PowerState goes offline and the port is closed.
                        PowerState = (int)Constant.State.State_PowerOffline;
                        serial.Close(); Thread.Sleep(100);
                    }
                }//USB直通型 更新PowerState 方式
                else if (_port != "COM0" && DSRsupport)
                    PowerState = serial.DsrHolding ? (int)Constant.State.State_PowerOnline : (int)Constant.State.State_PowerOff;
                // On a change back to online, a device-scrolled Unicode marquee gets its code page
                // and scroll command sent again. Every change marks the screen for a full redraw
                // and raises StatusUpdateEvent when a sink exists.
                if(PortOld != PowerState)
                {
                    if(PowerState == (int)Constant.State.State_PowerOnline)
                    {
                        if (bUnicode && (CSwin[CurrentWindow].MarqueeType == 3 || CSwin[CurrentWindow].MarqueeType == 4))
                        {
                            if (CSwin[CurrentWindow].ViewportColumn == CSwin[0].ViewportColumn)
                            {
                                int iCS = 0;
                                byte[] sendCmd = CMD.TempCodepage;
                                for (int slen = 0; slen < CodepageMap.Length; slen++)
                                {
                                    if (acp == CodepageMap[slen])
                                    {
                                        iCS = CommandMap[slen];
                                        break;
                                    }
                                }
                                sendCmd[2] = (byte)iCS;
                                serial.SendData(sendCmd, false); UnicodeOneLineScroll();
                            }
                        }
                    }
                    PortOld = PowerState; ReWinShow = true;
                    if (FireStatusEvent != null) FireStatusEvent.FireStatusUpdateEvent(PowerState);
                }
                System.Threading.Thread.Sleep(200); Application.DoEvents();
            }
        }
        
        /// <summary>
        /// Copies the visible part of window s_Win into New_Display_Data and Temp_Display_Data
        /// without sending. Scroll[0] and Scroll[1] offset the content: a positive value moves it
        /// down or right inside the viewport, a negative value skips that many source rows or
        /// columns. Example for a 1x40 window in a 1x10 viewport at (0,0): Scroll[1] of -5 shows
        /// source columns 5 to 14, and 3 shows source columns 0 to 6 on screen columns 3 to 9.
        /// </summary>
        private void RefreshWindow_(int s_Win)
        {
            int V_R = 0, V_C = 0;
            int View_Row = CSwin[s_Win].ViewportRow, View_Column = CSwin[s_Win].ViewportColumn;
            if (CSwin[s_Win].Scroll[0] > 0) View_Row += CSwin[s_Win].Scroll[0]; else V_R -= CSwin[s_Win].Scroll[0];
            if (CSwin[s_Win].Scroll[1] > 0) View_Column += CSwin[s_Win].Scroll[1]; else V_C -= CSwin[s_Win].Scroll[1];
            int View_i = CSwin[s_Win].ViewportRow, View_j = CSwin[s_Win].ViewportColumn;
            int View_i_WH = CSwin[s_Win].ViewportHeight + CSwin[s_Win].ViewportRow, View_j_WH = CSwin[s_Win].ViewportWidth + CSwin[s_Win].ViewportColumn;
            int Do_time_H = CSwin[s_Win].DoTimes_H, Do_time_W = CSwin[s_Win].DoTimes_W;
            int Win_Row = CSwin[s_Win].Rows, Win_Column = CSwin[s_Win].Columns;
            // The copy extent is clipped to the viewport's far edge and to the window's remaining
            // rows and columns.
            Do_time_H = View_Row + Do_time_H > View_i_WH ? View_i_WH - View_Row : Do_time_H;
            Do_time_W = View_Column + Do_time_W > View_j_WH ? View_j_WH - View_Column : Do_time_W;
            Do_time_H = V_R + Do_time_H > Win_Row ? Win_Row - V_R : Do_time_H;
            Do_time_W = V_C + Do_time_W > Win_Column ? Win_Column - V_C : Do_time_W;
            // The viewport area is blanked first, so cells the content does not reach stay empty.
            for (int i = View_i; i < View_i_WH; i++)
            {
                for (int j = View_j; j < View_j_WH; j++)
                    for (int bK = 0; bK < ByteL; bK++)
                        Temp_Display_Data[i, j, bK] = New_Display_Data[i, j,bK] = ClearByte[bK];
            }
                
            // Right-to-left Unicode horizontal marquee. Type 3 copies from column 0 into a
            // viewport shortened by a positive offset, or from the skipped column when the offset
            // is negative. Type 4 right-aligns the remaining columns once they fit in the
            // viewport.
            if (bUnicode && bR2L_Out && (CSwin[s_Win].MarqueeType == 3 || CSwin[s_Win].MarqueeType == 4))
            {
                int CSMType = CSwin[s_Win].MarqueeType;
                if (CSMType == 3)
                {
                    int sourceColumn = 0, firstColumn = 0, endColumn = 0;
                    if (CSwin[s_Win].Scroll[1] >= 0) { sourceColumn = 0; firstColumn = View_j; endColumn = View_j + (CSwin[s_Win].ViewportWidth - CSwin[s_Win].Scroll[1]); }
                    else { sourceColumn = -CSwin[s_Win].Scroll[1]; firstColumn = View_j; endColumn = View_j_WH; }
                    for (V_R = 0; View_i < View_i_WH; View_i++, V_R++)
                        for (View_j = firstColumn, V_C = 0; View_j < endColumn; View_j++, V_C++)
                            for (int bK = 0; bK < ByteL; bK++)
                                Temp_Display_Data[View_i, View_j, bK] = New_Display_Data[View_i, View_j, bK] = CSwin[s_Win].Data[V_R, sourceColumn + V_C, bK];
                }
                else if (CSMType == 4)
                {
                    int sourceColumn = 0, firstColumn = 0, endColumn = 0;int remaining = CSwin[s_Win].Columns + CSwin[s_Win].Scroll[1];
                    if (remaining <= CSwin[s_Win].ViewportWidth) { sourceColumn = -CSwin[s_Win].Scroll[1]; firstColumn = View_j_WH - remaining; endColumn = View_j_WH; }
                    else { sourceColumn = -CSwin[s_Win].Scroll[1]; firstColumn = View_j; endColumn = View_j_WH; }
                    for (V_R = 0; View_i < View_i_WH; View_i++, V_R++)
                        for (View_j = firstColumn, V_C = 0; View_j < endColumn; View_j++, V_C++)
                            for (int bK = 0; bK < ByteL; bK++)
                                Temp_Display_Data[View_i, View_j, bK] = New_Display_Data[View_i, View_j, bK] = CSwin[s_Win].Data[V_R, sourceColumn + V_C, bK];
                }
            }
            else
            {
                int D_R = 0, D_C = 0;
                int View_H_TT = View_Row + Do_time_H, View_W_TT = View_Column + Do_time_W;
                // LD220 and LCM220 with Hebrew pages draw the window mirrored: screen columns are
                // counted from the right edge of window 0, and the source column decreases as the
                // screen column increases.
                if ((strDeviceModel == "LD220" || strDeviceModel == "LCM220") && (acp == 1255 || acp == 862))
                {
                    int Scroll_j = CSwin[s_Win].Scroll[1], Width_j = CSwin[s_Win].ViewportWidth;
                    int mirroredEnd = CSwin[0].Columns - View_j, firstColumn = 0, endColumn = 0, sourceColumn = 0;
                    if (CSwin[s_Win].MarqueeType == 4)
                    {
                        int lastOffset = Width_j - 1; firstColumn = CSwin[0].Columns - View_j_WH;
                        endColumn = Scroll_j * -1 > lastOffset ? mirroredEnd : mirroredEnd + Scroll_j;
                        sourceColumn = Scroll_j * -1 > lastOffset ? lastOffset + Win_Column + Scroll_j : lastOffset + Scroll_j;
                    }
                    else
                    {
                        int shownWidth = Win_Column - Scroll_j > Width_j ? Width_j : Win_Column - Scroll_j;
                        endColumn = mirroredEnd;
                        if (Scroll_j < 0)
                        {
                            if (Scroll_j * -1 >= Width_j) { firstColumn = CSwin[0].Columns - View_j_WH; sourceColumn = Win_Column + shownWidth + Scroll_j - 1; }
                            else { firstColumn = endColumn + Scroll_j; sourceColumn = Win_Column - 1; }
                        }
                        else { firstColumn = endColumn - shownWidth; sourceColumn = shownWidth + Scroll_j - 1; }
                    }
                    for (View_i = View_Row, D_R = V_R; View_i < View_H_TT; View_i++, D_R++)
                        for (View_j = firstColumn, D_C = sourceColumn; View_j < endColumn; View_j++, D_C--)
                            for (int bK = 0; bK < ByteL; bK++)
                                Temp_Display_Data[View_i, View_j, bK] = New_Display_Data[View_i, View_j, bK] = CSwin[s_Win].Data[D_R, D_C, bK];
                }
                else
                {
                    // Plain copy of the clipped rectangle.
                    for (View_i = View_Row, D_R = V_R; View_i < View_H_TT; View_i++, D_R++)
                        for (View_j = View_Column, D_C = V_C; View_j < View_W_TT; View_j++, D_C++)
                            for (int bK = 0; bK < ByteL; bK++)
                                Temp_Display_Data[View_i, View_j, bK] = New_Display_Data[View_i, View_j, bK] = CSwin[s_Win].Data[D_R, D_C, bK];
                }
                // Wide-cell models: a first visible cell holding a right half is shown as a space.
                // A fully empty last cell, the left half of a wide character whose right half is
                // cut off, is also shown as a space.
                if (bRDevice)
                {
                    for (View_i = 0; View_i < Do_time_H; View_i++)
                    {
                        int dx = View_Row + View_i, ey = View_Column + Do_time_W - 1;
                        if (CSwin[s_Win].Data[V_R + View_i, V_C, 1] != 0)
                        {
                            Temp_Display_Data[dx, View_Column, 0] = New_Display_Data[dx, View_Column, 0] = 0x20;
                            Temp_Display_Data[dx, View_Column, 1] = New_Display_Data[dx, View_Column, 1] = 0x00;
                        }
                        if (CSwin[s_Win].Data[V_R + View_i, V_C + Do_time_W - 1, 1] == 0)
                            if(CSwin[s_Win].Data[V_R + View_i, V_C + Do_time_W - 1, 0] == 0)
                            {
                                Temp_Display_Data[dx, ey, 0] = New_Display_Data[dx, ey, 0] = 0x20;
                                Temp_Display_Data[dx, ey, 1] = New_Display_Data[dx, ey, 1] = 0x00;
                            }
                    }
                }
                // In the hidden blink phase, cells with attribute 1 or 3 are blanked only in
                // Temp_Display_Data, so New_Display_Data keeps them for the next shown phase.
                if (!BlinkRun_show)
                {
                    for (View_i = CSwin[s_Win].ViewportRow; View_i < View_i_WH; View_i++)
                        for (View_j = CSwin[s_Win].ViewportColumn; View_j < View_j_WH; View_j++)
                            if (New_Display_Data[View_i, View_j, ByteW] == 1 || New_Display_Data[View_i, View_j, ByteW] == 3)
                            {
                                for (int bK = 0; bK < ByteL; bK++) Temp_Display_Data[View_i, View_j, bK] = ClearByte[bK];
                            }
                }
            }
        }
        /// <summary>
        /// Moves window s_Win by Units in Direction (1 up, 2 down, 3 left, 4 right). Offsets are
        /// clamped to BorderScroll: at least ViewportHeight - Rows upward, at most 0 downward, at
        /// least ViewportWidth - Columns leftward, at most 0 rightward. When the viewport already
        /// spans the window along that axis, the data itself shifts and vacated rows or columns are
        /// cleared, so content scrolled out is lost. bOut chooses between refresh-and-send and
        /// compose-only.
        /// </summary>
        private int ScrollText_Win(int s_Win, int Direction, int Units, bool bOut = true)
        {
            #region Scroll
            if (Direction == 1) //Scroll Up
            {
                CSwin[s_Win].Scroll[0] -= Units;
                if (CSwin[s_Win].Scroll[0] < CSwin[s_Win].BorderScroll[0])
                    CSwin[s_Win].Scroll[0] = CSwin[s_Win].BorderScroll[0];
                // Example: Direction 1 with Units 1 on a 2-row window in a 2-row viewport copies
                // row 1 to row 0 and clears row 1.
                if (CSwin[s_Win].ViewportHeight == CSwin[s_Win].Rows)
                {
                    for (int i = 0, j, k; i < CSwin[s_Win].Rows - Units; i++)
                        for (j = 0; j < CSwin[s_Win].Columns; j++)
                            for (k = 0; k < ByteL; k++)
                                CSwin[s_Win].Data[i, j, k] = CSwin[s_Win].Data[i + Units, j, k];
                    int i1 = CSwin[s_Win].Rows > Units ? CSwin[s_Win].Rows - Units : 0;
                    for (int i = i1, j, k; i < CSwin[s_Win].Rows; i++)
                        for (j = 0; j < CSwin[s_Win].Columns; j++)
                            for (k = 0; k < ByteL; k++)
                                CSwin[s_Win].Data[i, j, k] = ClearByte[k];
                }
            }
            else if (Direction == 2)    //Scroll Down
            {
                CSwin[s_Win].Scroll[0] += Units;
                if (CSwin[s_Win].Scroll[0] > CSwin[s_Win].BorderScroll[1])
                    CSwin[s_Win].Scroll[0] = CSwin[s_Win].BorderScroll[1];
                if (CSwin[s_Win].ViewportHeight == CSwin[s_Win].Rows)
                {
                    for (int i = CSwin[s_Win].Rows - 1, j, k; i > Units - 1; i--)
                        for (j = 0; j < CSwin[s_Win].Columns; j++)
                            for (k = 0; k < ByteL; k++)
                                CSwin[s_Win].Data[i, j, k] = CSwin[s_Win].Data[i - Units, j, k];
                    int i1 = CSwin[s_Win].Rows > Units ? Units : CSwin[s_Win].Rows;
                    for (int i = 0, j, k; i < i1; i++)
                        for (j = 0; j < CSwin[s_Win].Columns; j++)
                            for (k = 0; k < ByteL; k++)
                                CSwin[s_Win].Data[i, j, k] = ClearByte[k];
                }
            }
            else if (bUnicode && bR2L_Out && (CSwin[s_Win].MarqueeType == 3 || CSwin[s_Win].MarqueeType == 4))
            {
                if (Direction == 3)
                {
                    CSwin[s_Win].Scroll[1] -= Units;
                    if (CSwin[s_Win].Scroll[1] < CSwin[s_Win].BorderScroll[2])
                        CSwin[s_Win].Scroll[1] = CSwin[s_Win].BorderScroll[2];
                }
                else if (Direction == 4)
                {
                    CSwin[s_Win].Scroll[1] += Units;
                    if (CSwin[s_Win].Scroll[1] > CSwin[s_Win].BorderScroll[3])
                        CSwin[s_Win].Scroll[1] = CSwin[s_Win].BorderScroll[3];
                }
            }
            else if (Direction == 3)    //Scroll Left
            {
                CSwin[s_Win].Scroll[1] -= Units;
                if (CSwin[s_Win].Scroll[1] < CSwin[s_Win].BorderScroll[2])
                    CSwin[s_Win].Scroll[1] = CSwin[s_Win].BorderScroll[2];
                if (CSwin[s_Win].ViewportWidth == CSwin[s_Win].Columns)
                {
                    for (int i = 0, j, k; i < CSwin[s_Win].Rows; i++)
                        for (j = 0; j < CSwin[s_Win].Columns - Units; j++)
                            for (k = 0; k < ByteL; k++)
                                CSwin[s_Win].Data[i, j, k] = CSwin[s_Win].Data[i, j + Units, k];
                    int j1 = CSwin[s_Win].Columns > Units ? CSwin[s_Win].Columns - Units : 0;
                    for (int i = 0, j, k; i < CSwin[s_Win].Rows; i++)
                        for (j = j1; j < CSwin[s_Win].Columns; j++)
                            for (k = 0; k < ByteL; k++)
                                CSwin[s_Win].Data[i, j, k] = ClearByte[k];
                }
            }
            else if (Direction == 4)    //Scroll Right
            {
                CSwin[s_Win].Scroll[1] += Units;
                if (CSwin[s_Win].Scroll[1] > CSwin[s_Win].BorderScroll[3])
                    CSwin[s_Win].Scroll[1] = CSwin[s_Win].BorderScroll[3];
                if (CSwin[s_Win].ViewportWidth == CSwin[s_Win].Columns)
                {
                    for (int i = 0, j, k; i < CSwin[s_Win].Rows; i++)
                        for (j = CSwin[s_Win].Columns - 1; j > Units - 1; j--)
                            for (k = 0; k < ByteL; k++)
                                CSwin[s_Win].Data[i, j, k] = CSwin[s_Win].Data[i, j - Units, k];
                    int j1 = CSwin[s_Win].Columns > Units ? Units : CSwin[s_Win].Columns;
                    for (int i = 0, j, k; i < CSwin[s_Win].Rows; i++)
                        for (j = 0; j < j1; j++)
                            for (k = 0; k < ByteL; k++)
                                CSwin[s_Win].Data[i, j, k] = ClearByte[k];
                }
            }
                #endregion
            if (bOut) RefreshWindow(s_Win); else RefreshWindow_(s_Win);
            return ResultCodeExtended = ResultCode = (int)Constant.OposResults.OPOS_SUCCESS;
        }
        /// <summary>
        /// Sends a frame: the difference against Last_Display_Data, or, after ReWinShow, a clear
        /// command plus the difference against a blank frame, which redraws everything.
        /// Last_Display_Data then takes the frame even when nothing was sent. Exceptions are
        /// swallowed.
        /// </summary>
        private void RefreshDisplay(byte[,,] Out_Data) 
        {
            try
            {
                string sB = "";
                if (ReWinShow)
                {
                    ReWinShow = false;
                    sB = OutByteArray(white_Display_Data, Out_Data);
                    serial.SendData(PosDisplayTools.ToByteArray("0C"), false);
                }
                else sB = OutByteArray(Last_Display_Data, Out_Data);

                // On TD650 the first eight hex digits of the output are dropped when it contains a
                // cursor move to the position recorded for the second cell of the last
                // DisplayTextAt.
                string chk = "1F24" + sColumn + sRow;   //182803 for unwants LF 0D
                if (strDeviceModel == "TD650" && sB.Length > 8 && sB.Contains(chk))
                    sB = sB.Substring(8);

                byte[] send1 = PosDisplayTools.ToByteArray(sB);
                if (sB.Length != 0 && serial.IsOpen) serial.SendData(send1, false);
                Buffer.BlockCopy(Out_Data, 0, Last_Display_Data, 0, Last_Display_Data.Length);  //Last_Display刷新
            }
            catch
            {
            }
        }
        /// <summary>
        /// Value of one ASCII hex digit: '0' to '9' give 0 to 9, 'A' to 'F' and 'a' to 'f' give 10
        /// to 15, and anything else gives 0xFF. Example: 'b' (0x62) gives 0x62 - 0x57 = 11.
        /// </summary>
        private byte BinaryConvert(byte b)
        {
            byte value;
            if (b > 0x2F && b < 0x3A)       value = (byte)(b - 0x30);
            else if (b > 0x40 && b < 0x47)  value = (byte)(b - 0x37);
            else if (b > 0x60 && b < 0x67)  value = (byte)(b - 0x57);
            else value = 0xFF;
            return value;
        }
        private byte BinaryConversionNibble(byte b0, byte b1)
        {
            // The first digit is shifted into the upper four bits. Example: '4', '1' gives 0x41.
            return (byte)((BinaryConvert(b0) << 4) + BinaryConvert(b1));
        }
        private byte BinaryConversionDecimal(byte b0, byte b1, byte b2)
        {
            // Three digits as hundreds, tens and units. Example: '2', '5', '5' gives 255; in an
            // unchecked context a larger sum keeps only its low 8 bits, so 300 becomes 44.
            return (byte)(BinaryConvert(b0) * 100 + BinaryConvert(b1) * 10 + BinaryConvert(b2));
        }

        /// <summary>
        /// Builds the hex command string that turns frame C1 into frame C2, walking cells row by
        /// row. A cell counts as changed when any of its ByteL bytes differs, and its output is its
        /// nonzero bytes in hex. The stream starts with 0B and runs on through unchanged cells, so
        /// a changed cell that follows unchanged ones may instead get an explicit cursor move with
        /// 1-based column and row, whichever comes out shorter.
        /// </summary>
        private string OutByteArray(byte[, ,] C1, byte[, ,] C2)
        {
            string s1 = ""; string send_O = "0B"; string Send_T = ""; string Send_Data = "";
            bool bS = false; //Disable Character set 
            NowReverse_Out = LastReverse2_Out = LastReverse1_Out = bNotsame_Out =  bNew_Out = false;
            int i_c1 = C1.GetLength(0), j_c1 = C1.GetLength(1);
            int i = 0, j = 0, k = 0;
            for (i = 0; i < i_c1; i++)
            {
                for (j = 0; j < j_c1; j++)
                {
                    k = 0; Send_T = ""; bNotsame_Out = false;
                    for (; k < ByteW; k++)
                    {
                        if (C2[i, j, k] != 0) 
                            Send_T += PosDisplayTools.ToHexS(C2[i, j, k]);
                        if (C1[i, j, k] != C2[i, j, k]) bNotsame_Out = true;
                    }
                    if (C1[i, j, ByteW] != C2[i, j, ByteW]) bNotsame_Out = true;
                    // Unicode mode: an ASCII byte under code page 437 is sent as is. Anything else
                    // is padded to whole UTF-16 units and wrapped in a prefix chosen by text
                    // direction plus a 0000 terminator. Example: byte 41 alone in byte 0 becomes
                    // 4100, and a byte alone in byte 1 gets 00 in front.
                    if (bUnicode)
                    {
                        if (Send_T.Length == 2 && acp == 437 && C2[i,j,1] == 0 && PosDisplayTools.HexStringToInt(Send_T) < 0x80) 
                            bS = acp != 437;
                        else
                        {
                            bS = true;
                            switch (Send_T.Length)
                            {
                                case 4: case 8: case 12: break;
                                //single bytes CP850, etc. 00+char, otherwise char+00
                                case 2:
                                    if(C2[i, j, 0] == 0)
                                    {
                                        Send_T = "00" + Send_T;
                                    }
                                    else
                                    {
                                        Send_T += "00";
                                    }
                                    break;
                                default: Send_T += "0000"; break;
                            }
                        }
                    }
                    // Attribute values above 1 (2 and 3) mean reverse video, and a command is
                    // emitted whenever that state changes along the stream.
                    NowReverse_Out = C2[i, j, ByteW] > 1;
                    if (NowReverse_Out ^ LastReverse1_Out)
                    {
                        LastReverse1_Out = NowReverse_Out;
                        send_O += NowReverse_Out ? "1F7201" : "1F7200";
                    }
                    if (bS) send_O += (bR2L_Out ? "1B74FF0F20" : "1B74FF0E20") + Send_T + "0000"; else send_O += Send_T;
                    // Example with single-byte cells, for the first change on a 20-cell row. If
                    // only cell 10 changed, send_O holds 0B plus ten unchanged cells and cell 10,
                    // while the cursor form is 1F24, 0B, 01 and cell 10, so the shorter cursor
                    // form is appended. If only cell 1 changed, send_O with two cells is shorter
                    // and is used instead.
                    if (bNotsame_Out)     //不一樣的更新
                    {
                        if (bNew_Out)
                        {
                            Send_Data = Send_Data + "1F24" + PosDisplayTools.ToHexS(j + 1) + PosDisplayTools.ToHexS(i + 1);
                            if (NowReverse_Out ^ LastReverse2_Out) Send_Data += NowReverse_Out ? "1F7201" : "1F7200";
                            if (bS) Send_Data += bR2L_Out ? "1B74FF0F20" : "1B74FF0E20";
                            Send_Data += Send_T;
                            if (bS) Send_Data += "0000";
                        }
                        s1 += (bNew_Out && send_O.Length > Send_Data.Length) ? Send_Data : send_O;
                        LastReverse1_Out = LastReverse2_Out = NowReverse_Out;
                        send_O = "";
                    }
                    // Records whether this cell was unchanged, which allows the cursor form for
                    // the next changed cell.
                    bNew_Out = !bNotsame_Out;
                }
            }
            if (s1.Length > 0)
            {
                // Reverse video is switched off at the end if it was left on.
                if (LastReverse2_Out) s1 += "1F7200";
                // One exact full-line string is replaced by a shorter fixed command.
                if (s1 == "1F2401011B74FF0E20200020002000200020002000200020002000200020002000200020002000200020002000200020000000") 
                    s1 = "0B18";
                // Removing a terminator followed directly by another prefix merges adjacent
                // wrapped cells into one run with a single terminator.
                s1 = s1.Replace("00001B74FF0F20", "").Replace("00001B74FF0E20", "");
            }
            return s1;
        }
#endregion

        #region "Function_Lib"
        /// <summary>
        /// Rebuilds the five frame buffers at Rows by Columns, with window 0 covering the whole
        /// screen. All start as blank copies, so the device must already be blank for
        /// Last_Display_Data to match it. Called at claim time and after a screen mode change.
        /// </summary>
        private void IniWin()
        {
            New_Display_Data = Temp_Display_Data = Scr_Display_Data = Last_Display_Data = null;
            CSwin[0].BorderScroll = CSwin[0].IniScroll = CSwin[0].Scroll = null; CSwin[0].Data = null;
            GC.Collect();
            New_Display_Data = new byte[Rows, Columns, ByteL]; Temp_Display_Data = new byte[Rows, Columns, ByteL];
            Scr_Display_Data = new byte[Rows, Columns, ByteL]; Last_Display_Data = new byte[Rows, Columns, ByteL];
            white_Display_Data = new byte[Rows, Columns, ByteL];
            CSwin_arr[0] = 0;
            iCSWINDOW(ref CSwin[0], 0, 0, Rows, Columns, Rows, Columns);
            // i, j is ViewArea; k is CSWINDOW
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Columns; j++)
                {
                    for (int k = 0; k < ByteL; k++)
                        New_Display_Data[i, j, k] = CSwin[0].Data[i, j, k];
                }
            }
            Buffer.BlockCopy(New_Display_Data, 0, Scr_Display_Data, 0, New_Display_Data.Length);
            Buffer.BlockCopy(New_Display_Data, 0, Temp_Display_Data, 0, New_Display_Data.Length);
            Buffer.BlockCopy(New_Display_Data, 0, Last_Display_Data, 0, New_Display_Data.Length);
            Buffer.BlockCopy(New_Display_Data, 0, white_Display_Data, 0, New_Display_Data.Length);
        }
        /// <summary>
        /// Initialises a window record in place through ref. DoTimes_H and DoTimes_W are the
        /// viewport size clipped to the window. IniScroll holds the restart offset and BorderScroll
        /// the limit for each direction. Example: a 1x10 viewport on a 1x40 window gives IniScroll
        /// {1, -1, 10, -40} and BorderScroll {0, 0, -30, 0}.
        /// </summary>
        private void iCSWINDOW(ref CSWINDOW CSwins, int Row_Loca, int Column_Loca, int ViewHeight, int ViewWidth, int WinRow, int WinColumn)
        {
            CSwins.ViewportRow = Row_Loca; CSwins.ViewportColumn = Column_Loca;
            CSwins.ViewportHeight = ViewHeight; CSwins.ViewportWidth = ViewWidth;
            CSwins.Rows = WinRow; CSwins.Columns = WinColumn;
            CSwins.DoTimes_H = ViewHeight > WinRow ? WinRow : ViewHeight;
            CSwins.DoTimes_W = ViewWidth > WinColumn ? WinColumn : ViewWidth;
            CSwins.MarqueeType = CSwins.MarqueeFormat = 0;
            CSwins.MarqueeRepeatWait = CSwins.MarqueeUnitWait = 500;
            CSwins.InterCharacterWait = 0; CSwins.MarqueeTimeNext = DateTime.Now;
            CSwins.CursorRow = CSwins.CursorColumn = 0;
            CSwins.Scroll = new int[2];
            CSwins.IniScroll = new int[4] { ViewHeight, -WinRow, ViewWidth, -WinColumn };
            CSwins.BorderScroll = new int[4] { ViewHeight - WinRow, 0, ViewWidth - WinColumn, 0 };
            CSwins.MarqueeRepeat = false;
            CSwins.Data = new byte[WinRow, WinColumn, ByteL];
            for (int i = 0; i < WinRow; i++)
            {
                for (int j = 0; j < WinColumn; j++)
                    for (int k = 0; k < ByteL; k++)
                    CSwins.Data[i, j, k] = ClearByte[k];
            }
        }

        /// <summary>
        /// Hands a horizontal marquee to the device. The window's cells are joined into
        /// low-byte-first UTF-16 text with trailing spaces trimmed, then sent after a scroll
        /// command carrying the 1-based viewport row and 1 for type 3 or 2 for type 4, followed by
        /// a 0000 terminator. Clearing bDoTimer and TimerRunning makes timer ticks do nothing until
        /// a blink or marquee request sets them again.
        /// </summary>
        private long UnicodeOneLineScroll()
        {
            TimerRunning = bDoTimer = false;
            string s1 = "", s2 = "";
            for (int i = 0; i < CSwin[CurrentWindow].Rows; i++)
            {
                for (int j = 0; j < CSwin[CurrentWindow].Columns; j++)
                {
                    s2 = "";
                    for (int k = 0; k < ByteW; k++)
                    {
                        if (CSwin[CurrentWindow].Data[i, j, k] != 0) 
                            s2 += PosDisplayTools.ToHexS(CSwin[CurrentWindow].Data[i, j, k]);
                    }
                    // A one-byte cell is padded to a full code unit on the side of its empty byte.
                    if (s2.Length == 2)
                        if (CSwin[CurrentWindow].Data[i, j, 0] == 0)
                        {
                            s2 = "00" + s2;
                        }
                        else
                        {
                            s2 += "00";
                        }
                    s1 += s2;
                }
            }
            string X1 = Encoding.Unicode.GetString(PosDisplayTools.ToByteArray(s1)).TrimEnd(new char[] {' '});
            string X2 = PosDisplayTools.ToHexString(Encoding.Unicode.GetBytes(X1));
            byte[] ScrollUnicode = CMD.Scroll_Unicode;
            ScrollUnicode[3] = (byte)(CSwin[CurrentWindow].ViewportRow + 1);
            ScrollUnicode[4] = (byte)(CSwin[CurrentWindow].MarqueeType == 3 ? 1 : 2);
            serial.SendData(ScrollUnicode, false);
            serial.SendData(PosDisplayTools.ToByteArray(X2), false);
            serial.SendData(PosDisplayTools.ToByteArray("0000"), false);
            return 0;
        }
        /// <summary>
        /// Old-format LD960 flashing. The device is asked to switch to 115200 (acknowledged with
        /// 0xAA), the port is reopened at that rate and 0xBB is expected, and a two-step handshake
        /// follows. The image then goes out in 4-byte words from offset 0xFFFC down to 0x1C04, each
        /// word byte-reversed and acknowledged with 0xAA, 14591 words in all, followed by the 8
        /// bytes below 0x1C04 from the top down. Any missing acknowledgement or exception returns
        /// false.
        /// </summary>
        private bool UpdateLD960_V2(byte[] Bin)
        {
            byte[] handshake1 = new byte[] { 0, 9, 6 };
            byte[] handshake2 = new byte[] { 1, 10, 7 };
            try
            {
                serial.Close();
                if (!serial.Open(sPort, nBaud)) return false;
                serial.ClearComPortBuff();
                if (!serial.Check_return(CMD.baud115200, 0xAA, 1)) return false;
                serial.Close();
                if (!serial.Open(sPort, 115200)) return false;
                if (serial.ReadByte(1, 2000)[0] != 0xBB) return false;
                serial.SendData(CMD.IspLD9601stcmd, false);
                serial.SendData(handshake1, false);
                serial.CheckComPortBuffSize(2, 2000); serial.ReadByte(2, 500);
                if (!serial.Check_return(handshake2, 0xAA, 1)) return false;
                byte[] word = new byte[4], ack = new byte[1];
                for (int i = 0xFFFC; i >= 0x1C04; i -= 4)
                {
                    word[0] = Bin[i + 3];
                    word[1] = Bin[i + 2];
                    word[2] = Bin[i + 1];
                    word[3] = Bin[i];
                    serial.SendData(word, false);
                    serial.Read(ref ack, 1, 500);
                    if (ack[0] != 0xAA) return false;
                    Application.DoEvents();
                }
                byte[] tail = new byte[8];
                for (int i = 0; i < 8; i++) tail[i] = Bin[0x1C03 - i];
                serial.SendData(tail, false);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Moves an old-format LD960 to the newer bootloader. It first flashes an embedded image
        /// with the old protocol and waits 7.5 s. It then sends the bootloader entry sequence and
        /// makes up to 100 attempts to handshake and stream the embedded bootloader in acknowledged
        /// 4-byte words. An attempt counts only when every word was acknowledged; 100 failed
        /// attempts return false.
        /// </summary>
        private bool JumpToLD960_V3()
        {
            UpdateLD960_V2(IXVEVO.Properties.Resources.HP_v288);
            Application.DoEvents(); Thread.Sleep(7500);
            byte[] enterBootLoader = new byte[] { 0x1B, 0xEF, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x4c, 0x41, 0x42, 0x41, 0x55 };
            byte[] handshake1 = new byte[] { 0, 9, 6 };
            byte[] handshake2 = new byte[] { 1, 10, 7 };
            try
            {
                serial.Close();
                if (!serial.Open(sPort, nBaud)) return false;
                serial.ClearComPortBuff();
                serial.SendData(enterBootLoader, false);  //最關鍵 進入bootloader_v1
                Application.DoEvents(); Thread.Sleep(500);
                int i = 0;
                for(i = 0; i < 100; i++)
                {
                    if (!serial.Check_return(handshake1, 0xAA, 1)) continue;
                    if (serial.ReadByte(1, 10000)[0] != 0xAA) continue;
                    if (!serial.Check_return(handshake2, 0xAA, 1)) continue;
                    //進入 Ver 1.0.3 boot_Loader
                    byte[] bootLoader = IXVEVO.Properties.Resources.LD960_BootLoader_103;
                    byte[] word = new byte[4], ack = new byte[1];
                    bool allAcked = true;
                    for (int j = 0; j < bootLoader.Length; j += 4)
                    {
                        word[0] = bootLoader[j];
                        word[1] = bootLoader[j + 1];
                        word[2] = bootLoader[j + 2];
                        word[3] = bootLoader[j + 3];
                        serial.SendData(word, false);
                        serial.Read(ref ack, 1, 500);
                        if (ack[0] != 0xAA) allAcked = false;
                        Application.DoEvents();
                    }
                    if (allAcked) break;
                }
                if (i == 100) return false;
                return serial.Check_return(CMD.Update_Success, 0xAA, 1);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// New-format LD960 flashing. Enters the bootloader, retrying once after an ISP command and
        /// a 1 s wait, then erases. It then sends 240 blocks of 256 bytes from the top of a 64 KiB
        /// image downward. Each 262-byte packet holds a 3-byte header, a 3-byte address and the
        /// data, and is tried up to three times. Example: block 0 covers 0xFF00 to 0xFFFF, and
        /// block 239 starts at 0x1000.
        /// </summary>
        private bool UpdateLD960(byte[] Bin)
        {
            try
            {
                bool b = true;
                serial.Close();
                if (!serial.Open(sPort, nBaud)) return false;
                serial.ClearComPortBuff();
                if (!serial.Check_return(CMD.bootloader, 0xAA, 1))
                {
                    serial.SendData(CMD.IspLD9601stcmd, false);
                    Thread.Sleep(1000);
                    b = serial.Check_return(CMD.bootloader, 0xAA, 1);
                }
                b = b && serial.Check_return(CMD.Erase, 0xAA, 1);
                if (!b) return false;
                byte[] block = new byte[262];
                block[0] = 1; block[1] = 85; block[2] = 170;
                for (int j = 0; j < 240; j++)
                {
                    block[3] = 0;
                    block[4] = (byte)((0x10000 - 256 * (j + 1)) >> 8);
                    block[5] = (byte)(0x10000 - 256 * (j + 1));
                    for (int jj = 0; jj < 256; jj++) block[jj + 6] = Bin[0x10000 - 256 * (j + 1) + jj];
                    for (int z = 0; ; z++)
                    {
                        if (serial.Check_return(block, 0xAA, 1)) break;
                        else
                        {
                            if (z == 2) return false;
                        }
                    }
                    Application.DoEvents();
                }
                return serial.Check_return(CMD.Update_Success, 0xAA, 1);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Flashing for all other models, at 19200 baud. If the probe is not answered with 0x55, a
        /// command sequence answered by 9 and a follow-up byte are sent over the port opened by
        /// Open(0, nBaud), and the port is reopened at 19200 after 3 s. Erase is tried up to twice
        /// until 0xAA arrives. Then 126 packets of 512 bytes go out from offset 64000 down to 0,
        /// with header bytes 1 and 3 lowered by 2 each time. Example: packet 125 has offset 0,
        /// header byte 1 at 0 and byte 3 at 1.
        /// </summary>
        private bool UpdateLD220(byte[] Bin)
        {
            byte[] send = new byte[17] { 0x1B, 0xCC, 0xDD, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x4c, 0x41, 0x42, 0x41, 0x55, 5, 6, 7, 8 };
            byte[] recv = new byte[1];
            byte[] send_A = new byte[2] { 0x55, 0xAA };
            byte[] send_Finish = new byte[519];
            send_Finish[0] = 1; send_Finish[1] = 250; send_Finish[2] = 0; send_Finish[3] = 0xFB; send_Finish[4] = 0xFF;
            send_Finish[517] = 0x55; send_Finish[518] = 0xAA;
            try
            {
                serial.Close();
                if (!serial.Open(sPort, 19200)) return false;
                serial.SendData(send_A, false);
                serial.ReadData(ref recv, 1, 500);
                if (recv[0] != 0x55)
                {
                    serial.Close();
                    if (!serial.Open(0, nBaud)) return false;
                    if (!serial.Check_return(send, 9, 1)) return false;
                    serial.SendData(PosDisplayTools.ToByteArray("AA"), false);
                    serial.Close();
                    Thread.Sleep(3000);
                    if (!serial.Open(0, 19200)) return false;
                    serial.ClearComPortBuff();
                }
                recv[0] = 0x55;
                for (int i = 0; i < 2; i++)
                {
                    if (recv[0] == 0x55)
                    {
                        serial.SendData(CMD.Erase, false);
                        serial.CheckComPortBuffSize(1, 5000);
                        serial.ReadData(ref recv, 1, 500);
                        if (recv[0] == 0xAA) break;
                        else continue;
                    }
                    else if (recv[0] == 0xAA) break;
                }
                if (recv[0] != 0xAA) return false;

                //Start send program
                int count = 64000;
                for (int i = 0; i <= 125; i++)
                {
                    for (int j = 0; j < 512; j++) send_Finish[j + 5] = Bin[count + j];
                    if (!serial.Check_return(send_Finish, 0xAA, 1)) return false;
                    if (i < 125)
                    {
                        count = count - 512;     //From MSB to LSB
                        send_Finish[1] = (byte)(send_Finish[1] - 2);
                        send_Finish[3] = (byte)(send_Finish[3] - 2);
                    }
                    Application.DoEvents();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// LCM960 flashing at 115200. If the bootloader does not answer, an ISP command is sent at
        /// nBaud and the port is reopened at 115200 after 2 s. After erase, 1984 blocks of 256
        /// bytes go out from the top of a 512 KiB image downward, each with a 3-byte address and up
        /// to three tries. Example: block 0 starts at 0x7FF00, block 1983 at 0x4000.
        /// </summary>
        private bool UpdateLCM960(byte[] Bin)
        {
            try
            {
                bool b = true;
                serial.Close();
                if (!serial.Open(sPort, 115200)) return false;
                serial.ClearComPortBuff();
                if (!serial.Check_return(CMD.bootloader, 0xAA, 1))
                {
                    serial.Close();
                    serial.Open(0, nBaud);
                    serial.SendData(PosDisplayTools.ToByteArray("00000000"), false);
                    serial.ClearComPortBuff();
                    b = serial.Check_return(CMD.Isp1st, 0xAA, 1);
                    if (b)
                    {
                        serial.Close();
                        serial.Open(0, 115200);
                        Thread.Sleep(2000);
                        b = serial.Check_return(CMD.bootloader, 0xAA, 1);
                    }
                }
                b = b && serial.Check_return(CMD.Erase, 0xAA, 5);
                if (!b) return false;
                byte[] block = new byte[262];
                block[0] = 0x01; block[1] = 0x55; block[2] = 0xaa;
                for (int j = 0; j < 1984; j++)
                {
                    for(int z = 0; ;z++)
                    {
                        block[3] = (byte)((524288 - 256 * (j + 1)) >> 16);
                        block[4] = (byte)((524288 - 256 * (j + 1)) >> 8);
                        block[5] = (byte)(524288 - 256 * (j + 1));
                        for (int jj = 0; jj < 256; jj++) block[jj + 6] = Bin[524288 - 256 * (j + 1) + jj];
                        if (serial.Check_return(block, 0xAA, 1)) break;
                        else
                        {
                            if (z == 2) return false;
                        }
                    }
                    Application.DoEvents();
                }
                return serial.Check_return(CMD.Update_Success, 0xAA, 1);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Writes USB descriptor fields. The setting string is split on @@@, and fields 0 to 4 go
        /// out with the VID, PID, description, device name and serial commands. Each non-empty
        /// field is sent as its command, its ASCII text and a zero byte, and must be answered with
        /// 0xAA; any failure returns false. A final command follows the last field.
        /// </summary>
        private bool Down_advSet(string sSeting)
        {
            byte[][] sSet = new byte[][] { CMD.SetVID, CMD.SetPID, CMD.Setdescription, CMD.SetDeviceName, CMD.SetSerial };
            try
            {
                string[] str = { "@@@" };
                string[] sAdvSet = sSeting.Split(str, StringSplitOptions.None);
                serial.Close();
                if (!serial.Open(sPort, nBaud)) return false;
                serial.ClearComPortBuff();
                if (sAdvSet[0] != "")
                {
                    serial.SendData(sSet[0], false);
                    byte[] tr = Encoding.ASCII.GetBytes(sAdvSet[0]);
                    serial.SendData(tr, false);
                    serial.SendData(PosDisplayTools.ToByteArray("00"), false);
                    serial.CheckComPortBuffSize(1, 1000);
                    if (serial.ReadByte(1, 500)[0] != 0xAA) throw new Exception("Error");
                }
                if (sAdvSet[1] != "")
                {
                    serial.SendData(sSet[1], false);
                    byte[] tr = Encoding.ASCII.GetBytes(sAdvSet[1]);
                    serial.SendData(tr, false);
                    serial.SendData(PosDisplayTools.ToByteArray("00"), false);
                    serial.CheckComPortBuffSize(1, 1000);
                    if (serial.ReadByte(1, 500)[0] != 0xAA) throw new Exception("Error");
                }
                for (int i = 2; i < sAdvSet.Length; i++)
                {
                    if (sAdvSet[i] != "")
                    {
                        serial.SendData(sSet[i], false);
                        serial.SendData(Encoding.ASCII.GetBytes(sAdvSet[i]), false);
                        serial.SendData(PosDisplayTools.ToByteArray("00"), false);
                        serial.CheckComPortBuffSize(1, 1000);
                        if (serial.ReadByte(1, 500)[0] != 0xAA) throw new Exception("Error");
                    }
                }
                serial.SendData(PosDisplayTools.ToByteArray("000000001C41"), false);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sends a query and returns the whole reply decoded as UTF-8, or an empty string when
        /// nothing arrives within 500 ms.
        /// </summary>
        private string GetInfoFromDisplay(byte[] RequestInfoCMD)
        {
            string reSS = "";
            serial.SendData(RequestInfoCMD, false);
            if (serial.CheckComPortBuffSize(1, 500))
            {
                byte[] L = serial.TransferComplete(0, 999);
                if (L.Length >= 10)
                {
                    reSS = Convert.ToChar(L[0]).ToString()
                        + Convert.ToChar(L[5]).ToString()
                        + Convert.ToChar(L[6]).ToString()
                        + Convert.ToChar(L[7]).ToString()
                        + Convert.ToChar(L[8]).ToString()
                        + Convert.ToChar(L[9]).ToString();
                }
                reSS = Encoding.UTF8.GetString(L, 0, L.Length);
            }
            return reSS;
        }

        #endregion

        #region "TimerRun"
        /// <summary>
        /// Timer tick, every 20 ms. It toggles blinking at BlinkRate and advances each marquee
        /// window when its MarqueeTimeNext is due. TimerRunning acts as a re-entry guard: it is
        /// cleared while a tick runs and set again in finally, so overlapping ticks are dropped.
        /// </summary>
        void TimerRun(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs only while timer work is wanted, no other tick is inside and the port is open;
            // otherwise the tick returns at once.
            if (bDoTimer && TimerRunning && serial.IsOpen)
            {
                TimerRunning = false;
                try
                {
                    lock(myLock)
                    {
                        int s_Win = 0; bool bCanRefresh = false;
                        DateTime dtStart = DateTime.Now; int StopCnt = 0;
                        // Blink phase change every BlinkRate ms: the composed frame is copied into
                        // the send frame, and in the hidden phase blinking cells are blanked.
                        // BlinkRun then stays true only if a blinking cell is found in the frame
                        // or in a window buffer.
                        if (BlinkRun && dtStart >= BlinkNext)       //Marquee 閃爍
                        {
                            BlinkNext = dtStart.AddMilliseconds(BlinkRate); BlinkRun_show = !BlinkRun_show;
                            Buffer.BlockCopy(New_Display_Data, 0, Temp_Display_Data, 0, New_Display_Data.Length);
                            if (!BlinkRun_show)
                            {
                                BlinkRun = false;
                                int View = 0, Full_c = 0, Clear = 0;
                                int s_1 = New_Display_Data.GetLength(0), s_2 = New_Display_Data.GetLength(1);
                                for (View = 0; View < s_1; View++)
                                    for (Full_c = 0; Full_c < s_2; Full_c++)
                                        if (Temp_Display_Data[View, Full_c, ByteW] == 1 || Temp_Display_Data[View, Full_c, ByteW] == 3)
                                        {
                                            // Clears bytes 0 to ByteW - 1 only, so the attribute
                                            // stays and later phases still find the cell.
                                            for (Clear = 0, BlinkRun = true; Clear < ByteW; Clear++) Temp_Display_Data[View, Full_c, Clear] = ClearByte[Clear];
                                        }
                                if (BlinkRun) { }
                                else
                                {
                                    for (s_Win = 0; s_Win <= nWindow; s_Win++)
                                    {
                                        if (CSwin_arr[s_Win] != -1)
                                        {
                                            s_1 = CSwin[s_Win].Data.GetLength(0); s_2 = CSwin[s_Win].Data.GetLength(1);
                                            for (View = 0; View < s_1; View++)
                                                for (Full_c = 0; Full_c < s_2; Full_c++)
                                                    if (CSwin[s_Win].Data[View, Full_c, ByteW] == 1 || CSwin[s_Win].Data[View, Full_c, ByteW] == 3)
                                                        BlinkRun = true;
                                        }
                                    }
                                }
                            }
                            bCanRefresh = true;
                        }//26.09.2012 對於CSWindow各別動作
                        // Marquee pass over windows 1 to nWindow. StopCnt counts windows that need
                        // nothing (free slot, type 0 or type 5). A window due after its repeat
                        // wait clears MarqueeRepeat and is processed again at once through
                        // s_Win--.
                        for (s_Win = 1; s_Win <= nWindow; s_Win++)
                        {
                            int N1 = CSwin[s_Win].MarqueeType;
                            if (!(CSwin_arr[s_Win] != -1 && N1 != 5) || (N1 == 0)) { StopCnt++; }
                            else if (CSwin[s_Win].MarqueeRepeat && dtStart >= CSwin[s_Win].MarqueeTimeNext)
                            { CSwin[s_Win].MarqueeRepeat = false; s_Win--; }
                            else if (!CSwin[s_Win].MarqueeRepeat && dtStart >= CSwin[s_Win].MarqueeTimeNext)
                            {

                                //並跑馬
                                if (serial.IsOpen)
                                {
                                    bCanRefresh = true;
                                    // Moves one unit in the direction equal to the marquee type
                                    // and composes without sending; the refresh below sends once
                                    // per tick.
                                    ScrollText_Win(s_Win, N1, 1, false);
                                }
                                if (CSwin[s_Win].Scroll != null)
                                {
                                    // S_W gives the offset for each direction in the sign the
                                    // border check expects, and jj is the direction index. While
                                    // the offset is still beyond its border, the next step waits
                                    // MarqueeUnitWait; at the border the offset restarts from
                                    // IniScroll and MarqueeRepeatWait applies. Example: a left
                                    // marquee in a 1x10 viewport on a 1x40 window runs the offset
                                    // down to -30, then restarts at 10.
                                    int[] S_W = new int[] {CSwin[s_Win].Scroll[0], -CSwin[s_Win].Scroll[0],
                                                           CSwin[s_Win].Scroll[1], -CSwin[s_Win].Scroll[1]};
                                    int jj = N1 - 1;
                                    
                                    if (S_W[jj] > CSwin[s_Win].BorderScroll[jj]) CSwin[s_Win].MarqueeTimeNext 
                                            = dtStart.AddMilliseconds(CSwin[s_Win].MarqueeUnitWait);
                                    else
                                    {
                                        CSwin[s_Win].Scroll[jj / 2] = CSwin[s_Win].IniScroll[jj];
                                        CSwin[s_Win].MarqueeRepeat = true;
                                        CSwin[s_Win].MarqueeTimeNext = dtStart.AddMilliseconds(CSwin[s_Win].MarqueeRepeatWait);
                                    }
                                }
                            }
                        }
                        // Stops when every window is idle and nothing blinks, or when bDoTimer was
                        // cleared during the tick. With nWindow at 0, only blinking keeps the
                        // timer running.
                        if ((StopCnt >= nWindow && !BlinkRun) || !bDoTimer)       //Timer 無限Loop的停止條件
                        {
                            // LoopTimer is nulled so the next blink or marquee request creates a
                            // new timer. TimerRunning is set to true so that later requests find
                            // the guard open.
                            LoopTimer.Enabled = bDoTimer = false; LoopTimer = null;
                            // LoopTimer is dropped so the next request creates a new timer;
                            // TimerRunning is left set so that later ticks pass the guard.
                            TimerRunning = true;
                            GC.Collect();
                            Application.DoEvents();
                        }
                        else
                        {
                            if (bCanRefresh)
                            {
                                // Right-to-left Unicode output is always redrawn in full.
                                ReWinShow = ReWinShow || (bUnicode && bR2L_Out);
                                RefreshDisplay(Temp_Display_Data);
                            }
                        }

                    }
                    Thread.Sleep(1);

                }
                catch
                {
                }
                finally
                {
                    TimerRunning = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Static, so every instance in the process shares one lock for composing and sending
        /// frames.
        /// </summary>
        private static object myLock = new object();

        /// <summary>
        /// ByteL is the size of one cell: bytes 0 to 5 carry character bytes and byte ByteW (6)
        /// carries the attribute.
        /// </summary>
        int ByteW = 6, ByteL = 7;
        /// <summary>
        /// iRow and iColumn hold where the first cell of the last DisplayTextAt landed; nWindow is
        /// the highest window slot used.
        /// </summary>
        int iRow = 0, iColumn = 0, nWindow = 0;
        /// <summary>
        /// 1 when the port was found in a port list during OpenService; it starts the watch thread
        /// and is reported as USB.
        /// </summary>
        int PortType = 0;
        /// <summary>
        /// Master switch for timer work. UnicodeOneLineScroll clears it; blink and marquee requests
        /// set it.
        /// </summary>
        bool bDoTimer = true;
        /// <summary>
        /// Requests a full redraw on the next RefreshDisplay.
        /// </summary>
        bool ReWinShow = false; 
        /// <summary>
        /// Scratch state of OutByteArray, reset at the start of each call.
        /// </summary>
        bool bNew_Out = false, bNotsame_Out = false;
        bool LastReverse1_Out = false, LastReverse2_Out = false, NowReverse_Out = false;
        /// <summary>
        /// bR2L_Out marks right-to-left code pages, bUnicode the 997 cell format, and bRDevice the
        /// models that give wide characters two columns.
        /// </summary>
        bool bR2L_Out = false, bUnicode = false, bRDevice = false;
        string ServiceObjectDescription = "OPOS LineDisplay Service";
        string TraceSpace = "\t".PadLeft(18);
            string sInc = "DORDELIN Technology Corp.";
        /// <summary>
        /// Hex strings written by DisplayTextAt for the TD650 check in RefreshDisplay.
        /// </summary>
        string sRow = "00", sColumn = "00";
        /// <summary>
        /// Up to 8 screen modes; each row holds the mode number, rows and columns.
        /// </summary>
        int[,] ScreenModeArray = new int[8, 3];
        /// <summary>
        /// Name of the last API call; it is only stored.
        /// </summary>
        string function = "";
        /// <summary>
        /// Window record. It is a struct stored in the CSwin array, so the code updates array
        /// elements in place; copying one into a local would copy its numbers but still share its
        /// arrays.
        /// </summary>
        private struct CSWINDOW
        {
            public int Rows;
            public int Columns;
            /// <summary>
            /// Viewport position and size on window 0's grid; Rows and Columns give the window's
            /// own buffer size.
            /// </summary>
            public int ViewportRow;
            public int ViewportColumn;
            public int ViewportWidth;
            public int ViewportHeight;
            public int MarqueeFormat;
            public int MarqueeType;
            public int MarqueeUnitWait;
            public int MarqueeRepeatWait;
            public int InterCharacterWait;
            public int CursorRow;
            public int CursorColumn;
            /// <summary>
            /// Visible extent: the viewport size clipped to the window size.
            /// </summary>
            public int DoTimes_H;
            public int DoTimes_W;
            /// <summary>
            /// Set while a finished marquee waits MarqueeRepeatWait before restarting.
            /// </summary>
            public bool MarqueeRepeat;
            public DateTime MarqueeTimeNext;
            /// <summary>
            /// Window content: Rows by Columns cells of ByteL bytes each.
            /// </summary>
            public byte[, ,] Data;
            /// <summary>
            /// Scroll holds the row and column offsets; IniScroll holds the restart offset and
            /// BorderScroll the limit for directions 1 to 4, in that order.
            /// </summary>
            public int[] Scroll;
            public int[] IniScroll;
            public int[] BorderScroll;
        }
    }
}
