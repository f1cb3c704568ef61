/*
 * Drives the main form through its browser navigation hook to check two things: portal document
 * links are downloaded into Word tabs, and saving in Word uploads the document to the portal.
 * Follow fakes a navigation by invoking the browser's private OnNavigating with a link on the
 * portal port. Download puts a file in the portal's data folder, follows the open link for it and
 * pumps messages until a new tab appears. Each test runs its own portal process and form, and
 * closes the form in finally while answering No, so any save prompt at close is declined.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TalmeDor.Tests.Harness;
using Word = Microsoft.Office.Interop.Word;

namespace TalmeDor.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// The args come back so callers can read Cancel. The tests expect true for links the
        /// program handles itself and false for the one it leaves to the browser.
        /// </summary>
        static WebBrowserNavigatingEventArgs Follow(MainForm form, string link)
        {
            var e = new WebBrowserNavigatingEventArgs(new Uri("http://127.0.0.1:18765" + link), "");
            Call(MainBrowserTab(form).WebBrowser, "OnNavigating", e);
            return e;
        }

        /// <summary>
        /// Counting pages before the link is followed lets Pump wait for exactly one new tab. The
        /// document returned is the one in whichever tab is current afterwards, so this relies on
        /// the new Word tab being selected.
        /// </summary>
        static Word.Document Download(MainForm form, StandIn portal, Guid guid, byte[] content)
        {
            File.WriteAllBytes(Path.Combine(portal.Data, guid + ".doc"), content);
            var pages = Tabs(form).Pages.Count;
            Assert.True(Follow(form, "/abc/megnyit.aspx?filename=" + guid + ".doc").Cancel);
            Pump(() => Tabs(form).Pages.Count > pages);
            return ((WordTab)Tabs(form).CurrentPage.Control).MyDoc;
        }

        [Fact]
        public void LinkDownloadsTheDocumentIntoAWordTabOnce()
        {
            using (var portal = new StandIn("Portal", PortalPort))
            {
                var form = Start();
                try
                {
                    var guid = Guid.NewGuid();
                    var doc = Download(form, portal, guid, new byte[] { 4, 5, 6 });
                    // The local copy lands in the temp folder, named after the GUID with an _00
                    // suffix, and holds exactly the bytes the portal served.
                    Assert.Equal(Path.GetTempPath() + guid + "_00.doc", doc.FullName);
                    Assert.Equal(new byte[] { 4, 5, 6 }, File.ReadAllBytes(doc.FullName));

                    using (var prompts = new Prompts(DialogResult.OK))
                    {
                        // A second link to the same GUID, in a different link form, is cancelled
                        // with a single message box and no new tab. That keeps the count at two:
                        // the main browser tab plus the Word tab.
                        Assert.True(Follow(form, "/abc/" + guid + ".doc").Cancel);
                        Assert.Equal("TalmeDor - " + guid + ".doc: A dokumentum már nyitva van!", prompts.Texts.Single());
                    }
                    Assert.Equal(2, Tabs(form).Pages.Count);
                    // A .doc link whose name is not a GUID is not cancelled.
                    Assert.False(Follow(form, "/abc/leiras.doc").Cancel);
                }
                finally
                {
                    using (new Prompts(DialogResult.No))
                        form.Close();
                }
            }
        }

        [Fact]
        public void SavingInWordUploadsTheDocument()
        {
            using (var portal = new StandIn("Portal", PortalPort))
            {
                var form = Start(out var errors);
                try
                {
                    var guid = Guid.NewGuid();
                    var doc = Download(form, portal, guid, new byte[] { 8, 9 });
                    var onPortal = Path.Combine(portal.Data, guid + ".doc");
                    // Deleting the portal copy first means the read below can only succeed if the
                    // save uploaded the bytes again.
                    File.Delete(onPortal);
                    bool wordSaves = true;
                    // The assert below expects cancel to be set already when this handler runs, so
                    // Word's own save of the temp file does not go ahead.
                    WordOf(form).DocumentBeforeSave += (Word.Document d, ref bool ui, ref bool cancel) => wordSaves = !cancel;
                    doc.Save();
                    Assert.Equal(new byte[] { 8, 9 }, File.ReadAllBytes(onPortal));
                    Assert.False(wordSaves);

                    // The portal refuses an empty document.
                    var empty = Download(form, portal, Guid.NewGuid(), new byte[0]);
                    using (var prompts = new Prompts(DialogResult.No))
                    {
                        empty.Save();
                        Assert.StartsWith("Alkalmazás Szolgáltató Központ: A dokumentum szerverre mentése sikertelen!", prompts.Texts.Single());
                    }
                    // Yes to a local copy, then Cancel in its file dialog, which runs on a thread of
                    // its own: no copy is written, so the failed upload is the only error.
                    var errorCount = errors.Count;
                    using (new Prompts(DialogResult.Yes))
                    using (new System.Threading.Timer(_ =>
                    {
                        // The timer fires on a pool thread, so the Cancel answer is marshalled to
                        // the dialog's thread with BeginInvoke. ToList snapshots OpenForms before
                        // any dialog closes.
                        foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Mentés...").ToList())
                            dialog.BeginInvoke((Action)(() => dialog.DialogResult = DialogResult.Cancel));
                    }, null, 100, 100))
                        empty.Save();
                    // Exactly one more queued error, the failed upload; the cancelled local copy
                    // adds none.
                    Assert.Equal(errorCount + 1, errors.Count);

                    // Closing a changed document with Yes uploads it; a failed upload keeps it open.
                    empty.Saved = false;
                    // ClosePage returns false because uploading the empty document fails, so its
                    // tab remains.
                    using (new Prompts(DialogResult.Yes))
                        Assert.False(Tabs(form).ClosePage(Tabs(form).CurrentPage));
                    doc.Saved = false;
                    // The portal copy is removed again so that its reappearance below can only
                    // come from this close.
                    File.Delete(onPortal);
                    // The first document's tab is no longer current, so it is found through its
                    // Word document.
                    var docPage = Tabs(form).Pages.Single(p => p.Control is WordTab w && w.MyDoc == doc);
                    using (new Prompts(DialogResult.Yes))
                        Assert.True(Tabs(form).ClosePage(docPage));
                    Assert.True(File.Exists(onPortal));
                }
                finally
                {
                    using (new Prompts(DialogResult.No))
                        form.Close();
                }
            }
        }
    }
}
