/*
 * Holds fixed byte sequences for a display device's command protocol as public static arrays,
 * grouped by name into queries, setting writes, setting sessions, scroll and cursor control, and
 * update steps. Nothing here sends or parses bytes; the class only names sequences. Many groups
 * share a prefix and differ in one selector byte, so a new entry usually copies a sibling and
 * changes that byte.
 */
namespace IXVEVO
{
    internal class CMD
    {
        public CMD()
        {
        }
        /// <summary>
        /// Decimal 29, 73 equal hex 0x1D, 0x49, the same lead bytes the setting writes below use;
        /// the third byte picks the query.
        /// </summary>
        public static byte[] GetVID = new byte[] { 29, 73, 1 };
        public static byte[] GetPID = new byte[] { 29, 73, 2 };
        public static byte[] Getdescription = new byte[] { 29, 73, 3 };
        public static byte[] GetFirmware = new byte[] { 29, 73, 4 };
        public static byte[] GetFirmware_R = new byte[] { 29, 73, 65 };
        public static byte[] GetDotMatrixSize = new byte[] { 29, 73, 5 };
        public static byte[] GetDeviceName = new byte[] { 29, 73, 18 };
        public static byte[] GetManufacture = new byte[] { 29, 73, 66 };
        public static byte[] GetSerial = new byte[] { 29, 73, 68 };
        public static byte[] GetSerial_R = new byte[] { 29, 73, 168, 12 };

        /// <summary>
        /// Each list query here has a matching write below with 168 (0xA8) replaced by 0xA9 and the
        /// same fourth byte: 1 baud rate, 2 screen mode, 3 inter char, 4 code page, 5 command mode,
        /// 8 standby, 7 welcome message, 12 serial.
        /// </summary>
        public static byte[] GetBaudRatelist = new byte[] { 29, 73, 168, 1 };
        public static byte[] GetScreenModelist = new byte[] { 29, 73, 168, 2 };
        public static byte[] GetInterCharlist = new byte[] { 29, 73, 168, 3 };
        public static byte[] GetCodePagelist = new byte[] { 29, 73, 168, 4 };
        public static byte[] GetCommandModelist = new byte[] { 29, 73, 168, 5 };
        public static byte[] GetStandbyMode = new byte[] { 29, 73, 168, 8 };
        /// <summary>
        /// The fifth byte selects the welcome line, 1 to 4, matching SetMsg_L1 to SetMsg_L4.
        /// </summary>
        public static byte[] GetWelcomemessage1 = new byte[] { 29, 73, 168, 7, 1 };
        public static byte[] GetWelcomemessage2 = new byte[] { 29, 73, 168, 7, 2 };
        public static byte[] GetWelcomemessage3 = new byte[] { 29, 73, 168, 7, 3 };
        public static byte[] GetWelcomemessage4 = new byte[] { 29, 73, 168, 7, 4 };

        /// <summary>
        /// These five writes share one 13-byte prefix and differ only in the last byte: VID 0, PID
        /// 1, device name 2, description 3, serial 5.
        /// </summary>
        public static byte[] SetVID = new byte[] { 0x1D, 0x48, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x20, 0x6C, 0x61, 0x62, 0x61, 0x75, 0x00 };
        public static byte[] SetPID = new byte[] { 0x1D, 0x48, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x20, 0x6C, 0x61, 0x62, 0x61, 0x75, 0x01 };
        public static byte[] Setdescription = new byte[] { 0x1D, 0x48, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x20, 0x6C, 0x61, 0x62, 0x61, 0x75, 0x03 };
        public static byte[] SetDeviceName = new byte[] { 0x1D, 0x48, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x20, 0x6C, 0x61, 0x62, 0x61, 0x75, 0x02 };
        public static byte[] SetSerial = new byte[] { 0x1D, 0x48, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x20, 0x6C, 0x61, 0x62, 0x61, 0x75, 0x05 };
        /// <summary>
        /// Unlike the other 0xA9 writes, this one has no trailing zero byte.
        /// </summary>
        public static byte[] SetSerial_R = new byte[] { 0x1D, 0x49, 0xA9, 0x0C };

        /// <summary>
        /// Each field is one array shared by the whole process, so writing into its last byte
        /// changes what every later user of the field sends.
        /// </summary>
        public static byte[] SetBaudRate = new byte[] { 0x1D, 0x49, 0xA9, 0x01, 0x00 };
        public static byte[] SetScreenMode = new byte[] { 0x1D, 0x49, 0xA9, 0x02, 0x00 };
        public static byte[] SetInterChar = new byte[] { 0x1D, 0x49, 0xA9, 0x03, 0x00 };
        public static byte[] SetCodePage = new byte[] { 0x1D, 0x49, 0xA9, 0x04, 0x00 };
        public static byte[] SetCommandMode = new byte[] { 0x1D, 0x49, 0xA9, 0x05, 0x00 };
        /// <summary>
        /// Ends with three zero bytes instead of one.
        /// </summary>
        public static byte[] SetStandbyMode = new byte[] { 0x1D, 0x49, 0xA9, 0x08, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Same bytes as SetMsg_L1 without its final zero.
        /// </summary>
        public static byte[] SetMsg = new byte[] { 0x1D, 0x49, 0xA9, 0x07, 0x01 };
        public static byte[] SetMsg_L1 = new byte[] { 0x1D, 0x49, 0xA9, 0x07, 0x01, 0x00 };
        public static byte[] SetMsg_L2 = new byte[] { 0x1D, 0x49, 0xA9, 0x07, 0x02, 0x00 };
        public static byte[] SetMsg_L3 = new byte[] { 0x1D, 0x49, 0xA9, 0x07, 0x03, 0x00 };
        public static byte[] SetMsg_L4 = new byte[] { 0x1D, 0x49, 0xA9, 0x07, 0x04, 0x00 };

        /// <summary>
        /// ImmBaud_TD650, Reset_R, Isp1st and IspLD9601stcmd all end in the same 10 bytes after
        /// differing leading bytes.
        /// </summary>
        public static byte[] ImmBaud_TD650 = new byte[] { 0x1D, 0x49, 0xA1, 0x00, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x4C, 0x41, 0x42, 0x41, 0x55 };
        public static byte[] Reset = new byte[] { 0x1B, 0x40 };
        public static byte[] Reset_R = new byte[] { 0x1D, 0x49, 0xC0, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x4C, 0x41, 0x42, 0x41, 0x55 };
        public static byte[] Ask_Codepage = new byte[] { 29, 73, 112 };
        public static byte[] Codepage_Continue = new byte[] { 0xAA };
        public static byte[] Move_Start = new byte[] { 0x0B };
        public static byte[] GetSetting_LD = new byte[] { 0x1B, 0xEC };
        public static byte[] GetSetting_HP220 = new byte[] { 0x1B, 0xEE };
        /// <summary>
        /// Built from the LCM session pieces below in order: unLockSetting_LCM, sGetSetting_LCM,
        /// then LockSetting_LCM, as one 12-byte sequence.
        /// </summary>
        public static byte[] GetSetting_LCM = new byte[] { 0x1D, 0x49, 0x15, 0x01, 0x1D, 0x49, 0x15, 0x02, 0x1D, 0x49, 0x15, 0x1F };
        /// <summary>
        /// Same three 4-byte groups as GetSetting_LCM, each preceded by two zero bytes.
        /// </summary>
        public static byte[] GetSetting_LD380 = new byte[] { 0x00, 0x00, 0x1D, 0x49, 0x15, 0x01, 0x00, 0x00, 0x1D, 0x49, 0x15, 0x02, 0x00, 0x00, 0x1D, 0x49, 0x15, 0x1F };
        /// <summary>
        /// Unlock and write groups, each after two zero bytes, then 11 data bytes, three zero bytes
        /// and the lock group; changing the data length moves where the lock group starts.
        /// </summary>
        public static byte[] SetSetting_LD380 = new byte[]
        {
            0x00,  0x00, 
            0x1D, 0x49, 0x15, 0x01,
            0x00,0x00, 
            0x1D, 0x49, 0x15, 0x03, 
            0x33, 0x30, 0x30, 0x38, 0x64, 0x31, 0x30, 0x30, 0x30, 0x30, 0x30,
            0x00,0x00, 
            0x00, 
            0x1D, 0x49, 0x15, 0x1F
        };
        /// <summary>
        /// unLockSetting_LCM followed by sSetSetting_LCM; unlike GetSetting_LCM it has no lock
        /// group at the end.
        /// </summary>
        public static byte[] SetSetting_LCM = new byte[] { 0x1D, 0x49, 0x15, 0x01, 0x1D, 0x49, 0x15, 0x03 };
        public static byte[] unLockSetting_LCM = new byte[] { 0x1D, 0x49, 0x15, 0x01 };
        public static byte[] sGetSetting_LCM = new byte[] { 0x1D, 0x49, 0x15, 0x02 };
        public static byte[] sSetSetting_LCM = new byte[] { 0x1D, 0x49, 0x15, 0x03 };
        public static byte[] LockSetting_LCM = new byte[] { 0x1D, 0x49, 0x15, 0x1F };
        public static byte[] DownloadFont_LCM = new byte[] { 0x1C, 0xCC };
        public static byte[] AskScreenModeList_LD380_LM300 = new byte[] { 0x1d, 0x49, 0x10, 0x00 };
        /// <summary>
        /// The start and end forms differ only in the last byte, 1 and 0; Cursor_On and Cursor_Off
        /// follow the same pattern.
        /// </summary>
        public static byte[] Reverse_Start = new byte[] { 0x1F, 0x72, 0x01 };
        public static byte[] Reverse_End = new byte[] { 0x1F, 0x72, 0x00 };
        /// <summary>
        /// Same two bytes as GetSetting_HP220.
        /// </summary>
        public static byte[] CheckDORDELIN_CMD = new byte[] { 0x1B, 0xEE };
        public static byte[] AskFirmware_CMD_02 = new byte[] { 29, 0x49, 0x05 };
        /// <summary>
        /// Differs from AskMaker_CMD only in the last byte, 0x41 against 0x42.
        /// </summary>
        public static byte[] AskFirmware_CMD_03 = new byte[] { 0x1F, 0x28, 0x42, 0x02, 0x00, 0x30, 0x41 };

        public static byte[] AskMaker_CMD = new byte[] { 0x1f, 0x28, 0x42, 0x02, 0x00, 0x30, 0x42 };
        public static byte[] Cursor_Off = new byte[] { 0X1F, 0X43, 0 };
        public static byte[] Cursor_On = new byte[] { 0X1F, 0X43, 1 };
        public static byte[] Scroll_Unicode = new byte[] { 0x1D, 0x49, 0xFF, 0, 0 };
        public static byte[] LScroll_1 = new byte[] { 0x05 };
        public static byte[] LScroll_2 = new byte[] { 0x1B, 0x06 };
        public static byte[] RScroll_1 = new byte[] { 0x1B, 0x07 };
        public static byte[] RScroll_2 = new byte[] { 0x1B, 0x0B };


        /*ISP Update Cmd*/
        public static byte[] bootloader = new byte[] { 0x02, 0x55, 0xAA };
        public static byte[] Isp1st = new byte[] { 29, 73, 128, 76, 65, 66, 65, 85, 76, 65, 66, 65, 85 };
        /// <summary>
        /// Erase, Prog_sector, bootloader and Update_Success share the tail 0x55, 0xAA and differ
        /// in the first byte: 0, 1, 2 and 5.
        /// </summary>
        public static byte[] Update_Success = new byte[] { 5, 0x55, 0xAA };
        public static byte[] Prog_sector = new byte[] {1, 0x55, 0xAA };
        public static byte[] Erase = new byte[] { 0x00, 0x55, 0xAA };

        /*ISP Update Cmd LD-9601*/
        public static byte[] IspLD9601stcmd = new byte[] { 0x1B, 0xEA, 0x4C, 0x41, 0x42, 0x41, 0x55, 0x4C, 0x41, 0x42, 0x41, 0x55 };
        public static byte[] baud115200 = new byte[] {28,62,3};

        /*Codepage special order*/
        public static byte[] TempCodepage = new byte[] { 0x1B, 0x74, 0x00 };
        /// <summary>
        /// Differs from TempCodepage only in its second byte; both end in a zero byte.
        /// </summary>
        public static byte[] TempInterChar = new byte[] { 0x1B, 0x52, 0x00 };
        public static byte[] T_1C2E = new byte[] {0x1c,0x2e};
        public static byte[] T_1C37 = new byte[] { 0x1c,0x37 };

        /// <summary>
        /// The last three bytes are zero, like the tail of SetStandbyMode.
        /// </summary>
        public static byte[] Get_HoursPoweredCount = new byte[] { 0x1d,0x49,0xa0,0x80,0x00,0x00,0x00 };
    }
}
