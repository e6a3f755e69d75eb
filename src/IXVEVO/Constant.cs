/*
 * Holds the numbers that the line display service object exchanges with its OPOS host. These are
 * the result codes it returns and stores in ResultCode, the idle state, the power states it
 * reports, the two cursor types it accepts, and the indexes through which GetPropertyNumber,
 * SetPropertyNumber and GetPropertyString pick a property. The tests pass the same values as plain
 * integers, so a host sees any change made here.
 */
namespace IXVEVO
{
    /// <summary>
    /// OPOS values used by the service object: result codes, states, cursor types and the
    /// property indexes (as PosDisplayTools.TraceProperty lists them).
    /// </summary>
    internal class Constant
    {
        /// <summary>
        /// The tests expect these codes: 103 from output before ClaimDevice, 105 from output while
        /// DeviceEnabled is 0, 106 for arguments the device cannot take, 108 when the display is
        /// absent at OpenService, and 111 for failures that also set ResultCodeExtended.
        /// </summary>
        public enum OposResults
        {
            OPOS_SUCCESS = 0,
            OPOS_E_NOTCLAIMED = 103,
            OPOS_E_DISABLED = 105,
            OPOS_E_ILLEGAL = 106,
            OPOS_E_OFFLINE = 108,
            OPOS_E_FAILURE = 111
        }

        public enum OposStates
        {
            OPOS_S_IDLE = 2
        }

        /// <summary>
        /// Power states; PowerState starts at the unknown value 2000.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Unplugging the display is reported as 2003 and plugging it back in as 2001, both
            /// through StatusUpdate and through PowerState.
            /// </summary>
            State_PowerOnline = 2001,
            State_PowerOff = 2002,
            State_PowerOffline = 2003
        }

        /// <summary>
        /// SetPropertyNumber on CursorType takes these values: 0x10000000 turns the display's
        /// cursor on and 0 turns it off.
        /// </summary>
        public enum CursorType
        {
            CursorOff = 0,
            CursorBlink = 0x10000000
        }

        /// <summary>
        /// Number indexes fall into ranges: common properties below 100, common capabilities from
        /// 501, line display properties from 5001 and line display capabilities from 5501.
        /// </summary>
        public enum PropertyNumber
        {
            Claimed = 1,
            DeviceEnabled = 3,
            FreezeEvents = 4,
            ResultCode = 6,
            ResultCodeExtended = 7,
            ServiceObjectVersion = 8,
            State = 9,
            BinaryConversion = 11,
            PowerNotify = 13,
            PowerState = 14,
            CapPowerReporting = 501,
            CapStatisticsReporting = 502,
            CharacterSet = 5001,
            Columns = 5002,
            CurrentWindow = 5003,
            CursorColumn = 5004,
            CursorRow = 5005,
            CursorUpdate = 5006,
            DeviceBrightness = 5007,
            DeviceColumns = 5008,
            DeviceDescriptors = 5009,
            DeviceRows = 5010,
            DeviceWindows = 5011,
            InterCharacterWait = 5012,
            MarqueeRepeatWait = 5013,
            MarqueeType = 5014,
            MarqueeUnitWait = 5015,
            Rows = 5016,
            MarqueeFormat = 5017,
            BlinkRate = 5018,
            CursorType = 5019,
            GlyphHeight = 5020,
            GlyphWidth = 5021,
            MapCharacterSet = 5022,
            MaximumX = 5023,
            MaximumY = 5024,
            ScreenMode = 5025,
            CapBlink = 5501,
            CapBrightness = 5502,
            CapCharacterSet = 5503,
            CapDescriptors = 5504,
            CapHMarquee = 5505,
            CapICharWait = 5506,
            CapVMarquee = 5507,
            CapBlinkRate = 5508,
            CapCursorType = 5509,
            CapCustomGlyph = 5510,
            CapReadback = 5511,
            CapReverse = 5512,
            /// <summary>
            /// Not an OPOS property; an index of its own.
            /// </summary>
            Protection = 9001
        }

        /// <summary>
        /// Each string index sits 1000000 above the range it belongs to, so the line display lists
        /// start at 1005001 and ProtectionS is Protection plus 1000000.
        /// </summary>
        public enum PropertyString
        {
            CheckHealthText = 1000001,
            DeviceDescription = 1000002,
            DeviceName = 1000003,
            ServiceObjectDescription = 1000004,
            CharacterSetList = 1005001,
            CustomGlyphList = 1005002,
            ScreenModeList = 1005003,
            /// <summary>
            /// Not an OPOS property; an index of its own.
            /// </summary>
            ProtectionS = 1009001
        }
    }
}
