/*
 * Checks the main window right after start, the single-instance guard, and the form refusing to
 * close while the user keeps a changed document. The guard test starts a second copy of the built
 * program from a timer tick inside SingleApplication.Run, so the first instance is running at that
 * moment. It then closes the form so that Run returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TalmeDor.Tests.Harness;

namespace TalmeDor.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsTheMainBrowserTabAndTheVersion()
        {
            var form = Start();
            try
            {
                var tabs = Tabs(form);
                var main = tabs.Pages.Single();
                Assert.Equal("Böngésző", main.Text);
                Assert.Same(main, tabs.CurrentPage);
                Assert.False(main.Closable);
                var version = typeof(MainForm).Assembly.GetName().Version;
                // The title uses the major, minor and build parts of the assembly version, with no
                // revision.
                Assert.Equal("PBR " + version.Major + "." + version.Minor + "." + version.Build, form.Text);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void SecondStartEndsWithoutAWindowWhileTheFirstRuns()
        {
            var form = Start();
            Process second = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                // WaitForExit blocks the UI thread for up to 30 seconds. The second copy is
                // expected to exit by itself with code 0; otherwise it is killed and the asserts
                // fail instead of the test hanging.
                second = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TalmeDor.exe") + "\"") { UseShellExecute = false });
                if (!second.WaitForExit(30000))
                    second.Kill();
                form.Close();
            };
            timer.Start();
            SingleApplication.Run(form);
            Assert.True(second.HasExited);
            Assert.Equal(0, second.ExitCode);
        }

        [Fact]
        public void ClosingTheWindowKeepsItOpenWhileTheUserKeepsADocument()
        {
            var form = Start();
            var doc = OpenDocument(form);
            doc.Saved = false;
            // Cancel at the save prompt keeps the document, so the form stays visible. No at the
            // second close discards it, and the form is disposed with no Word instance left in its
            // field.
            using (new Prompts(DialogResult.Cancel))
                form.Close();
            Assert.True(form.Visible);
            Assert.Contains(Tabs(form).Pages, p => p.Control is WordTab);

            using (new Prompts(DialogResult.No))
                form.Close();
            Assert.True(form.IsDisposed);
            Assert.Null(WordOf(form));
        }
    }
}
