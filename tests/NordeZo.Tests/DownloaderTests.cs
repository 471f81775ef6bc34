using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace NordeZo.Tests
{
    /// <summary>
    /// Needs the native stand-ins that build.sh puts beside NordeZo.dll.
    /// </summary>
    public class DownloaderTests : IDisposable
    {
        const string Video = "http://video.example/clips/sea.mp4";
        /// <summary>
        /// The list holds one name|extension|url line per video handed over, as the assertions
        /// below expect.
        /// </summary>
        static readonly string List = Path.Combine(NordeZo.InstalledPath, "downloads.txt");

        /// <summary>
        /// dup and dup2 from libc let a test point file descriptor 1 at a file, so a child process
        /// that inherits standard output writes there.
        /// </summary>
        [DllImport("libc")]
        static extern int dup(int fd);

        [DllImport("libc")]
        static extern int dup2(int fd, int fd2);

        /// <summary>
        /// xUnit creates a new instance for each test, so calling Dispose here also clears a
        /// manager or list left by an earlier, aborted run.
        /// </summary>
        public DownloaderTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            foreach (Process manager in Managers())
            {
                // WaitForExit makes sure the next GetProcessesByName no longer sees the killed
                // process.
                manager.Kill();
                manager.WaitForExit();
            }
            // File.Delete does not throw when the file is absent, so the cleanup also works on an
            // empty folder.
            File.Delete(List);
        }

        static Process[] Managers()
        {
            // Matching is by process name alone, so any process with this name counts as a
            // manager. The windowless test relies on that.
            return Process.GetProcessesByName("SynonoDownloadManager");
        }

        static string[] WaitForList()
        {
            // A trailing newline shows the line was written out in full. After 10 seconds an empty
            // array is returned, so the caller's Assert.Equal reports the miss.
            AdFeedTests.PumpUntil(() => File.Exists(List) && File.ReadAllText(List).EndsWith("\n"), 10);
            return File.Exists(List) ? File.ReadAllLines(List) : new string[0];
        }

        static string Today()
        {
            // Short date in the current culture. The agree test expects the band to save exactly
            // this string, and saving it beforehand keeps the notice away in tests that never
            // answer it.
            return string.Format("{0:d}", DateTime.Now);
        }

        [Fact]
        public void DownloadClickHandsTheVideoOfThePageToTheManager()
        {
            NordeZo band = KeywordSearchTests.NewBand("http://video.example/clips/index.html");
            band.SaveString("dateCopyrightNotification", Today());

            band.Toolbar.Items[0].PerformClick();
            // On the HTML page the click hands nothing over and no manager is started.
            Assert.Empty(Managers());

            // No parser in the folder.
            band.toolbarFolder = Path.GetTempPath();
            band.Toolbar.Items[0].PerformClick();
            // Restored at once so the later click finds the parser again.
            band.toolbarFolder = NordeZo.InstalledPath;
            Assert.Empty(Managers());

            object none = null;
            band.Explorer.Navigate(Video, ref none, ref none, ref none, ref none);
            band.Toolbar.Items[0].PerformClick();
            // The name and extension are split from the clip's file name, sea.mp4.
            Assert.Equal(new[] { "sea|mp4|" + Video }, WaitForList());
        }

        [Fact]
        public void CopyrightNoticeDeclinedSendsNothingAndAgreedSavesTheDate()
        {
            NordeZo band = KeywordSearchTests.NewBand(Video);
            // An old saved date makes the notice due on the next download click.
            band.SaveString("dateCopyrightNotification", "2000-01-01");
            int shown = 0;
            bool agree = false;
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
            answer.Interval = 200;
            // The timer ticks inside the modal loop of ShowDialog. It counts each open notice and
            // presses Cancel or the agree button according to the agree flag.
            answer.Tick += (sender, e) =>
            {
                foreach (FormCopyright form in Application.OpenForms.OfType<FormCopyright>().ToArray())
                {
                    shown++;
                    ((Button)(agree ? form.AcceptButton : form.CancelButton)).PerformClick();
                }
            };
            answer.Start();

            band.Toolbar.Items[0].PerformClick();
            Assert.Equal(1, shown);
            // Declining leaves the old date in place and starts no manager.
            Assert.Equal("2000-01-01", band.LoadString("dateCopyrightNotification"));
            Assert.Empty(Managers());

            agree = true;
            band.Toolbar.Items[0].PerformClick();
            answer.Stop();
            // The notice appears a second time, and this time agreeing saves today's date and
            // hands the video over.
            Assert.Equal(2, shown);
            Assert.Equal(Today(), band.LoadString("dateCopyrightNotification"));
            Assert.Equal(new[] { "sea|mp4|" + Video }, WaitForList());
        }

        [Fact]
        public void ListClickStartsOneManagerAndAsksItForTheList()
        {
            NordeZo band = KeywordSearchTests.NewBand();
            // Written beforehand so the manager has a known list to print.
            File.WriteAllText(List, "old|flv|http://video.example/old.flv\n");
            string output = Path.GetTempFileName();

            // The manager prints to the standard output it inherits, here a file.
            int stdout = dup(1);
            // The saved copy of fd 1 is kept for restoring later. The FileStream can close right
            // after dup2, because fd 1 then holds its own reference to the file.
            using (FileStream file = File.Create(output))
            {
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
            }
            try
            {
                // The first click starts the manager. The second must reuse it, yet both ask for
                // the list.
                band.Toolbar.Items[1].PerformClick();
                band.Toolbar.Items[1].PerformClick();
            }
            finally
            {
                // Restored in finally so the test runner's own output comes back even if a click
                // throws.
                dup2(stdout, 1);
            }

            string expected = "download list:\nold|flv|http://video.example/old.flv\n";
            AdFeedTests.PumpUntil(() => File.ReadAllText(output).EndsWith(expected + expected), 10);
            // The extra half second lets any stray output land before the exact comparison. A
            // single "is open" line shows the manager was started once.
            Thread.Sleep(500);
            Assert.Equal("Synono Download Manager is open\n" + expected + expected, File.ReadAllText(output));
            Assert.Single(Managers());
            File.Delete(output);
        }

        [Fact]
        public void ClicksGiveUpWhenTheManagerRunsWithoutItsWindow()
        {
            // /bin/sleep copied under the manager's file name gives a process with that name that
            // runs for 60 seconds without the manager's window.
            string manager = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "windowless")).FullName, "SynonoDownloadManager.exe");
            File.Copy("/bin/sleep", manager, true);
            Process.Start(manager, "60");
            // Clicks run on a background thread so a hang cannot stall the test run. Join within
            // 40 seconds proves both clicks give up, and the missing list shows nothing was handed
            // over.
            Thread clicks = new Thread(() =>
            {
                NordeZo band = KeywordSearchTests.NewBand(Video);
                band.SaveString("dateCopyrightNotification", Today());
                band.Toolbar.Items[1].PerformClick();
                band.Toolbar.Items[0].PerformClick();
            });
            clicks.IsBackground = true;
            clicks.Start();
            Assert.True(clicks.Join(40000));
            Assert.False(File.Exists(List));
        }

        [Fact]
        public void ClosingTheBandMakesTheManagerExit()
        {
            NordeZo band = KeywordSearchTests.NewBand();
            ToolStripItem download = band.Toolbar.Items[0];
            band.Toolbar.Items[1].PerformClick();
            Assert.Single(Managers());

            band.CloseDW(0);

            // CloseDW disables the download button before asking the manager to exit, and the
            // manager must be gone within 5 seconds.
            Assert.False(download.Enabled);
            AdFeedTests.PumpUntil(() => Managers().Length == 0, 5);
            Assert.Empty(Managers());
            Downloader downloader = new Downloader(KeywordSearchTests.NewBand(), "", "", null, null);
            // With no manager left, ExitDownloadManager on a fresh Downloader still reports
            // success.
            Assert.True(downloader.ExitDownloadManager());
        }
    }
}
