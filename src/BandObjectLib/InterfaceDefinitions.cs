using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BandObjectLib
{
    /// <summary>
    /// Sequential layout matching the Win32 MSG structure, so it can be passed by ref to the
    /// IInputObject methods.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public System.Drawing.Point pt;
    }

    /// <summary>
    /// Flags for the browser's Navigate call; values can be combined with OR.
    /// </summary>
    [Flags]
    public enum BrowserNavConstants : int
    {
        navOpenInNewWindow = 0x0001,//Display the results in a new window.
        navOpenInBackgroundTab = 0x1000,//Causes the new tab to be opened in the background. IE7: Windows Vista only.
        navNoHistory = 0x0002,//Do not add the resource to the history list.
        navNoReadFromCache = 0x0004,//Do not read from the disk cache for this navigation.
        navNoWriteToCache = 0x0008,//Do not write to the disk cache for this navigation.
        navAllowAutosearch = 0x0010,//If the resource is not found, autosearch from the address bar.
        navBrowserBar = 0x0020,//Navigate to the Uniform Resource Locator (URL) in a browser bar. A browser bar can be, for example, the Search bar or the Favorites bar.
        navHyperlink = 0x0040 //Navigation is a result of a hyperlink.
    }

    /// <summary>
    /// Mask bits telling which DESKBANDINFO fields the band site asks for.
    /// </summary>
    [Flags]
    public enum DBIM : uint
    {
        MINSIZE = 0x0001,
        MAXSIZE = 0x0002,
        INTEGRAL = 0x0004,
        ACTUAL = 0x0008,
        TITLE = 0x0010,
        MODEFLAGS = 0x0020,
        BKCOLOR = 0x0040
    }

    /// <summary>
    /// Mode flags for the band's DESKBANDINFO mode field. They can be combined.
    /// </summary>
    [Flags]
    public enum DBIMF : uint
    {
        NORMAL = 0x0000,
        FIXED = 0x0001,
        FIXEDBMP = 0x0004,
        VARIABLEHEIGHT = 0x0008,
        UNDELETEABLE = 0x0010,
        DEBOSSED = 0x0020,
        BKCOLOR = 0x0040,
        USECHEVRON = 0x0080,
        BREAK = 0x0100,
        ADDTOFRONT = 0x0200,
        TOPALIGN = 0x0400,
        NOGRIPPER = 0x0800,
        ALWAYSGRIPPER = 0x1000,
        NOMARGINS = 0x2000
    }

    /// <summary>
    /// Chooses where the band object may be shown. Values are flags and can be combined.
    /// </summary>
    [Serializable]
    [Flags]
    public enum BandObjectStyle : uint
    {
        Vertical = 1,
        Horizontal = 2,
        ExplorerToolbar = 4,
        TaskbarToolBar = 8,
    }

    /// <summary>
    /// The GUID and method order must match the COM interface, because calls go through its vtable.
    /// With PreserveSig the HRESULT comes back as an int instead of an exception, so S_OK (0) and
    /// S_FALSE (1) can be returned directly.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("68284FAA-6A48-11D0-8C78-00C04FD918B4")]
    public interface IInputObject
    {
        void UIActivateIO(int fActivate, ref MSG msg);
        [PreserveSig]
        int HasFocusIO();
        [PreserveSig]
        int TranslateAcceleratorIO(ref MSG msg);
    }

    /// <summary>
    /// Method order must follow the COM vtable. GetWindow and ContextSensitiveHelp come first
    /// because IDockingWindow extends IOleWindow, whose methods precede its own.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("012DD920-7B26-11D0-8CA9-00A0C92DBFE8")]
    public interface IDockingWindow
    {
        // Return the HWND of the window being hosted.
        void GetWindow(out IntPtr phwnd);

        // Required if we want to enter context-sensitive help mode.
        // Can return E_NOTIMPL. The Band Site currently does not call this.
        void ContextSensitiveHelp(
            [In]
            bool fEnterMode);

        // Show or hide a window.
        void ShowDW(
            [In]
            bool fShow);

        // Close the window.
        void CloseDW(
            [In]
            uint dwReserved);

        // Don't actually resize the window, just give back the requested
        // dimensions in pRect.
        void ResizeBorderDW(
            IntPtr prcBorder,
            [In]
            [MarshalAs(UnmanagedType.IUnknown)]
            object punkToolbarSite,
            bool fReserved);
    }
}
