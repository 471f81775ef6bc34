using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using BandObjectLib;
using Microsoft.Win32;

namespace NordeZo
{
    /// <summary>
    /// The toolbar band the browser creates. Its buttons come from toolbar.xml beside NordeZo.dll.
    /// </summary>
    public class NordeZo : BandObject
    {
        /// <summary>
        /// The folder of NordeZo.dll.
        /// </summary>
        public static readonly string InstalledPath = Path.GetDirectoryName(typeof(NordeZo).Assembly.Location);

        internal string toolbarFolder = InstalledPath;

        public ToolStrip Toolbar = new ToolStrip();

        private List<BaseToolbarItem> toolbarItems = new List<BaseToolbarItem>();

        public NordeZo()
        {
            Toolbar.Dock = DockStyle.Fill;
            Toolbar.GripStyle = ToolStripGripStyle.Hidden;
            Height = Toolbar.Height;
            Controls.Add(Toolbar);

            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(toolbarFolder, "toolbar.xml"));
            foreach (XmlElement item in doc.SelectNodes("/toolbar/item"))
            {
                string text = item.GetAttribute("text");
                string tooltip = item.GetAttribute("tooltip");
                // The icons are blank placeholders.
                Image icon = new Bitmap(16, 16);
                switch (item.GetAttribute("type"))
                {
                    case "AdList":
                        toolbarItems.Add(new AdListItem(this, text, tooltip, item.GetAttribute("url"), icon));
                        break;
                    case "Downloader":
                        toolbarItems.Add(new Downloader(this, text, tooltip, icon, new Bitmap(16, 16)));
                        break;
                }
            }
        }

        /// <summary>
        /// Asks the download manager to exit when the band closes, with the download button
        /// disabled so that no download starts meanwhile.
        /// </summary>
        public override void CloseDW(uint dwReserved)
        {
            foreach (BaseToolbarItem item in toolbarItems)
            {
                if (item.TypeID != ToolbarItemType.Downloader) continue;
                Downloader downloader = (Downloader)item;
                downloader.EnableDownloadButton(false);
                downloader.ExitDownloadManager();
            }
            base.CloseDW(dwReserved);
        }

        /// <summary>
        /// Opens url in the browser window the toolbar is in.
        /// </summary>
        public void SmartNavigate(string url)
        {
            object flags = 0, targetFrame = null, postData = null, headers = null;
            Explorer.Navigate(url, ref flags, ref targetFrame, ref postData, ref headers);
        }

        /// <summary>
        /// Returns the string saved under name, or null when none was saved.
        /// </summary>
        public string LoadString(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\NordeZo"))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        public void SaveString(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\NordeZo"))
            {
                key.SetValue(name, value);
            }
        }
    }
}
