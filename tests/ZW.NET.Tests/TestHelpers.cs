using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

// The host, the add-in and the dialogs are shared state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZW.NET.Tests
{
    /// <summary>Loads the add-in into the host stand-in once and runs commands as typed.</summary>
    public static class Cad
    {
        public static readonly string Dir = Path.GetDirectoryName(typeof(Cad).Assembly.Location) + "/";
        public const int FtpPort = 2122;
        private static bool loaded;

        public static void Load()
        {
            if (loaded) return;
            loaded = true;
            // xunit continues a test on the thread's synchronization context; a WinForms one
            // would wait for a message loop that the tests do not run.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            File.WriteAllText(Dir + "ZW.NET.ini", "[SERVER]\nSHARE=" + Dir + "share/\nCODESERVER=127.0.0.1\nFTP=ftp://127.0.0.1:" + FtpPort + "\n");
            ZwCadHost.Host.LoadAddIn(typeof(Command).Assembly);
        }

        /// <summary>A new empty drawing, made the active one.</summary>
        public static Database NewDrawing()
        {
            Load();
            return Application.DocumentManager.Add("").Database;
        }

        /// <summary>Runs a command line; the answers are the lines typed at its prompts.</summary>
        public static void Run(string command, params string[] answers)
        {
            Load();
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
            ZwCadHost.Host.Execute(command);
        }

        /// <summary>Runs the action and reads the sheet the Excel stand-in prints when shown.</summary>
        public static string[] Sheet(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            string line = output.ToString().Split('\n').Single(l => l.StartsWith("Excel sheet: "));
            return File.ReadAllLines(line.Substring("Excel sheet: ".Length).Trim());
        }

        public static ObjectId Add(Database db, Entity ent) => BlockTools.AddToModelSpace(db, ent);

        public static List<Entity> Entities(Database db)
        {
            BlockTableRecord space = (BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead);
            return space.Cast<ObjectId>().Select(id => (Entity)id.GetObject(OpenMode.ForRead)).ToList();
        }

        /// <summary>A block with one attribute definition per tag, inserted with the values.</summary>
        public static ObjectId AddBlock(Database db, string name, Point3d position, Dictionary<string, string> values, params Entity[] geometry)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForWrite);
                ObjectId btrId = bt.Has(name) ? bt[name] : bt.Add(new BlockTableRecord { Name = name });
                BlockTableRecord btr = (BlockTableRecord)btrId.GetObject(OpenMode.ForWrite);
                if (!btr.Cast<ObjectId>().Any())
                {
                    foreach (Entity e in geometry) btr.AppendEntity(e);
                    int i = 0;
                    foreach (string tag in values.Keys) btr.AppendEntity(new AttributeDefinition { Tag = tag, Position = new Point3d(10 * i++, 0, 0) });
                }
                ObjectId id = db.CurrentSpaceId.AddBlockReference("0", btrId, position, new Scale3d(1), 0, values.ToDictionary(p => p.Key.ToUpper(), p => p.Value));
                tr.Commit();
                return id;
            }
        }

        public static void Click(Control control) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });

        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "zwtest-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Answers the modal dialogs the add-in opens, in order, from a WinForms timer: a
    /// DialogResult answers a message box (or cancels a file dialog), a string a folder or file
    /// dialog, a string[] a multi-select file dialog. Any other modal form is recorded in Forms
    /// and closed. Message box texts are kept in Messages.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Queue<object> answers;
        private readonly Timer timer = new Timer { Interval = 50 };
        public readonly List<string> Messages = new List<string>();
        public readonly List<Form> Forms = new List<Form>();

        public Dialogs(params object[] answers)
        {
            this.answers = new Queue<object>(answers);
            timer.Tick += (s, e) => Answer();
            timer.Start();
        }

        private void Answer()
        {
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || !form.Modal || form.DialogResult != DialogResult.None) continue;
                object answer = answers.Count > 0 ? answers.Peek() : null;
                if (form.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add(Cad.Field<string>(form, "msgbox_text"));
                    if (answer is DialogResult) answers.Dequeue();
                    form.DialogResult = answer is DialogResult r ? r : DialogResult.OK;
                }
                else if (form.GetType().Name == "DialogForm")
                {
                    answers.Dequeue();
                    CommonDialog dialog = Cad.Field<CommonDialog>(form, "owner");
                    if (dialog is FolderBrowserDialog folder && answer is string path) folder.SelectedPath = path;
                    if (dialog is FileDialog file && !(answer is DialogResult))
                    {
                        // Closing the form without its own button would make Mono's dialog cancel.
                        typeof(FileDialog).GetField("fileNames", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(file, answer as string[] ?? new[] { (string)answer });
                        typeof(FileDialog).GetField("disable_form_closed_event", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(file, true);
                    }
                    form.DialogResult = answer is DialogResult cancel ? cancel : DialogResult.OK;
                }
                else
                {
                    Forms.Add(form);
                    form.DialogResult = DialogResult.OK;
                }
            }
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
