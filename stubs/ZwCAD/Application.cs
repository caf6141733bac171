// Stand-in for ZWCAD's application layer (ZwSoft.ZwCAD.ApplicationServices): documents, the
// document manager, system variables and dialogs, run by the host in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.ApplicationServices
{
    public static class Application
    {
        private static readonly DocumentCollection documents = new DocumentCollection();
        private static Form mainWindow;

        // The system variables the add-in reads and writes, with CAD defaults. A value set later
        // keeps the type of the default.
        private static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "TARGET", new Point3d(0, 0, 0) },
            { "BLOCKEDITOR", (short)0 },
            { "DIMASSOC", (short)2 },
            { "DIMSCALE", 1.0 },
            { "LTSCALE", 1.0 },
            { "BACKGROUNDPLOT", (short)2 },
        };

        public static DocumentCollection DocumentManager => documents;

        /// <summary>The host's main window (made on first use).</summary>
        public static Form MainWindow
        {
            get
            {
                if (mainWindow == null)
                {
                    mainWindow = new Form { Text = "ZWCAD", Width = 900, Height = 600 };
                    documents.DocumentActivated += (s, e) => mainWindow.Text = "ZWCAD - [" + documents.MdiActiveDocument.Name + "]";
                    mainWindow.Text = "ZWCAD - [" + documents.MdiActiveDocument.Name + "]";
                }
                return mainWindow;
            }
        }

        public static object ZcadApplication { get; } = new ZWCAD.ZcadApplication();

        public static object GetSystemVariable(string name)
        {
            // Only the six names in the table exist here, so any other name throws, whereas ZWCAD
            // knows all its system variables.
            if (!variables.TryGetValue(name, out object value)) throw new ArgumentException("eInvalidInput: " + name);
            return value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (!variables.TryGetValue(name, out object old)) throw new ArgumentException("eInvalidInput: " + name);
            variables[name] = old is Point3d ? value : Convert.ChangeType(value, old.GetType());
        }

        public static void ShowAlertDialog(string message)
        {
            MessageBox.Show(message, "ZWCAD");
        }

        public static DialogResult ShowModalDialog(Form formToShow) => ShowModalDialog(null, formToShow, true);

        /// <summary>
        /// The persist flag is ignored in this stub, while in ZWCAD it makes the dialog keep its
        /// size and position between showings.
        /// </summary>
        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow, bool persist) =>
            owner == null ? formToShow.ShowDialog() : formToShow.ShowDialog(owner);

        public static void ShowModelessDialog(Form formToShow) { formToShow.Show(); }

        public static void ShowModelessDialog(IWin32Window owner, Form formToShow) { formToShow.Show(owner); }
    }

    public delegate void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e);

    public class DocumentLockModeChangedEventArgs : EventArgs
    {
        internal DocumentLockModeChangedEventArgs(Document document, string command) { Document = document; GlobalCommandName = command; }
        public Document Document { get; }
        /// <summary>The command starting, or "#" and the command ending.</summary>
        public string GlobalCommandName { get; }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> documents = new List<Document>();
        private int untitled;

        public event DocumentLockModeChangedEventHandler DocumentLockModeChanged;
        public event EventHandler<DocumentCollectionEventArgs> DocumentActivated;

        /// <summary>The active drawing; an empty one is made when none is open.</summary>
        public Document MdiActiveDocument
        {
            get
            {
                // In ZWCAD this property is null when no drawing is open, but this stub makes a
                // new empty drawing instead.
                if (documents.Count == 0) Add("");
                return documents[documents.Count - 1];
            }
            set
            {
                documents.Remove(value);
                documents.Add(value);
                DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        public int Count => documents.Count;

        /// <summary>A new empty drawing, made the active one.</summary>
        public Document Add(string templateFileName)
        {
            // The template file name is ignored, so every new drawing starts from the same default
            // database.
            untitled++;
            return Activate(new Document(new Database(true, false), "Drawing" + untitled + ".dwg"));
        }

        /// <summary>Reads the drawing (DXF text, also for .dwg) into a new active document.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            Database db = new Database(false, false);
            db.ReadDrawing(fileName);
            return Activate(new Document(db, Path.GetFullPath(fileName)) { IsReadOnly = forReadOnly });
        }

        public Document Open(string fileName) => Open(fileName, false);

        private Document Activate(Document doc)
        {
            MdiActiveDocument = doc;
            return doc;
        }

        /// <summary>Drops the document; the one opened before it is active again.</summary>
        internal void Close(Document doc)
        {
            bool wasActive = documents.Count > 0 && documents[documents.Count - 1] == doc;
            documents.Remove(doc);
            if (wasActive && documents.Count > 0) DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(documents[documents.Count - 1]));
        }

        internal void RaiseLockModeChanged(Document doc, string command) =>
            DocumentLockModeChanged?.Invoke(this, new DocumentLockModeChangedEventArgs(doc, command));

        public IEnumerator GetEnumerator() => documents.ToList().GetEnumerator();
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }

    public class Document : IDisposable
    {
        private readonly ZWCAD.ZcadDocument comDocument;

        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
            comDocument = new ZWCAD.ZcadDocument(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; }
        public bool IsReadOnly { get; internal set; }
        /// <summary>The COM document (ZWCAD.ZcadDocument) of this drawing.</summary>
        public object ZcadDocument => comDocument;

        /// <summary>
        /// No lock is taken in this stub, and disposing the returned object does nothing.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>Queues the text for the command line: each line a command, ESC cancels.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // The activate, wrapUpInactiveDoc and echoCommand flags are ignored here.
            ZwCadHost.Host.Post(command);
        }

        public void CloseAndDiscard() { Application.DocumentManager.Close(this); }

        public void Dispose() { }
    }
}
