/*
 * Runs the whole program twice through its assembly entry point, against portal and mail
 * processes. The first run checks that errors queued during a run are mailed when it exits; the
 * second, with nothing queued, must mail nothing. RunProgram answers every message box with OK. It
 * also closes the main form as soon as that form's browser tab exists, so each run can end.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TalmeDor.Tests.Harness;

namespace TalmeDor.Tests
{
    public class ErrorReportTests
    {
        static void RunProgram()
        {
            using (new Prompts(DialogResult.OK))
            using (var closer = new Timer { Interval = 100 })
            {
                closer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                    if (form != null && MainBrowserTab(form) != null)
                        form.Close();
                };
                closer.Start();
                // Invoke runs the program's own message loop on this thread; the Windows Forms
                // timer ticks inside that loop, which is how the closer reaches the form.
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
            }
        }

        [Fact]
        public void QueuedErrorsAreMailedAtExit()
        {
            using (var portal = new StandIn("Portal", PortalPort))
            using (var mail = new StandIn("Mail", MailPort))
            {
                // Adds the mail process's certificate to the current user's store before the
                // program talks to it.
                Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + Path.Combine(mail.Data, "localhost.pem") + "\"") { UseShellExecute = false }).WaitForExit();
                var versionFile = Path.Combine(portal.Data, "TalmeDor.version");
                // A server version one minor step ahead makes this run queue an error. The next
                // run, with the file deleted, queues none, so exactly one message file is expected
                // in the end.
                File.WriteAllText(versionFile, VersionCheckTests.AssemblyVersion(1));
                RunProgram();
                var sent = Directory.GetFiles(mail.Data, "*.eml").Single();
                File.Delete(versionFile);
                RunProgram();
                Assert.Single(Directory.GetFiles(mail.Data, "*.eml"));

                // Header and body are split at the first blank line. The body is base64 UTF-8
                // text, decoded and split into lines for the checks below.
                var parts = File.ReadAllText(sent).Replace("\r\n", "\n").Split(new[] { "\n\n" }, 2, System.StringSplitOptions.None);
                Assert.Contains("From: bugreport@mail.example\n", parts[0]);
                Assert.Contains("To: developer@mail.example\n", parts[0]);
                Assert.Contains("Subject: TalmeDor - error list\n", parts[0]);
                Assert.Contains("Content-Transfer-Encoding: base64", parts[0]);
                var body = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(parts[1])).Split('\n');
                Assert.Contains("TalmeDor - " + VersionCheckTests.AssemblyVersion(), body);
                Assert.Contains("Word version: ", body);
                Assert.Contains("Hiba a verzió ellenőrzés közben", body);
                Assert.Contains(body, line => line.Contains(VersionCheckTests.AssemblyVersion(1)));
            }
        }
    }
}
