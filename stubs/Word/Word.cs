// Stand-in for Microsoft.Office.Interop.Word: Word, a COM host program, can't run here. It holds
// only the members that TalmeDor calls, under the interop assembly's names, and does their work
// on files: a document is the bytes of its file. Save() and Activate() stand for the user's Ctrl+S
// and a click on a document's window in Word, and Running lists the Word instances that have not
// quit; no project code calls them: they are there for tests and tries.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
    public delegate void ApplicationEvents4_QuitEventHandler();
    public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);

    public enum WdSaveFormat
    {
        wdFormatDocument = 0
    }

    public interface Application
    {
        string Version { get; }
        bool Visible { get; set; }
    }

    public class ApplicationClass : Application
    {
        public static readonly List<ApplicationClass> Running = new List<ApplicationClass>();

        public ApplicationClass()
        {
            Documents = new Documents(this);
            Running.Add(this);
        }

        public Documents Documents { get; private set; }
        public bool Visible { get; set; }
        /// <summary>
        /// Fixed at 16.0 here, whereas Word reports the installed version.
        /// </summary>
        public string Version { get { return "16.0"; } }

        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
        public event ApplicationEvents4_QuitEventHandler ApplicationEvents4_Event_Quit;

        /// <summary>
        /// Ignores its arguments and never saves or prompts, while Word's Quit acts on SaveChanges.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            Documents.List.Clear();
            Running.Remove(this);
            ApplicationEvents4_Event_Quit?.Invoke();
        }

        internal bool BeforeSave(Document doc)
        {
            bool saveAsUi = false, cancel = false;
            DocumentBeforeSave?.Invoke(doc, ref saveAsUi, ref cancel);
            return !cancel;
        }

        internal bool BeforeClose(Document doc)
        {
            bool cancel = false;
            DocumentBeforeClose?.Invoke(doc, ref cancel);
            return !cancel;
        }

        internal void Opened(Document doc) { DocumentOpen?.Invoke(doc); }
        internal void Created(Document doc) { NewDocument?.Invoke(doc); }
        internal void Activated(Document doc) { WindowActivate?.Invoke(doc, new Window()); }
    }

    public class Documents : IEnumerable
    {
        private readonly ApplicationClass _application;
        internal readonly List<Document> List = new List<Document>();

        internal Documents(ApplicationClass application)
        {
            _application = application;
        }

        public int Count { get { return List.Count; } }

        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }

        /// <summary>
        /// Uses only FileName: the read-only, password, format and conversion arguments are
        /// ignored, unlike in Word.
        /// </summary>
        public Document OpenOld(ref object FileName, ref object ConfirmConversions, ref object ReadOnly,
            ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate, ref object Revert,
            ref object WritePasswordDocument, ref object WritePasswordTemplate, ref object Format)
        {
            string path = Path.GetFullPath((string)FileName);
            if (!File.Exists(path))
                throw new COMException("A fájl nem található: " + path);
            var doc = new Document(_application, path, File.ReadAllBytes(path));
            List.Add(doc);
            _application.Opened(doc);
            return doc;
        }

        public Document AddOld(ref object Template, ref object NewTemplate)
        {
            var doc = new Document(_application, "Dokumentum" + (List.Count + 1), new byte[0]);
            List.Add(doc);
            _application.Created(doc);
            return doc;
        }
    }

    public class Window
    {
    }

    public class Document
    {
        private readonly ApplicationClass _application;
        private readonly byte[] _content;

        internal Document(ApplicationClass application, string fullName, byte[] content)
        {
            _application = application;
            FullName = fullName;
            _content = content;
            Saved = true;
        }

        public Application Application { get { return _application; } }
        public string FullName { get; private set; }
        public string Name { get { return Path.GetFileName(FullName); } }
        public bool Saved { get; set; }

        /// <summary>
        /// SaveChanges is ignored: the document is dropped without saving or a prompt, even when
        /// Saved is false, whereas Word acts on it.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (_application.BeforeClose(this))
                _application.Documents.List.Remove(this);
        }

        /// <summary>
        /// The format and every other option are ignored, and the bytes read at open are written
        /// unchanged, where Word writes the edited document in FileFormat.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended,
            ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData,
            ref object SaveAsAOCELetter)
        {
            Write(Path.GetFullPath((string)FileName));
        }

        public void Save()
        {
            Write(FullName);
        }

        private void Write(string path)
        {
            if (!_application.BeforeSave(this))
                return;
            FullName = path;
            File.WriteAllBytes(FullName, _content);
            Saved = true;
        }

        public void Activate()
        {
            _application.Activated(this);
        }
    }
}
