// Stand-in for the ZWCAD host program: `mono zwcad.exe <ZW.NET.dll> [drawing]` opens the drawing,
// loads the add-in (Initialize, every [CommandMethod]), shows a main window, runs the WinForms
// loop and takes commands, one per line, from standard input. Host commands: OPEN, SAVEAS, QUIT.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Runtime;
using WinForms = System.Windows.Forms;

namespace ZwCadHost
{
    public static class Host
    {
        private class Command
        {
            public MethodInfo Method;
            public CommandFlags Flags;
        }

        private static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private static readonly List<IExtensionApplication> applications = new List<IExtensionApplication>();
        private static readonly List<Assembly> loaded = new List<Assembly>();
        private static readonly Queue<string> posted = new Queue<string>();
        private static BlockingCollection<string> input;
        private static volatile bool inputEnded;
        private static bool busy;

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: mono zwcad.exe <add-in.dll> [drawing.dxf|drawing.dwg]");
                return 1;
            }
            WinForms.Application.EnableVisualStyles();
            // An error in an add-in's button or palette handler is printed, as CAD reports it,
            // and the host keeps running.
            WinForms.Application.SetUnhandledExceptionMode(WinForms.UnhandledExceptionMode.CatchException);
            WinForms.Application.ThreadException += (s, e) => Console.WriteLine("错误: " + e.Exception.Message);
            if (args.Length > 1) Application.DocumentManager.Open(args[1], false);
            WinForms.Form main = Application.MainWindow;
            main.Show();
            LoadAddIn(Assembly.LoadFrom(args[0]));

            input = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) input.Add(line);
                inputEnded = true;
            }) { IsBackground = true };
            reader.Start();

            WinForms.Timer timer = new WinForms.Timer { Interval = 50 };
            timer.Tick += (s, e) => Idle();
            timer.Start();
            main.FormClosed += (s, e) => Quit();
            Console.Write("命令: ");
            WinForms.Application.Run(main);
            return 0;
        }

        /// <summary>Runs one command line when no command is running.</summary>
        private static void Idle()
        {
            if (busy) return;
            string line = null;
            if (posted.Count > 0) line = posted.Dequeue();
            else if (input.TryTake(out string typed)) line = typed;
            else if (inputEnded) Quit();
            if (line == null) return;
            Console.WriteLine(line);
            try
            {
                Execute(line);
            }
            catch (Exception ex)
            {
                Console.WriteLine("错误: " + ex);
            }
            Console.Write("命令: ");
        }

        private static void Quit()
        {
            UnloadAddIns();
            Environment.Exit(0);
        }

        /// <summary>Loads an add-in: Initialize of its IExtensionApplication, then every
        /// CommandMethod, static or instance; the first method found for a name is kept.</summary>
        public static void LoadAddIn(Assembly assembly)
        {
            if (loaded.Contains(assembly)) return;
            loaded.Add(assembly);
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance))
                    foreach (CommandMethodAttribute a in method.GetCustomAttributes<CommandMethodAttribute>())
                        if (!commands.ContainsKey(a.GlobalName))
                            commands[a.GlobalName] = new Command { Method = method, Flags = a.Flags };
            }
            foreach (Type type in assembly.GetTypes().Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract))
            {
                IExtensionApplication app = (IExtensionApplication)Activator.CreateInstance(type);
                applications.Add(app);
                app.Initialize();
            }
        }

        /// <summary>Calls Terminate of every loaded add-in.</summary>
        public static void UnloadAddIns()
        {
            foreach (IExtensionApplication app in applications) app.Terminate();
            applications.Clear();
        }

        /// <summary>Runs one command line as typed at the Command: prompt.</summary>
        public static void Execute(string line)
        {
            line = line.Replace("\u001b", "").Trim();
            if (line == "") return;
            string name = line.Split(' ')[0];
            string argument = line.Substring(name.Length).Trim();
            switch (name.ToUpper())
            {
                case "QUIT":
                    Quit();
                    return;
                case "OPEN":
                    Application.DocumentManager.Open(argument, false);
                    return;
                case "SAVEAS":
                    Application.DocumentManager.MdiActiveDocument.Database.WriteDrawing(argument, false);
                    Console.WriteLine("已保存 " + argument);
                    return;
            }
            if (!commands.TryGetValue(name, out Command command))
            {
                Console.WriteLine("Unknown command \"" + name.ToUpper() + "\"");
                return;
            }
            Document doc = Application.DocumentManager.MdiActiveDocument;
            string global = name.ToUpper();
            busy = true;
            Application.DocumentManager.RaiseLockModeChanged(doc, global);
            try
            {
                object target = null;
                if (!command.Method.IsStatic)
                {
                    Type type = command.Method.DeclaringType;
                    if (!instances.TryGetValue(type, out target)) instances[type] = target = Activator.CreateInstance(type);
                }
                command.Method.Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
            finally
            {
                busy = false;
                Application.DocumentManager.RaiseLockModeChanged(doc, "#" + global);
            }
            while (input == null && posted.Count > 0) Execute(posted.Dequeue());
        }

        /// <summary>Text sent by SendStringToExecute: each line runs as a command once the
        /// command line is idle; with no host loop (an add-in driven directly) it runs now.</summary>
        internal static void Post(string text)
        {
            foreach (string line in text.Split('\n').Select(l => l.Replace("\u001b", "").Trim()).Where(l => l != ""))
            {
                if (input == null && !busy) Execute(line);
                else posted.Enqueue(line);
            }
        }

        /// <summary>The next input line for a prompt; null at the end of input. Without the host
        /// loop the line is read from Console.In directly.</summary>
        internal static string ReadInput()
        {
            if (input == null) return Console.In.ReadLine();
            while (true)
            {
                if (input.TryTake(out string line, 20)) return line;
                if (inputEnded && input.Count == 0) return null;
                WinForms.Application.DoEvents();
            }
        }
    }
}
