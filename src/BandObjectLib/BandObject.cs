using System;
using System.Windows.Forms;
using SHDocVw;

namespace BandObjectLib
{
    /// <summary>
    /// Base of a band that the browser hosts. The browser sets Explorer and calls the two
    /// interfaces on it.
    /// </summary>
    public class BandObject : UserControl, IDockingWindow, IInputObject
    {
        /// <summary>
        /// The browser the band sits in, set by the host.
        /// </summary>
        public WebBrowserClass Explorer { get; set; }

        public void GetWindow(out IntPtr phwnd)
        {
            phwnd = Handle;
        }

        public void ContextSensitiveHelp(bool fEnterMode)
        {
        }

        public void ShowDW(bool fShow)
        {
            if (fShow) Show();
            else Hide();
        }

        public virtual void CloseDW(uint dwReserved)
        {
            Dispose();
        }

        public void ResizeBorderDW(IntPtr prcBorder, object punkToolbarSite, bool fReserved)
        {
        }

        public void UIActivateIO(int fActivate, ref MSG msg)
        {
            if (fActivate != 0) Focus();
        }

        public int HasFocusIO()
        {
            return ContainsFocus ? 0 : 1;
        }

        public int TranslateAcceleratorIO(ref MSG msg)
        {
            return 1;
        }
    }
}
