/*
 * Covers the Word side of portal documents: opening one through the private OnDocDownloaded
 * handler, the save prompt when a changed one is closed, documents opened in Word directly, and a
 * failed download. Closing the last portal document deletes its temp file and releases Word, so
 * the next open gets a new Word instance. Each test closes the form in finally, answering No where
 * a document may still be open.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static TalmeDor.Tests.Harness;
using Word = Microsoft.Office.Interop.Word;

namespace TalmeDor.Tests
{
    public class WordTests
    {
        [Fact]
        public void DocumentOpensInAWordTabAndClosingTheTabClosesItAndWord()
        {
            var form = Start();
            try
            {
                var tabs = Tabs(form);
                var doc = OpenDocument(form);
                var word = WordOf(form);
                Assert.Contains(doc, word.Documents.Cast<Word.Document>());
                // The tab takes the document's name and, unlike the main browser tab, can be
                // closed.
                Assert.Equal(doc.Name, tabs.CurrentPage.Text);
                Assert.True(tabs.CurrentPage.Closable);
                Assert.Equal(word.Version, form.WordVersion);

                // Closing the only document deletes its temp copy and drops Word: the form's field
                // becomes null and the instance leaves Running.
                Assert.True(tabs.ClosePage(tabs.CurrentPage));
                Assert.False(File.Exists(doc.FullName));
                Assert.Null(WordOf(form));
                Assert.DoesNotContain(word, Word.ApplicationClass.Running);

                OpenDocument(form);
                Assert.NotSame(word, WordOf(form));
            }
            finally
            {
                using (new Prompts(DialogResult.No))
                    form.Close();
            }
        }

        [Fact]
        public void ClosingAChangedDocumentAsksWhetherToSave()
        {
            var form = Start(out var errors);
            try
            {
                var tabs = Tabs(form);
                var doc = OpenDocument(form);
                doc.Saved = false;
                using (var prompts = new Prompts(DialogResult.Cancel))
                {
                    // Cancel at the single save prompt keeps both the tab and the document. No
                    // afterwards closes it without saving, deletes the file and queues no error.
                    Assert.False(tabs.ClosePage(tabs.CurrentPage));
                    Assert.Equal("Alkalmazás Szolgaltató Központ: Menti a dokumentum módosításait?", prompts.Texts.Single());
                }
                Assert.Contains(doc, WordOf(form).Documents.Cast<Word.Document>());

                using (new Prompts(DialogResult.No))
                    Assert.True(tabs.ClosePage(tabs.CurrentPage));
                Assert.False(File.Exists(doc.FullName));
                Assert.Empty(errors);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void DocumentsOfWordItselfAreClosedOrReopenedApart()
        {
            var form = Start();
            try
            {
                var portalDoc = OpenDocument(form);
                var word = WordOf(form);
                object other = Path.GetTempFileName(), missing = Missing.Value;
                // A file opened and a document created in the form's Word instance do not stay in
                // it; only the portal document remains.
                var opened = word.Documents.OpenOld(ref other, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                var created = word.Documents.AddOld(ref missing, ref missing);
                Assert.Equal(new[] { portalDoc }, word.Documents.Cast<Word.Document>());

                // A document that is not the portal's: its GUID was never added.
                object file = Path.GetTempPath() + Guid.NewGuid() + "_00.doc";
                File.WriteAllBytes((string)file, new byte[] { 7 });
                // Handing on a file whose GUID was never registered still opens a tab. The
                // document, though, ends up in a separate, visible Word instance rather than the
                // form's.
                Call(MainBrowserTab(form), "OnDocDownloaded", new DocDownloadedEventArgs((string)file, "abc/"));
                var foreign = ((WordTab)Tabs(form).CurrentPage.Control).MyDoc;
                foreign.Activate();
                Assert.DoesNotContain(foreign, word.Documents.Cast<Word.Document>());
                var separate = Word.ApplicationClass.Running.Single(w => w != word && w.Documents.Cast<Word.Document>().Any(d => d.FullName == (string)file));
                Assert.True(separate.Visible);
            }
            finally
            {
                using (new Prompts(DialogResult.No))
                    form.Close();
            }
        }

        [Fact]
        public void FailedDownloadOpensNoTabAndFreesTheDocument()
        {
            var form = Start();
            try
            {
                var guid = Guid.NewGuid();
                form.AddToOpenDocument(guid, "abc/");
                using (var prompts = new Prompts(DialogResult.OK))
                {
                    // The download error travels in the event args. The user sees one message
                    // carrying the exception text, no tab is added, and the GUID is released, so
                    // CanOpenDocument allows it again.
                    Call(MainBrowserTab(form), "OnDocDownloaded", new DocDownloadedEventArgs(Path.GetTempPath() + guid + "_00.doc", "abc/", new Exception("404")));
                    Assert.Contains("Hiba történt a dokumentum letöltése közben: 404", prompts.Texts.Single());
                }
                Assert.Single(Tabs(form).Pages);
                Assert.True(form.CanOpenDocument(guid));
            }
            finally
            {
                form.Close();
            }
        }
    }
}
