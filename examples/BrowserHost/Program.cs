using System;
using System.Windows.Forms;
using SHDocVw;

namespace BrowserHost
{
    /// <summary>
    /// Does the browser's part: a window with a NordeZo band docked at its top, on the page named
    /// on the command line.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            WebBrowserClass browser = new WebBrowserClass();
            object none = null;
            browser.Navigate(args.Length > 0 ? args[0] : "about:blank", ref none, ref none, ref none, ref none);

            Form window = new Form();
            window.Text = "Browser: " + browser.LocationURL;
            window.SetBounds(0, 0, 900, 400);
            NordeZo.NordeZo band = new NordeZo.NordeZo();
            band.Explorer = browser;
            band.Dock = DockStyle.Top;
            window.Controls.Add(band);
            band.ShowDW(true);
            window.FormClosing += (sender, e) => band.CloseDW(0);
            Application.Run(window);
        }
    }
}
