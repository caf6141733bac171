// Stand-in for the smaller parts of ZWCAD's API: command registration (Runtime), the palette set
// (Windows), colours (Colors) and the COM objects (ZWCAD) the add-in uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZwSoft.ZwCAD.ApplicationServices;

namespace ZwSoft.ZwCAD.Runtime
{
    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoHistory = 8, NoUndoMarker = 16, Session = 0x200000 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; Flags = flags; }
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    /// <summary>Called by the host when it loads (Initialize) and unloads (Terminate) the add-in.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}

namespace ZwSoft.ZwCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, Foreground = 197, None = 200 }

    public class Color
    {
        private Color(ColorMethod method, short index) { ColorMethod = method; ColorIndex = index; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) => new Color(colorMethod, colorIndex);
    }
}

namespace ZwSoft.ZwCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles { NameEditable = 1, ShowPropertiesMenu = 2, ShowAutoHideButton = 4, ShowCloseButton = 8, Snappable = 32, ShowTabForSingle = 64 }

    [Flags]
    public enum DockSides { None = 0, Left = 0x1000, Right = 0x2000, Top = 0x4000, Bottom = 0x8000 }

    /// <summary>A tool window holding the added controls. Closing it hides it; docking to the
    /// left puts it along the left edge of the screen's working area.</summary>
    public class PaletteSet
    {
        private readonly Form form;
        private DockSides dock;
        private readonly List<Control> zeroHigh = new List<Control>();

        public PaletteSet(string name)
        {
            form = new Form
            {
                Text = name,
                Name = name,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual
            };
            form.FormClosing += (s, e) =>
            {
                if (e.CloseReason != CloseReason.UserClosing) return;
                e.Cancel = true;
                form.Hide();
            };
        }

        public string Name => form.Text;
        public PaletteSetStyles Style { get; set; }
        public DockSides DockEnabled { get; set; }

        public void Add(string name, Control control)
        {
            KeepCapture(control);
            // Mono cannot make a window zero high: a control added at height 0 gets a window one
            // pixel high, and a late report of that pixel can undo a later return to zero, so a
            // collapsed group could not be opened. Once the shown palette's window events are in,
            // such controls go back to zero in the order they were added, the lowest first with
            // DockStyle.Top, so nothing moves them again.
            control.ControlAdded += (s, e) => { if (e.Control.Height == 1) zeroHigh.Add(e.Control); };
            form.Controls.Add(control);
        }

        // Mono remakes a control's window when its border style changes, so a label that shows
        // a pressed border on mouse-down would lose the button release and its click: the
        // remade window takes the mouse capture back.
        private static void KeepCapture(Control control)
        {
            control.HandleCreated += (s, e) =>
            {
                if (Control.MouseButtons != MouseButtons.None) control.BeginInvoke((Action)(() => control.Capture = true));
            };
            control.ControlAdded += (s, e) => KeepCapture(e.Control);
            foreach (Control child in control.Controls) KeepCapture(child);
        }

        public Size Size { get => form.Size; set => form.Size = value; }

        public bool Visible
        {
            get => form.Visible;
            set
            {
                if (!value)
                {
                    form.Hide();
                    return;
                }
                form.Show();
                for (int i = 0; i < 3 && zeroHigh.Count > 0; i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                foreach (Control control in zeroHigh) control.Height = 0;
                zeroHigh.Clear();
            }
        }

        public DockSides Dock
        {
            get => dock;
            set
            {
                dock = value;
                Rectangle area = SystemInformation.WorkingArea;
                if (value == DockSides.Left) form.Bounds = new Rectangle(area.Left, area.Top, form.Width, area.Height);
                if (value == DockSides.Right) form.Bounds = new Rectangle(area.Right - form.Width, area.Top, form.Width, area.Height);
            }
        }
    }
}

namespace ZWCAD
{
    public enum ZcSaveAsType { zcR12_dxf = 1, zcR14_dxf = 3, zc2000_dxf = 13, zc2018_dxf = 65, zcNative = 64 }

    public interface IZcadDocument
    {
        string FullName { get; }
        void SaveAs(string FullFileName, object SaveAsType, object vSecurityParams);
        void Close(object SaveChanges, object FileName);
        void PurgeAll();
    }

    /// <summary>The COM document of one drawing.</summary>
    public class ZcadDocument : IZcadDocument
    {
        private readonly Document document;
        internal ZcadDocument(Document document) { this.document = document; }

        public string FullName => document.Name;

        /// <summary>Writes the drawing as DXF text; zcR12_dxf writes the R12 entity forms.</summary>
        public void SaveAs(string FullFileName, object SaveAsType, object vSecurityParams)
        {
            bool r12 = SaveAsType is ZcSaveAsType t && t == ZcSaveAsType.zcR12_dxf;
            document.Database.WriteDrawing(FullFileName, r12);
        }

        /// <summary>Closes the drawing; with SaveChanges true it is written first.</summary>
        public void Close(object SaveChanges, object FileName)
        {
            if (SaveChanges is bool save && save)
                document.Database.WriteDrawing(FileName as string ?? document.Name, false);
            document.CloseAndDiscard();
        }

        public void PurgeAll() { document.Database.Purge(); }
    }

    public class ZcadApplication
    {
        public ZcadDocument ActiveDocument => (ZcadDocument)ZwSoft.ZwCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.ZcadDocument;
    }
}
