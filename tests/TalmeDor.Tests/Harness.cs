/*
 * Shared plumbing for every test class. It builds and shows the main form, reads and calls its
 * non-public members by reflection, and pumps the message loop until a condition holds. It also
 * starts stub server processes and answers message boxes from a timer. Tests run one at a time
 * because they share fixed ports, the temp folder and the running Word instances. Start installs a
 * Windows Forms synchronization context before the form exists, so callbacks posted to it run on
 * the test thread whenever Pump processes messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TalmeDor;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalmeDor.Tests
{
    /// <summary>
    /// Starts the program's parts as Program joins them, reaches their private members, and
    /// answers the message boxes that they show.
    /// </summary>
    static class Harness
    {
        public const int PortalPort = 18765, MailPort = 12525;

        public static readonly string Root = FindRoot();
        /// <summary>
        /// The build configuration is the grandparent name of the output folder: ".../bin/Debug/x/"
        /// is trimmed to ".../bin/Debug/x", whose Parent is Debug. The stubs are looked up under
        /// the same configuration.
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the output folder to the one holding the solution file; if none is
            // found, dir becomes null and this throws.
            while (!File.Exists(Path.Combine(dir.FullName, "TalmeDor.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static MainForm Start(out Queue<ErrorMessage> errors)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Word.ApplicationClass wordApp = null;
            errors = new Queue<ErrorMessage>();
            var form = new MainForm(ref wordApp, errors);
            form.Show();
            // Start returns once the main browser tab exists, or when Pump's timeout runs out.
            Pump(() => MainBrowserTab(form) != null);
            return form;
        }

        public static MainForm Start()
        {
            return Start(out _);
        }

        public static BrowserTab MainBrowserTab(MainForm form)
        {
            return Field<BrowserTab>(form, "_mainBrowserTab");
        }

        public static CustomTab.PageCollection Tabs(MainForm form)
        {
            return Field<CustomTab.PageCollection>(form, "tabControl");
        }

        public static T Field<T>(object target, string name)
        {
            // Only the runtime type is searched, so a private field declared on a base class is
            // not found; GetField then returns null and GetValue throws.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Matching is by name and argument count alone; Single throws when no method, or more
            // than one, fits.
            var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(target, args);
        }

        public static void Pump(Func<bool> until, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            // Stops when the condition holds or the time runs out. A timeout is not an error here,
            // so it is the caller's next step that fails. The last DoEvents handles whatever the
            // final step queued.
            while (!until() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Opens a portal document as BrowserTab hands on a finished download.
        /// </summary>
        public static Word.Document OpenDocument(MainForm form, byte[] content = null)
        {
            // Mirrors the download path: the temp file is named after the GUID with _00, the GUID
            // is registered as open with the form, and the private OnDocDownloaded handler
            // receives that file. The new Word tab is expected to be current afterwards.
            var guid = Guid.NewGuid();
            var file = Path.GetTempPath() + guid + "_00.doc";
            File.WriteAllBytes(file, content ?? new byte[] { 1, 2, 3 });
            form.AddToOpenDocument(guid, "abc/");
            Call(MainBrowserTab(form), "OnDocDownloaded", new DocDownloadedEventArgs(file, "abc/"));
            return ((WordTab)Tabs(form).CurrentPage.Control).MyDoc;
        }

        public static Word.ApplicationClass WordOf(MainForm form)
        {
            return Field<Word.ApplicationClass>(form, "_wordApp");
        }

        /// <summary>
        /// Clicks the tab of a page, or its close mark.
        /// </summary>
        public static void ClickTab(CustomTab.PageCollection tabs, CustomTab.TabPage page, bool onCloseMark)
        {
            var tab = tabs.TabRectangles()[tabs.Pages.IndexOf(page)];
            // The click goes to the centre of the close mark, or to a one-pixel spot 4 pixels
            // inside the tab's top-left corner.
            var at = onCloseMark ? CustomTab.PageCollection.CloseMarkRectangle(tab) : new System.Drawing.Rectangle(tab.X + 4, tab.Y + 4, 1, 1);
            Call(tabs, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, at.X + at.Width / 2, at.Y + at.Height / 2, 0));
        }

        /// <summary>A running stand-in of stubs/, with its data folder.</summary>
        public sealed class StandIn : IDisposable
        {
            readonly Process _process;
            /// <summary>
            /// A fresh folder under temp, passed to the process as its data folder.
            /// </summary>
            public readonly string Data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            public StandIn(string name, int port)
            {
                Directory.CreateDirectory(Data);
                // Runs the stub's built DLL from the same configuration as the tests, with the
                // port and data folder as arguments.
                var info = new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\"",
                    Path.Combine(Root, "stubs", name, "bin", Configuration, "net10.0", name + ".dll"), port, Data))
                { UseShellExecute = false };
                // Every stub process gets the Mail stub's OpenSSL config through this variable.
                info.EnvironmentVariables["OPENSSL_CONF"] = Path.Combine(Root, "stubs", "Mail", "openssl.cnf");
                _process = Process.Start(info);
                var watch = Stopwatch.StartNew();
                // Waits until a TCP connect to the port succeeds. The test fails after 30 seconds,
                // or at once if the process has exited. Anything already listening on that port
                // also ends the wait.
                while (!Listening(port))
                {
                    Assert.True(watch.ElapsedMilliseconds < 30000 && !_process.HasExited, name + " did not start");
                    Thread.Sleep(100);
                }
            }

            static bool Listening(int port)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }

            public void Dispose()
            {
                // Waiting for exit after Kill frees the port before the next test starts its own
                // instance.
                _process.Kill();
                _process.WaitForExit();
            }
        }

        /// <summary>
        /// Answers each message box that opens while it runs with the next of the given answers
        /// (then with the last), and keeps their texts.
        /// </summary>
        public sealed class Prompts : IDisposable
        {
            /// <summary>
            /// A Windows Forms timer ticks on the thread that created it, and only while that
            /// thread pumps messages. A modal message box's own loop does that, which is when the
            /// boxes get answered.
            /// </summary>
            readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
            readonly Queue<DialogResult> _answers;
            DialogResult _last;
            public readonly List<string> Texts = new List<string>();

            public Prompts(params DialogResult[] answers)
            {
                _answers = new Queue<DialogResult>(answers);
                _timer.Tick += (s, e) =>
                {
                    // Message boxes are recognised by the name of their form type and the proxy
                    // dialog by its type; only visible ones count. The list is copied because
                    // closing a box changes OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => (f.GetType().Name == "MessageBoxForm" || f is ProxySettings) && f.Visible).ToList())
                    {
                        // The recorded text is the caption, a colon and the private msgbox_text
                        // value; that part is empty when the form has no such field.
                        Texts.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(box));
                        // With answers (Yes, No), the first box gets Yes and every later one No.
                        // With no answers at all, _last stays at its default, DialogResult.None.
                        if (_answers.Count > 0)
                            _last = _answers.Dequeue();
                        box.DialogResult = _last;
                    }
                };
                _timer.Start();
            }

            public void Dispose()
            {
                _timer.Dispose();
            }
        }
    }
}
