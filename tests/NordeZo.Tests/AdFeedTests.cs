/*
 * Tests the ad split buttons of a band built from the shipped toolbar.xml. Each test clicks a
 * button and pumps the message loop until ad rows appear in its drop-down. It then checks how many
 * rows there are and what their texts and links are. Ads arrive asynchronously, so PumpUntil polls
 * against a deadline instead of blocking.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace NordeZo.Tests
{
    /// <summary>
    /// Needs the stand-in ad feed as http_proxy, as test.sh sets it.
    /// </summary>
    public class AdFeedTests
    {
        /// <summary>
        /// Runs Application.DoEvents and sleeps 50 ms per round, so work posted to the UI thread
        /// can finish. With seconds = 20 that is at most about 400 rounds. On timeout it returns
        /// quietly, and the assertions that follow report the failure.
        /// </summary>
        internal static void PumpUntil(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Control has no public way to raise Click, so reflection calls the protected OnClick.
        /// That fires the attached Click handlers just as a mouse click would.
        /// </summary>
        static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void FirstClickShowsFiveDifferentAdsThatNavigateThroughTheRedirect()
        {
            NordeZo band = KeywordSearchTests.NewBand();
            ToolStripSplitButton button = (ToolStripSplitButton)band.Toolbar.Items[2];

            button.PerformButtonClick();
            PumpUntil(() => button.DropDownItems.Count > 2, 20);

            // Seven items: the search entry at 0, the separator at 1 and five ad rows from index
            // 2.
            Assert.Equal(7, button.DropDownItems.Count);
            Assert.IsType<ToolStripSeparator>(button.DropDownItems[1]);
            // Each ad: picture, mall, product, price.
            Control[][] ads = button.DropDownItems.Cast<ToolStripItem>().Skip(2)
                .Select(item => ((ToolStripControlHost)item).Control.Controls.Cast<Control>().ToArray()).ToArray();
            // Five distinct product texts prove that five different ads were chosen, not one ad
            // repeated.
            Assert.Equal(5, ads.Select(ad => ad[2].Text).Distinct().Count());
            Assert.All(ads, ad => Assert.Contains("노트북", ad[2].Text));

            Click(ads[0][2]);
            string url = band.Explorer.LocationURL;
            // The shop link is URL-encoded into the redirect's redirectUrl parameter.
            Assert.Matches(@"^http://ad\.example/redirect\.php\?redirectUrl=http%3a%2f%2fshop\.example%2fitem\.php%3fid%3d\d+%26cat%3d\d+$", url);
            // The last click, on the first ad's picture, must give the same URL as its product
            // label. Clicking the second ad just before makes sure the final value came from that
            // last click.
            Click(ads[1][0]);
            Click(ads[0][0]);
            Assert.Equal(url, band.Explorer.LocationURL);
        }

        [Fact]
        public void FewerThanFiveAdsAreAllShownAndASecondClickDoesNotFetchAgain()
        {
            NordeZo band = KeywordSearchTests.NewBand();
            ToolStripSplitButton button = (ToolStripSplitButton)band.Toolbar.Items[4];

            button.PerformButtonClick();
            PumpUntil(() => button.DropDownItems.Count > 2, 20);
            // Five items means the search entry, the separator and three ads. A feed with fewer
            // than five results shows them all.
            Assert.Equal(5, button.DropDownItems.Count);

            // A second click on a filled list must add nothing. The short three-second wait only
            // gives an unwanted refetch time to show up.
            button.PerformButtonClick();
            PumpUntil(() => button.DropDownItems.Count > 5, 3);
            Assert.Equal(5, button.DropDownItems.Count);
        }

        [Fact]
        public void AKeywordWithAnAmpersandIsSentWhole()
        {
            NordeZo band = KeywordSearchTests.NewBand();
            // The item is not kept. Constructing it is enough to add a sixth button, at index 5,
            // with an empty url and no icon.
            new AdListItem(band, "키보드&마우스", "", "", null);
            ToolStripSplitButton button = (ToolStripSplitButton)band.Toolbar.Items[5];

            button.PerformButtonClick();
            PumpUntil(() => button.DropDownItems.Count > 2, 20);
            Assert.Equal(3, button.DropDownItems.Count);
            Assert.Equal("로지텍 무선 키보드&마우스 세트", ((ToolStripControlHost)button.DropDownItems[2]).Control.Controls[2].Text);
        }
    }
}
