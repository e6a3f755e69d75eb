namespace IXVEVO {
    using System.Runtime.InteropServices;

    /// <summary>
    /// The COM event interface of POSLDisplay. Status updates reach the host through
    /// CSControlEvent instead, so it declares no members.
    /// </summary>
    [Guid("C033B64C-3AE0-4C25-9E10-47D77CA2507F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true)]
    public interface IPOSLDisplayEvents {
    }
}
