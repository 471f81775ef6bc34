/*
 * Checks the toolbar built from the shipped toolbar.xml and the search menu of the first ad
 * button. NewBand is shared by all three test classes. The assembly attribute turns off parallel
 * runs, since the tests share the saved registry values, the manager process and the downloads
 * file.
 */
using System.Linq;
using System.Windows.Forms;
using SHDocVw;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NordeZo.Tests
{
    public class KeywordSearchTests
    {
        /// <summary>
        /// A band built from the shipped toolbar.xml, in a browser on the given page.
        /// </summary>
        internal static NordeZo NewBand(string page = "about:blank")
        {
            // Navigating first gives LocationURL a value before the band exists, so tests can read
            // the page at once.
            WebBrowserClass browser = new WebBrowserClass();
            object none = null;
            browser.Navigate(page, ref none, ref none, ref none, ref none);
            // The constructor only reads toolbar.xml and never touches Explorer, so setting
            // Explorer afterwards is enough.
            NordeZo band = new NordeZo();
            band.Explorer = browser;
            return band;
        }

        [Fact]
        public void ToolbarHoldsTheItemsOfToolbarXmlInFileOrder()
        {
            NordeZo band = NewBand();
            ToolStripItem[] items = band.Toolbar.Items.Cast<ToolStripItem>().ToArray();

            // Texts follow toolbar.xml order: the downloader's two buttons, then the three ad
            // keywords.
            Assert.Equal(new[] { "동영상 다운로드", "목록", "노트북", "디지털카메라", "운동화" }, items.Select(i => i.Text));
            Assert.All(items.Take(2), i => Assert.IsType<ToolStripButton>(i));
            Assert.All(items.Skip(2), i => Assert.IsType<ToolStripSplitButton>(i));
        }

        [Fact]
        public void SearchEntriesNavigateToTheAffiliateSiteAndThePortals()
        {
            NordeZo band = NewBand();
            ToolStripSplitButton button = (ToolStripSplitButton)band.Toolbar.Items[2];
            // Entry 0 of each ad split button is the search menu. Its own click opens the
            // affiliate search with the keyword appended unencoded.
            ToolStripMenuItem search = (ToolStripMenuItem)button.DropDownItems[0];

            search.PerformClick();
            Assert.StartsWith("http://search.example/ilikeclick/?ec=YOUR_AFFILIATE_ID&", band.Explorer.LocationURL);
            Assert.EndsWith("&query=노트북", band.Explorer.LocationURL);

            // Two portal URLs carry the keyword percent-encoded in lowercase hex and two carry it
            // as raw text, so the encoding is chosen per portal.
            string[] expected =
            {
                "http://www.google.co.kr/search?complete=1&hl=ko&q=%eb%85%b8%ed%8a%b8%eb%b6%81&lr=&aq=f&aqi=&aql=&oq=&gs_rfai=",
                "http://search.naver.com/search.naver?where=nexearch&sm=osd&ie=UTF-8&query=%eb%85%b8%ed%8a%b8%eb%b6%81",
                "http://search.daum.net/search?w=tot&q=노트북",
                "http://search.nate.com/search/all.html?nq=&s=&sc=&afc=&j=&thr=frs&q=노트북",
            };
            Assert.Equal(4, search.DropDownItems.Count);
            // The submenu order must match this array, since each click is checked against the URL
            // at the same index.
            for (int i = 0; i < 4; i++)
            {
                search.DropDownItems[i].PerformClick();
                Assert.Equal(expected[i], band.Explorer.LocationURL);
            }
        }
    }
}
