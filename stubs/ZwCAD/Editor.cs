// Stand-in for ZWCAD's command-line editor (ZwSoft.ZwCAD.EditorInput): each prompt is answered by
// the next input line (see Host.ReadInput); an empty line or the end of input cancels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
        public bool AllowNone { get; set; }
    }

    public class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message) { BasePoint = basePoint; UseBasePoint = true; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        public PromptEntityOptions(string message) : base(message) { }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = "\n选择对象: ";
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status) { Status = status; }
        public PromptStatus Status { get; }
        public string StringResult { get; internal set; } = "";
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id, Point3d picked) : base(status) { ObjectId = id; PickedPoint = picked; }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status) { Value = value; }
        public SelectionSet Value { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable
    {
        private readonly List<ObjectId> ids;
        internal SelectionSet(IEnumerable<ObjectId> ids) { this.ids = ids.ToList(); }
        public int Count => ids.Count;
        public SelectedObject this[int index] => new SelectedObject(ids[index]);
        public ObjectId[] GetObjectIds() => ids.ToArray();
        public IEnumerator GetEnumerator() => ids.Select(i => new SelectedObject(i)).GetEnumerator();
    }

    public class Editor
    {
        private readonly Document document;
        private List<ObjectId> pickfirst = new List<ObjectId>();

        internal Editor(Document document) { this.document = document; }

        public Document Document => document;

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>The prompt's answer, or null when cancelled (empty line or no more input).</summary>
        private string Ask(string message)
        {
            Console.Write(message.TrimStart('\n') + " ");
            string line = ZwCadHost.Host.ReadInput();
            Console.WriteLine(line ?? "");
            return string.IsNullOrWhiteSpace(line) ? null : line.Trim();
        }

        /// <summary>Reads "x,y" or "x,y,z".</summary>
        internal static bool TryParsePoint(string text, out Point3d point)
        {
            point = Point3d.Origin;
            string[] parts = text.Split(',');
            double[] v = new double[3];
            if (parts.Length < 2 || parts.Length > 3) return false;
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string line = Ask(options.Message);
                // The AllowNone option is ignored here: an empty line always gives Cancel, whereas
                // ZWCAD returns PromptStatus.None for an empty reply when AllowNone is set.
                if (line == null) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                if (TryParsePoint(line, out Point3d p)) return new PromptPointResult(PromptStatus.OK, p);
                Console.WriteLine("需要点 (x,y 或 x,y,z)");
            }
        }

        public PromptPointResult GetCorner(PromptCornerOptions options) => GetPoint(options);

        private IEnumerable<Entity> SpaceEntities()
        {
            BlockTableRecord space = (BlockTableRecord)document.Database.CurrentSpaceId.GetObject(OpenMode.ForRead);
            return space.Live;
        }

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions());

        /// <summary>Reads ALL, or a window "x1,y1 x2,y2" that takes the entities lying inside it.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            while (true)
            {
                string line = Ask(options.MessageForAdding + "(ALL 或 x1,y1 x2,y2)");
                if (line == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
                List<ObjectId> ids;
                string[] corners = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (line.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                    ids = SpaceEntities().Select(e => e.ObjectId).ToList();
                else if (corners.Length == 2 && TryParsePoint(corners[0], out Point3d a) && TryParsePoint(corners[1], out Point3d b))
                {
                    double x1 = Math.Min(a.X, b.X), x2 = Math.Max(a.X, b.X), y1 = Math.Min(a.Y, b.Y), y2 = Math.Max(a.Y, b.Y);
                    ids = SpaceEntities().Where(e => e.TryGetExtents(out Extents3d x)
                        && x.MinPoint.X >= x1 && x.MaxPoint.X <= x2 && x.MinPoint.Y >= y1 && x.MaxPoint.Y <= y2)
                        .Select(e => e.ObjectId).ToList();
                }
                else
                {
                    Console.WriteLine("需要 ALL 或两个角点");
                    continue;
                }
                Console.WriteLine("找到 " + ids.Count + " 个");
                return new PromptSelectionResult(ids.Count > 0 ? PromptStatus.OK : PromptStatus.Error, new SelectionSet(ids));
            }
        }

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        /// <summary>Reads a point and picks the smallest entity whose extents hold it.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string line = Ask(options.Message);
                if (line == null) return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null, Point3d.Origin);
                if (!TryParsePoint(line, out Point3d p))
                {
                    Console.WriteLine("需要点 (x,y)");
                    continue;
                }
                const double tolerance = 1e-6;
                Entity best = null;
                double bestArea = double.MaxValue;
                foreach (Entity e in SpaceEntities())
                {
                    if (!e.TryGetExtents(out Extents3d x)) continue;
                    if (p.X < x.MinPoint.X - tolerance || p.X > x.MaxPoint.X + tolerance || p.Y < x.MinPoint.Y - tolerance || p.Y > x.MaxPoint.Y + tolerance) continue;
                    double area = (x.MaxPoint.X - x.MinPoint.X) * (x.MaxPoint.Y - x.MinPoint.Y);
                    if (area < bestArea) { best = e; bestArea = area; }
                }
                if (best == null) return new PromptEntityResult(PromptStatus.Error, ObjectId.Null, p);
                return new PromptEntityResult(PromptStatus.OK, best.ObjectId, p);
            }
        }

        /// <summary>The pickfirst set, as left by SetImpliedSelection.</summary>
        public PromptSelectionResult SelectImplied()
        {
            List<ObjectId> ids = pickfirst.Where(i => !i.IsErased).ToList();
            return new PromptSelectionResult(ids.Count > 0 ? PromptStatus.OK : PromptStatus.Error, new SelectionSet(ids));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects) { pickfirst = selectedObjects.ToList(); }

        public PromptSelectionResult SelectAll()
        {
            List<ObjectId> ids = SpaceEntities().Select(e => e.ObjectId).ToList();
            return new PromptSelectionResult(ids.Count > 0 ? PromptStatus.OK : PromptStatus.Error, new SelectionSet(ids));
        }
    }
}
