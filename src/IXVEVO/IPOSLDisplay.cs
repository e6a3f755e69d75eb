/*
 * Declares the COM-visible interface of a line display service. Its members open, claim and
 * release the device, and write, scroll and read text. Others manage windows, glyphs, bitmaps,
 * descriptors, firmware and statistics, and get or set properties by numeric index. Most methods
 * return an int.
 */
namespace IXVEVO {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Dual lets clients bind through the vtable or through IDispatch. The fixed GUID is the
    /// interface ID clients bind by. Member order sets the vtable layout, so reordering or
    /// inserting members breaks early-bound clients.
    /// </summary>
    [Guid("BD0B6966-D2A7-41EA-8CBD-B2661A327C34"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface IPOSLDisplay {
        bool SendStatusUpdate(int Data);
        int CheckHealth(int Level);
        int ClaimDevice(int Timeout);
        int ClearDescriptors();
        int ClearText();
        int CloseService();
        int COFreezeEvents(bool Freeze);
        int CompareFirmwareVersion(string FirmwareFileName);
        int CreateWindow(int ViewportRow, int ViewportColumn, int ViewportHeight, int ViewportWidth, int WindowHeight, int WindowWidth);
        int DefineGlyph(int GlyphCode, string Glyph);
        int DestroyWindow();
        int DirectIO(int Command, ref int pData, ref string pString);
        int DisplayBitmap(string FileName, int Width, int AlignmentX, int AlignmentY);
        int DisplayText(string Data, int Attribute);
        int DisplayTextAt(int Row, int Column, string Data, int Attribute);
        int GetPropertyNumber(int PropIndex);
        int OpenService(string DeviceClass, string inDeviceName, ref object pDispatch);
        int ReadCharacterAtCursor(ref int pChar);
        int RefreshWindow(int Window);
        int ReleaseDevice();
        int ResetStatistics(string StatisticsBuffer);
        int ScrollText(int Direction, int Units);
        int SetBitmap(int BitmapNumber, string FileName, int Width, int AlignmentX, int AlignmentY);
        int SetDescriptor(int Descriptor, int Attribute);
        int UpdateFirmware(string FirmwareFileName);
        int UpdateStatistics(string StatisticsBuffer);
        string GetPropertyString(int PropIndex);
        void RetrieveStatistics(ref string pStatisticsBuffer);
        void SetPropertyNumber(int PropIndex, int Number);
        void SetPropertyString(int PropIndex, string String);
        void StatusUpdateEvent(int Status);
    }
}
