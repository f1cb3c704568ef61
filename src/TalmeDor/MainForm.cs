/*
 * Hosts the portal browser and the Word documents downloaded from it as tabs of one window, and
 * routes every save and close of those documents through the application. BrowserTab events open
 * downloaded files in a shared Word instance and add a WordTab. _openDocs maps the GUID taken from
 * each file name to a program name, and only documents found there are uploaded, guarded and
 * deleted on close. Word's own events are hooked so that tracked documents cannot be saved or
 * closed by Word itself, while other documents are closed or moved to a separate Word instance.
 * The static flags _fastOpen, _fastSave and _fastClose are raised around the form's own open, save
 * and close calls so those handlers let them through.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TalmeDor.ExtendedBrowser;
using Word = Microsoft.Office.Interop.Word;

namespace TalmeDor
{
	/// <summary>
	/// A főform. Ez kezeli a többi tabot, illetve innen hívódnak meg a Word metódusai
	/// </summary>
	public partial class MainForm : Form
	{
		private System.ComponentModel.IContainer components;

		private CustomTab.PageCollection tabControl;
		private SaveFileDialog saveFileDialog;
		private BrowserTab _mainBrowserTab;
		/// <summary>
		/// Shared with the caller: handled exceptions and failed uploads are enqueued here instead
		/// of being thrown.
		/// </summary>
		private readonly Queue<ErrorMessage> _errorList;

		/// <summary>
		/// Filled from BrowserTab.UserNameFound and attached to each queued error message; it stays
		/// empty until a browser tab reports a user.
		/// </summary>
		public string LastKnownUser = string.Empty;

		/// <summary>
		/// Raised only while CloseDoc calls Document.Close, so that
		/// WordInstanceEventsDocumentBeforeClose lets that close through. It is static, so all
		/// forms share it.
		/// </summary>
		private static bool _fastClose;
		/// <summary>
		/// True only during the OpenOld call in BrowserTabDocDownloaded;
		/// WordInstanceEventsDocumentOpen closes any document opened while it is false.
		/// </summary>
		private static bool _fastOpen;
		/// <summary>
		/// True while SaveAs or UpLoadDoc issue their own Document.SaveAs calls, so
		/// WordInstanceEventsDocumentBeforeSave returns at once instead of running again.
		/// </summary>
		private static bool _fastSave;
		/// <summary>
		/// While true, TabControlPageClosing returns without prompting or closing the document;
		/// SaveAs clears it.
		/// </summary>
		static bool _hidden;
		/// <summary>
		/// Ez tárolja az összes megnyitott Worddoc fájlokat
		/// </summary>
		private readonly Dictionary<Guid?, string> _openDocs = new Dictionary<Guid?, string>();

		/// <summary>
		/// Null once Word has quit (WordInstanceEventsQuit) or when null was passed in;
		/// GetWordInstance starts a new one on demand.
		/// </summary>
		private Word.ApplicationClass _wordApp;

		/// <summary>
		/// Set only when GetWordInstance creates Word, so it stays empty if the instance came from
		/// the constructor.
		/// </summary>
		string _wordVersion = string.Empty;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.tabControl = new TalmeDor.CustomTab.PageCollection();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.CurrentPage = null;
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.Size = new System.Drawing.Size(520, 417);
			this.tabControl.TabColor = System.Drawing.Color.LightSteelBlue;
			this.tabControl.TabIndex = 0;
			this.tabControl.Text = "pageCollection1";
			this.tabControl.TopMargin = 3;
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "doc";
			this.saveFileDialog.Filter = "Dokumentumok (*.doc)|*.doc";
			this.saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			this.saveFileDialog.Title = "Mentés...";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(520, 417);
			this.Controls.Add(this.tabControl);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.Text = "PBR";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormFormClosing);
			this.Load += new System.EventHandler(this.MainFormLoad);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Konstruktor a Mainform-hoz
		/// </summary>
		/// <param name="wordApp">Word Application instance, hogy ne kelljen mindig újat létrehozni</param>
		public MainForm(ref Word.ApplicationClass wordApp, Queue<ErrorMessage> errorList)
		{
			// The caller's Word instance is reused as it is and its events are not hooked here;
			// only instances created by GetWordInstance get the Word handlers.
			_wordApp = wordApp;
			_errorList = errorList;
			InitializeComponent();


			// Hooked after InitializeComponent, which is what creates tabControl.
			tabControl.PageAdded += TabControlPageAdded;
			tabControl.PageClosing += TabControlPageClosing;
		}

		private void MainFormLoad(object sender, EventArgs e)
		{
			Version actualVersion = Assembly.GetExecutingAssembly().GetName().Version;
			// Appends Major.Minor.Build to the title; the revision part is dropped.
			Text += " " + actualVersion.Major + "." + actualVersion.Minor+"."+actualVersion.Build;

			VersionCheck verCheck = new VersionCheck();
			// Only a No result from the version dialog counts as an available update. Its
			// ErrorText is queued, the user is warned, and loading then continues.
			if (verCheck.ShowDialog() == DialogResult.No)
			{
				_errorList.Enqueue(new ErrorMessage(verCheck.ErrorText,"Hiba a verzió ellenőrzés közben", ""));
				MessageBox.Show("Az Ön által használt programnak elérhető újabb verziója!\r\n"+
								"Kérjük, a rendszer helyes működése érdekében frissítse az alkalmazást a következőképpen:\r\n" +
								"A http://downloads.example/TalmeDor.zip címről töltse le az új verziót, " +
								"majd kicsomagolás után másolja a fájlt az eddig használt helyére.", "Verzió frissítés", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// The first tab opens the configured PortalUrl and cannot be closed. It is kept in a
			// field because UpLoadDoc reads its proxy settings.
			_mainBrowserTab = AddBrowserTab("Böngésző", ConfigurationManager.AppSettings["PortalUrl"], false);
		}

		/// <summary>
		/// Every browser tab, including those opened for new windows, gets the same handlers, so a
		/// download or a user name from any tab reaches this form.
		/// </summary>
		private BrowserTab AddBrowserTab(string title, string startUrl, bool closable = true)
		{
			BrowserTab browserTab = new BrowserTab(startUrl);
			tabControl.Add(new CustomTab.TabPage(title, browserTab, null, closable));

			browserTab.DocDownloaded += BrowserTabDocDownloaded;
			browserTab.NewWindowStarted += BrowserTabNewWindowStarted;
			browserTab.CloseApp += BrowserTabCloseApp;
			browserTab.UserNameFound += BrowserTabUserNameFound;
			return browserTab;
		}

		private void AddWordTab(Word.Document doc)
		{
			WordTab w = new WordTab(doc);
			// The tab is titled with the document name and is closable, so closing it runs
			// TabControlPageClosing.
			tabControl.Add(new CustomTab.TabPage(doc.Name, w, null, true));
		}

		private void TabControlPageAdded(CustomTab.TabPage page)
		{
			// Every added page, browser or Word, becomes the current page.
			tabControl.CurrentPage = page;

			//Ha exitelt a Word és újra nyitok dokumentumot, akkor nem jelenik meg automatikusan a word!
			if (_wordApp != null && !_wordApp.Visible)
				_wordApp.Visible = true;
		}

		private void TabControlPageClosing(CustomTab.TabPage page, ref bool cancel)
		{
			if (_hidden) return;
			try
			{
				// Only Word tabs are checked. A false from RequestCloseDoc (a cancelled prompt or
				// a failed upload) keeps the tab open; if an exception is thrown, it is queued and
				// the tab still closes.
				if (page.Control is WordTab doc && !RequestCloseDoc(doc.MyDoc))
				{
					cancel = true;
				}
			}
			catch (Exception ex)
			{
				_errorList.Enqueue(new ErrorMessage(ex, "TabControlPageClosing",LastKnownUser));
			}
		}

		/// <summary>
		/// Each open Word document is closed as closing its tab closes it. While the user keeps
		/// one open, the window stays open.
		/// </summary>
		private void MainFormFormClosing(object sender, FormClosingEventArgs e)
		{
			// ToList takes a snapshot of the Word pages before any of them is closed.
			foreach (CustomTab.TabPage page in tabControl.Pages.Where(p => p.Control is WordTab).ToList())
			{
				// The first refused close stops the loop; pages closed before it stay closed.
				if (!tabControl.ClosePage(page))
				{
					e.Cancel = true;
					return;
				}
			}
		}

		void BrowserTabCloseApp(object sender, EventArgs e)
		{
			// Closing the form runs MainFormFormClosing, so an unsaved document can still stop it.
			Close();
		}

		void BrowserTabDocDownloaded(object sender, DocDownloadedEventArgs e)
		{
			Word.Document doc = null;
			try
			{
				// A download failure reported by the browser tab is rethrown so it takes the same
				// error path as a failed open.
				if (e.Error != null)
					throw e.Error;
				// Word is started here only if no instance is alive.
				GetWordInstance();

				object missingObject = Missing.Value;
				object fileName = e.FileName;

				// Set just around OpenOld so the DocumentOpen handler keeps the document being
				// opened instead of closing it.
				_fastOpen = true;
				doc = _wordApp.Documents.OpenOld(ref fileName, ref missingObject,
											  ref missingObject, ref missingObject, ref missingObject, ref missingObject,
											  ref missingObject, ref missingObject, ref missingObject, ref missingObject);
				_fastOpen = false;
				AddWordTab(doc);

			}
			catch (Exception ex)
			{
				// Reset here as well, since OpenOld may be what threw.
				_fastOpen = false;
				_errorList.Enqueue(new ErrorMessage(ex, "BrowserTabDocDownloaded",LastKnownUser));
				MessageBox.Show(@"Hiba történt a dokumentum letöltése közben: " + ex.Message, "Alkalmazás Szolgaltató Központ");
				try
				{
					if(doc!=null)
					{
						// Marked saved so that closing it shows no save prompt.
						doc.Saved = true;
						CloseDoc(doc);	
					}
					// The file's GUID entry is dropped even when no document was opened, so
					// CanOpenDocument allows the same document to be requested again.
					RemoveFromOpenDocs(ConvertFileNameToGuid(e.FileName));
				}
				catch{ }
			}
		}
		private void RemoveFromOpenDocs(Guid? docGuid)
		{
			if (docGuid != null)
			{
				_openDocs.Remove(docGuid);
			}
		}
		/// <summary>
		/// Takes the file name without its directory, keeps the text before the last underscore and
		/// parses it as a GUID. A path ending in 6f9619ff-8b86-d011-b42d-00cf4fc964ff_1.doc gives
		/// that GUID. A name without an underscore (Substring gets -1) or with a non-GUID prefix
		/// throws and yields null.
		/// </summary>
		private static Guid? ConvertFileNameToGuid(string fileName)
		{
			FileInfo file;
			try
			{
				file = new FileInfo(fileName);
				return new Guid(file.Name.Substring(0, file.Name.LastIndexOf("_", StringComparison.Ordinal)));
			}
			catch
			{
				return null;
			}
		}

		void BrowserTabNewWindowStarted(object sender, EventArgs e)
		{
			// The event args must be BrowserExtendedNavigatingEventArgs; otherwise the cast
			// throws.
			BrowserExtendedNavigatingEventArgs eventArgs = (BrowserExtendedNavigatingEventArgs)e;
			// URLs containing GpsMap.aspx open no tab; every other new window becomes a closable
			// browser tab.
			if (!eventArgs.Url.ToString().Contains("GpsMap.aspx"))
			{
				AddBrowserTab("Böngésző", eventArgs.Url.ToString());
			}
		}

		void BrowserTabUserNameFound(object sender, UserNameFoundEventArgs e)
		{
			// Each report overwrites the previous user.
			LastKnownUser = e.UserName;
		}

		public string WordVersion
		{
			get { return _wordVersion; }
		}

		#region Word
		/// <summary>
		/// Starts Word when none runs (none yet, or it has quit) and subscribes to its events.
		/// </summary>
		private void GetWordInstance()
		{
			if (_wordApp != null)
				return;
			// Handlers are attached only to the instance created here. WordInstanceEventsQuit
			// nulls the field, so the next call creates and hooks a fresh instance.
			_wordApp = new Word.ApplicationClass();
			_wordApp.DocumentBeforeSave += WordInstanceEventsDocumentBeforeSave;
			_wordApp.DocumentBeforeClose += WordInstanceEventsDocumentBeforeClose;
			_wordApp.DocumentOpen += WordInstanceEventsDocumentOpen;
			_wordApp.NewDocument += WordInstanceEventsNewDocument;
			_wordApp.ApplicationEvents4_Event_Quit += WordInstanceEventsQuit;
			_wordApp.WindowActivate += WordInstanceEventsWindowActivate;
			_wordVersion = _wordApp.Version;
		}

		private bool ContainsKeyOpenDoc(Guid? docGuid)
		{
			// A null GUID, from a file name that is not a GUID, counts as untracked.
			if (!docGuid.HasValue)
				return false;
			return _openDocs.ContainsKey(docGuid);
		}
		private void WordInstanceEventsDocumentBeforeSave(Word.Document doc, ref bool saveAsUi, ref bool cancel)
		{
			// Untracked documents and the form's own saves return before the last line, so Word
			// saves them normally. Every other path, an exception included, ends with cancel set,
			// so Word never writes a tracked document itself.
			try
			{
				//ha fastsave vagy nincs benne a dictionaryban
				if (_fastSave || !ContainsKeyOpenDoc(ConvertFileNameToGuid(doc.FullName)))
					return;

				if (ContainsKeyOpenDoc(ConvertFileNameToGuid(doc.FullName)))
				{
					// For Save As from Word's UI, SaveAs runs after the user confirms, on an STA
					// thread so it can show the save dialog, and Join blocks here until it
					// finishes. Word's own save is cancelled either way.
					if (saveAsUi)
					{
						if (MessageBox.Show(@"Mentés másként után a továbbiakban nem garantált, hogy a szerveren és az Önnél található dokumentum verzió megegyezik. Folytatja a műveletet?",
											@"Alkalmazás Szolgáltató Központ",
											MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
						{
							var t = new Thread(SaveAs);
							t.SetApartmentState(ApartmentState.STA);
							t.Start(doc);	//Mentési párbeszédablak
							t.Join();
						}
						cancel = true;
						return;
					}
				}

				//dokumentum mentése az alkalmazás központba
				if (!UpLoadDoc(doc))
				{
					// The upload failed, so the user may save a copy through the SaveAs dialog;
					// Word's own save is still cancelled below.
					if (MessageBox.Show(@"A dokumentum szerverre mentése sikertelen! Kívánja a dokumentumot lokálisan menteni?",
										@"Alkalmazás Szolgáltató Központ", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						var t = new Thread(SaveAs);
						t.SetApartmentState(ApartmentState.STA);
						t.Start(doc);//párbeszédablakosan mentés
						t.Join();
					}
				}
			}
			catch (Exception ex)
			{
				_errorList.Enqueue(new ErrorMessage(ex, "DocumentBeforeSave",LastKnownUser));
			}

			// Tracked documents reach this line on every path, so their local copy is written only
			// by the SaveAs calls in UpLoadDoc or SaveAs.
			cancel = true;
		}

		private void WordInstanceEventsDocumentBeforeClose(Word.Document doc, ref bool cancel)
		{
			try
			{
				// Untracked documents and closes made by CloseDoc (_fastClose) go ahead. Any other
				// close of a tracked document, for example from Word's window, is cancelled, and
				// so is a close whose check threw.
				if (!ContainsKeyOpenDoc(ConvertFileNameToGuid(doc.FullName)))
					return;
				if (_fastClose)
					return;
			}
			catch (Exception ex)
			{
				_errorList.Enqueue(new ErrorMessage(ex, "DocumentBeforeClose",LastKnownUser));
			}
			cancel = true;
		}

		private void WordInstanceEventsDocumentOpen(Word.Document doc)
		{
			try
			{
				// Any document Word opens outside BrowserTabDocDownloaded is marked saved and
				// closed at once; if it was the last document, CloseDoc also quits Word.
				if (!_fastOpen)
				{
					doc.Saved = true;
					CloseDoc(doc);
				}
			}
			catch (Exception ex)
			{
				_errorList.Enqueue(new ErrorMessage(ex, "WordEventDocumentOpen",LastKnownUser));
			}
		}

		private void WordInstanceEventsNewDocument(Word.Document doc)
		{
			try
			{
				// Every new blank document is closed the same way.
				doc.Saved = true;
				CloseDoc(doc);
			}
			catch (Exception ex)
			{
				_errorList.Enqueue(new ErrorMessage(ex, "WordEventNewDocument",LastKnownUser));
			}
		}
		private void WordInstanceEventsQuit()
		{
			// Dropping the reference makes GetWordInstance start a new Word next time.
			_wordApp = null;
		}

		private void WordInstanceEventsWindowActivate(Word.Document doc, Word.Window wn)
		{
			try
			{
				// An untracked document activated in the shared Word is reopened in a separate,
				// visible Word instance, or a blank document is made there if the file does not
				// exist. The original is then closed in the shared Word, which is hidden. A
				// tracked document instead makes the shared Word visible.
				if (!ContainsKeyOpenDoc(ConvertFileNameToGuid(doc.FullName)))
				{
					// a dokumentum nem bekategóriázott fájl volt!
					object fileName = doc.FullName;
					object missingObject = Missing.Value;
					// This instance is neither stored nor hooked, so the form's Word handlers do
					// not apply to it.
					var wordApp = new Word.ApplicationClass();

					Word.Document myDoc;

					if (File.Exists(fileName.ToString()))
					{
						myDoc = wordApp.Documents.OpenOld(ref fileName, ref missingObject,
													   ref missingObject, ref missingObject, ref missingObject,
													   ref missingObject, ref missingObject, ref missingObject,
													   ref missingObject, ref missingObject);
					}
					else
					{
						myDoc = wordApp.Documents.AddOld(ref missingObject, ref missingObject);
					}
					wordApp.Visible = true;
					if (myDoc != null)
					{
						myDoc.Application.Visible = true;
					}
					doc.Saved = true;
					// CloseDoc may quit the shared Word when no document is left; the null check
					// below covers an instance that has already been released.
					CloseDoc(doc);
					if (_wordApp != null)
					{
						_wordApp.Visible = false;
					}
				}
				else if (_wordApp != null)
				{
					_wordApp.Visible = true;
				}
			}
			catch (Exception ex)
			{
				_errorList.Enqueue(new ErrorMessage(ex, "WordEventWindowActivate",LastKnownUser));
			}
		}

		/// <summary>
		/// A megnyitott dokumentumok, és a hozzá tartozó alkalmazások dictionary-be mentése
		/// </summary>
		public void AddToOpenDocument(Guid docGuid, string program)
		{
			try
			{
				// Dictionary.Add throws on a GUID already present; that error is queued and the
				// existing program name is kept.
				_openDocs.Add(docGuid, program);
			}
			catch (Exception ex)
			{
				_errorList.Enqueue(new ErrorMessage(ex, "AddToOpenDocument",LastKnownUser));
			}
		}
		/// <summary>
		/// Megnyitott-e már ez a dokumentum?
		/// </summary>
		public bool CanOpenDocument(Guid? docGuid)
		{
			// A missing GUID never blocks opening; otherwise a document may be opened only while
			// its GUID is not tracked.
			if(!docGuid.HasValue)
				return true;
			return !_openDocs.ContainsKey(docGuid);
		}

		/// <summary>
		/// Closes without saving. With checkQuit, Word is also quit when no document is left,
		/// discarding any unsaved changes.
		/// </summary>
		private void CloseDoc(Word.Document myDoc, bool checkQuit = true)
		{
			// The path is captured before Close because the local file is deleted after the
			// document is closed.
			string fileName = myDoc.FullName;

			if (ContainsKeyOpenDoc(ConvertFileNameToGuid(myDoc.FullName)))
			{
				//Megnyitott doc volt (ezt klikkeltük újbóla gény dokumentumsávban
				//Megoldja azt, hogy nem töltődik be megint ugyanabba a fájlba a dokumentum
				try
				{
					// The entry is removed and _fastClose raised before Close, so
					// DocumentBeforeClose lets this close through.
					_fastClose = true;
					RemoveFromOpenDocs(ConvertFileNameToGuid(myDoc.FullName));

					object saveChanges = false;
					object missingObject = Missing.Value;
					myDoc.Close(ref saveChanges, ref missingObject, ref missingObject);
					_fastClose = false;
					// The local copy of a tracked document is deleted; untracked files are left on
					// disk.
					if (File.Exists(fileName))
						File.Delete(fileName);
				}
				catch (Exception ex)
				{
					// Reset on failure too, so that later closes from Word's UI are still blocked.
					_fastClose = false;
					_errorList.Enqueue(new ErrorMessage(ex, "CloseDoc.ClosingDoc",LastKnownUser));
				}
			}
			else
			{
				try
				{
					_fastClose = true;
					object saveChanges = false;

					object missingObject = Missing.Value;
					myDoc.Close(ref saveChanges, ref missingObject, ref missingObject);
					_fastClose = false;
				}
				catch (Exception ex)
				{
					_fastClose = false;
					_errorList.Enqueue(new ErrorMessage(ex, "CloseDoc.ClosingDoc",LastKnownUser));
				}
			}

			if (checkQuit)
			{
				if (_wordApp.Documents.Count == 0)
				{
					try
					{
						object saveChanges = false;
						object missingObject = Missing.Value;
						_wordApp.Quit(ref saveChanges, ref missingObject, ref missingObject);
					}
					catch (Exception ex)
					{
						_errorList.Enqueue(new ErrorMessage(ex, "CloseDoc.ClosingDoc",LastKnownUser));
					}
				}
			}
		}

		/// <summary>
		/// Bezárás kérelme. Ha nincs elmentve a fájl, akkor rákérdez
		/// true visszatéréssel jelzi, hogy be lett zárva a dialógus
		/// </summary>
		private bool RequestCloseDoc(Word.Document myDoc)
		{
			// Returns true when the document was closed. A saved document closes at once.
			// Otherwise Yes uploads first and closes only on success, No closes and discards
			// changes, and Cancel or dismissing the box keeps it open.
			if (myDoc.Saved)
			{
				CloseDoc(myDoc);
				return true;
			}

			switch (MessageBox.Show(@"Menti a dokumentum módosításait?", @"Alkalmazás Szolgaltató Központ",
									MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
			{
				case DialogResult.Yes:
					if (SaveDoc(myDoc))
					{
						CloseDoc(myDoc);
						return true;
					}
					return false;
				case DialogResult.No:
					CloseDoc(myDoc);
					return true;
				default:
					return false;
			}
		}

		private bool SaveDoc(Word.Document myDoc)
		{
			// Saving here means uploading to the server; no other copy is written.
			return UpLoadDoc(myDoc);
		}

		/// <summary>
		/// Runs on its own STA thread, started by WordInstanceEventsDocumentBeforeSave, which waits
		/// for it.
		/// </summary>
		void SaveAs(object docObject)
		{
			try
			{
				var doc = (Word.Document)docObject;
				// A cancelled dialog returns without saving; finally still clears the flags.
				if (saveFileDialog.ShowDialog() != DialogResult.OK)
					return;
				object fileName = saveFileDialog.FileName;
				object origPath = doc.FullName;
				var oldVal = doc.Saved;

				object missingObject = Missing.Value;
				// Raised before the two SaveAs calls so the BeforeSave handler they trigger
				// returns at once.
				_fastSave = true;
				object format = Word.WdSaveFormat.wdFormatDocument;
				doc.SaveAs(ref fileName, ref format, ref missingObject, ref missingObject, ref missingObject,
						   ref missingObject, ref missingObject, ref missingObject, ref missingObject,
						   ref missingObject, ref missingObject);

				// SaveAs leaves the document pointing at the file just written. Saving it back
				// under its original GUID path keeps it tracked, uploadable and deleted on close.
				// The earlier Saved state is then restored.
				doc.SaveAs(ref origPath, ref format, ref missingObject, ref missingObject, ref missingObject, ref missingObject, ref missingObject, ref missingObject, ref missingObject, ref missingObject, ref missingObject);

				doc.Saved = oldVal;
			}
			catch (Exception ex)
			{
				// The exception is folded into the message text, and null is passed as the
				// exception.
				_errorList.Enqueue(new ErrorMessage(null, "WordInstanceSaveEvent: " + ex, LastKnownUser));
			}
			finally
			{
				_fastSave = false;
				_hidden = false;
			}
		}
		/// <summary>
		/// Visszatérési érték jelzi, hogy sikerült-e a szerveren elmenteni
		/// </summary>
		private bool UpLoadDoc(Word.Document doc)
		{
			// Untracked documents are never uploaded and return false.
			if (ContainsKeyOpenDoc(ConvertFileNameToGuid(doc.FullName)))
			{
				FileInfo fileInfo = new FileInfo(doc.FullName);

				object tempName = fileInfo.FullName + ".tmp";
				object fileName = fileInfo.FullName;
				object format = Word.WdSaveFormat.wdFormatDocument;

				//az elmentjük egy .tmp néven a megnyitott fájl mellé
				//majd újból elementjük a nevén, mert lefut ugyan a savebefore esemény
				//de mivel fastsave, nem tesz semmit
				//aztán olvasd be a filestream-be és tekerd fel a fájl tetejére a readert
				try
				{
					object missingObject = Missing.Value;
					_fastSave = true;
					// The document is written to <name>.tmp and then saved again under its own
					// name, since SaveAs leaves it pointing at the last path. _fastSave keeps both
					// saves out of the BeforeSave handler. The .tmp copy is the one uploaded.
					doc.SaveAs(ref tempName, ref format, ref missingObject, ref missingObject,
							   ref missingObject, ref missingObject, ref missingObject, ref missingObject,
							   ref missingObject, ref missingObject, ref missingObject);
					Thread.Sleep(50);
					doc.SaveAs(ref fileName, ref format, ref missingObject, ref missingObject,
							   ref missingObject, ref missingObject, ref missingObject, ref missingObject,
							   ref missingObject, ref missingObject, ref missingObject);
					using (var stream = File.OpenRead(tempName.ToString()))
					{
						// Sends the request body without waiting for an HTTP 100-Continue reply;
						// this setting is process-wide.
						ServicePointManager.Expect100Continue = false;
						WebClient myWebClient = new WebClient
						{
							Proxy = WebRequest.DefaultWebProxy
                        };
						// The main browser tab's proxy user and password are used when both are
						// non-empty; otherwise the logged-on Windows credentials are used.
						if (myWebClient.Proxy != null
							&& _mainBrowserTab.proxySettings.proxyUser != string.Empty
							&& _mainBrowserTab.proxySettings.proxyPassword != string.Empty)
						{
							myWebClient.Proxy.Credentials = new NetworkCredential(_mainBrowserTab.proxySettings.proxyUser, _mainBrowserTab.proxySettings.proxyPassword);
						}
						else if (myWebClient.Proxy != null)
						{
							myWebClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
						}

						// Example: PortalUrl P, program name "app/" and document
						// 6f9619ff-8b86-d011-b42d-00cf4fc964ff_2.doc give
						// P/app/publicup/zsfeltoltes.aspx?filename=6f9619ff-8b86-d011-b42d-00cf4fc964ff.doc.
						// The program name is joined with no separator, and an untracked GUID
						// gives an empty one.
						var uploadTo = ConfigurationManager.AppSettings["PortalUrl"] + "/" + GetProgName(doc.FullName) +
										"publicup/zsfeltoltes.aspx?filename=" +
										doc.Name.Substring(0, doc.Name.LastIndexOf("_", StringComparison.Ordinal)) + ".doc";
						// The whole temp file is read into memory with one Read call and posted as
						// the body.
						var data = new byte[stream.Length];
						stream.Read(data, 0, data.Length);
						byte[] response = myWebClient.UploadData(uploadTo, null, data);
						var responseStr = System.Text.Encoding.UTF8.GetString(response);
						// Success is judged only by the start of the reply text; any other reply
						// is queued with its text and counts as a failure.
						if (responseStr.StartsWith("Sikeres feltöltés!"))
							return true;
						_errorList.Enqueue(new ErrorMessage(null, "UpLoadDoc.Response:" + responseStr, LastKnownUser));
						return false;
					}
				}
				catch (Exception ex)
				{
					_errorList.Enqueue(new ErrorMessage(ex, "UpLoadDoc",LastKnownUser));
					return false;
				}
				finally
				{
					// Runs on every exit path: the flag is cleared and the temp file removed, and
					// a failed delete is only queued.
					_fastSave = false;
					try
					{
						File.Delete(tempName.ToString());
					}
					catch (Exception ex)
					{
						_errorList.Enqueue(new ErrorMessage(ex, "UploadDoc.File.Delete",LastKnownUser));
					}
				}
			}
			return false;
		}

		private string GetProgName(string fullName)
		{
			// Empty when the file name holds no GUID or the GUID is not tracked.
			var progName = string.Empty;
			Guid? guid = ConvertFileNameToGuid(fullName);
			if (guid.HasValue)
			{
				if (_openDocs.ContainsKey(guid))
				{
					progName = _openDocs[guid];
				}
			}
			return progName;
		}
		#endregion
	}
}
