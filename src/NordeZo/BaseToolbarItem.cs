using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NordeZo
{
    /// <summary>
    /// One entry of toolbar.xml. The subclass fills items and adds them to engine.Toolbar.
    /// </summary>
    abstract class BaseToolbarItem
    {
        protected NordeZo engine;
        protected List<ToolStripItem> items = new List<ToolStripItem>();

        protected BaseToolbarItem(NordeZo engine, Image img)
        {
            this.engine = engine;
            Image = img;
        }

        public Image Image { get; private set; }

        public abstract ToolbarItemType TypeID { get; }

        /// <summary>
        /// Takes this item's buttons off the toolbar.
        /// </summary>
        public void Reset()
        {
            foreach (ToolStripItem item in items) engine.Toolbar.Items.Remove(item);
            items.Clear();
        }
    }
}
