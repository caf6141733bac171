// Stand-in for ZWCAD's drawing database (ZwSoft.ZwCAD.DatabaseServices): an in-memory database
// with object ids, handles, transactions and the symbol tables the add-in uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }
    public enum DuplicateRecordCloning { NotApplicable, Ignore, Replace, Xref, MangleName, Merge }
    public enum Intersect { OnBothOperands, ExtendThis, ExtendArgument, ExtendBoth }
    public enum LineWeight { ByLayer = -1, ByBlock = -2, ByLineWeightDefault = -3, LineWeight000 = 0 }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
    }

    /// <summary>Refers to one object of a database; the default value is the null id.</summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal readonly DBObject Object;
        internal ObjectId(DBObject obj) { Object = obj; }
        public static ObjectId Null => new ObjectId(null);
        public bool IsNull => Object == null;
        public bool IsValid => Object != null;
        public bool IsErased => Object != null && Object.IsErased;
        public Database Database => Object?.Database;
        public Handle Handle => Object == null ? new Handle(0) : Object.Handle;
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false);
        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            if (Object == null) throw new Exception("eNullObjectId");
            if (Object.IsErased && !openErased) throw new Exception("eWasErased");
            return Object;
        }
        public bool Equals(ObjectId other) => ReferenceEquals(Object, other.Object);
        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);
        public override int GetHashCode() => Object == null ? 0 : Object.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => "(" + Handle + ")";
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(IEnumerable<ObjectId> ids) : base(ids) { }
    }

    public class DBObjectCollection : List<DBObject> { }

    public class IdMapping : Dictionary<ObjectId, ObjectId> { }

    public abstract class DBObject : IDisposable
    {
        internal Database db;
        internal DBObject owner;
        public Database Database => db;
        public ObjectId ObjectId => db == null ? ObjectId.Null : new ObjectId(this);
        public ObjectId OwnerId => owner == null ? ObjectId.Null : owner.ObjectId;
        public Handle Handle { get; internal set; }
        public bool IsNewObject => db == null;
        public bool IsErased { get; internal set; }
        /// <summary>
        /// This is always true in this stub, and UpgradeOpen and DowngradeOpen do nothing, whereas
        /// ZWCAD reports and changes the mode an object was opened in.
        /// </summary>
        public bool IsWriteEnabled => true;
        public void Erase() { Erase(true); }
        public virtual void Erase(bool erasing) { IsErased = erasing; }
        public void UpgradeOpen() { }
        public void DowngradeOpen() { }
        public void Dispose() { }

        /// <summary>A copy that belongs to no database.</summary>
        public virtual object Clone()
        {
            DBObject c = (DBObject)MemberwiseClone();
            c.db = null;
            c.owner = null;
            c.Handle = new Handle(0);
            c.IsErased = false;
            return c;
        }

        /// <summary>Gives this object (and what it owns) a handle in the database.</summary>
        internal virtual void Register(Database database)
        {
            if (db == database) return;
            db = database;
            Handle = new Handle(database.NextHandle());
            database.objects[Handle.Value] = this;
        }
    }

    public class Transaction : IDisposable
    {
        private readonly TransactionManager manager;
        internal Transaction(TransactionManager manager) { this.manager = manager; }
        public TransactionManager TransactionManager => manager;
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => id.GetObject(mode, openErased);
        /// <summary>
        /// This does nothing in this stub, because an object joins the database when it is appended
        /// to a block or added to a table.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        // Changes are made on the objects directly, so commit and abort only end the transaction.
        public void Commit() { End(); }
        /// <summary>
        /// Unlike ZWCAD, where aborting undoes every change made under the transaction, nothing is
        /// rolled back here.
        /// </summary>
        public void Abort() { End(); }
        public void Dispose() { End(); }
        private void End() { manager.transactions.Remove(this); }
    }

    public class TransactionManager
    {
        internal readonly List<Transaction> transactions = new List<Transaction>();
        public Transaction StartTransaction()
        {
            Transaction t = new Transaction(this);
            transactions.Add(t);
            return t;
        }
        public Transaction TopTransaction => transactions.LastOrDefault();
        public int NumberOfActiveTransactions => transactions.Count;
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => id.GetObject(mode, openErased);
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
    }

    /// <summary>A named table of records; names compare without regard to case.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        internal SymbolTableRecord Find(string name) =>
            records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Has(string name) => Find(name) != null;
        public bool Has(ObjectId id) => records.Any(r => r.ObjectId == id && !r.IsErased);

        public ObjectId this[string name]
        {
            get
            {
                SymbolTableRecord r = Find(name);
                if (r == null) throw new Exception("eKeyNotFound: " + name);
                return r.ObjectId;
            }
        }

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Has(record.Name)) throw new Exception("eDuplicateRecordName: " + record.Name);
            record.owner = this;
            records.Add(record);
            record.Register(db);
            return record.ObjectId;
        }

        internal void Remove(SymbolTableRecord record)
        {
            record.IsErased = true;
            records.Remove(record);
        }

        public IEnumerator<ObjectId> GetEnumerator() =>
            records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void Register(Database database)
        {
            base.Register(database);
            foreach (SymbolTableRecord r in records) r.Register(database);
        }
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class LinetypeTable : SymbolTable { }

    /// <summary>A block definition or a space: an ordered list of entities.</summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal readonly List<Entity> entities = new List<Entity>();
        public Point3d Origin { get; set; }
        public bool IsLayout => Name.StartsWith(ModelSpace, StringComparison.OrdinalIgnoreCase)
            || Name.StartsWith(PaperSpace, StringComparison.OrdinalIgnoreCase);
        public bool HasAttributeDefinitions => entities.Any(e => e is AttributeDefinition && !e.IsErased);

        public ObjectId AppendEntity(Entity ent)
        {
            ent.owner = this;
            entities.Add(ent);
            if (db != null) ent.Register(db);
            return ent.ObjectId;
        }

        internal IEnumerable<Entity> Live => entities.Where(e => !e.IsErased);

        public IEnumerator<ObjectId> GetEnumerator() => Live.Select(e => e.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The references to this block that are not erased.</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) =>
            new ObjectIdCollection(db.objects.Values.OfType<BlockReference>().Where(r => !r.IsErased && r.BlockTableRecord == ObjectId).Select(r => r.ObjectId));

        internal override void Register(Database database)
        {
            base.Register(database);
            foreach (Entity e in entities) e.Register(database);
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public ObjectId LinetypeObjectId { get; set; }
        public bool IsLocked { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsOff { get; set; }
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
        public string AsciiDescription { get; set; } = "";
        /// <summary>Dash lengths of the pattern (positive dash, negative gap, 0 dot).</summary>
        public List<double> Dashes { get; } = new List<double>();
        public double PatternLength => Dashes.Sum(d => Math.Abs(d));
    }

    public static class HostApplicationServices
    {
        private static Database working;
        /// <summary>The active drawing's database, unless set otherwise.</summary>
        public static Database WorkingDatabase
        {
            get => working ?? ApplicationServices.Application.DocumentManager.MdiActiveDocument?.Database;
            set => working = value;
        }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => db.ModelSpace.ObjectId;
    }

    public partial class Database : IDisposable
    {
        private long handleSeed = 0x10;
        internal readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal readonly BlockTable blockTable = new BlockTable();
        internal readonly LayerTable layerTable = new LayerTable();
        internal readonly LinetypeTable linetypeTable = new LinetypeTable();
        private readonly TransactionManager transactionManager = new TransactionManager();

        /// <summary>Both flags are accepted; every database starts with layer 0, the three
        /// standard linetypes and model space, like a new drawing.</summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            blockTable.Register(this);
            layerTable.Register(this);
            linetypeTable.Register(this);
            foreach (string name in new[] { "ByBlock", "ByLayer", "Continuous" })
                linetypeTable.Add(new LinetypeTableRecord { Name = name, AsciiDescription = name == "Continuous" ? "Solid line" : "" });
            LayerTableRecord zero = new LayerTableRecord { Name = "0", LinetypeObjectId = ContinuousLinetype };
            layerTable.Add(zero);
            Clayer = zero.ObjectId;
            blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
        }

        internal long NextHandle() => handleSeed++;

        public string Filename { get; internal set; } = "";
        public TransactionManager TransactionManager => transactionManager;
        public ObjectId BlockTableId => blockTable.ObjectId;
        public ObjectId LayerTableId => layerTable.ObjectId;
        public ObjectId LinetypeTableId => linetypeTable.ObjectId;
        internal BlockTableRecord ModelSpace => (BlockTableRecord)blockTable.Find(BlockTableRecord.ModelSpace);
        public ObjectId CurrentSpaceId => ModelSpace.ObjectId;
        public ObjectId Clayer { get; set; }
        public ObjectId LayerZero => layerTable["0"];
        public ObjectId ContinuousLinetype => linetypeTable["Continuous"];

        /// <summary>
        /// Only the handle is used: createIfNotFound and identifier are ignored, and an unknown
        /// handle always throws.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle handle, int identifier)
        {
            if (objects.TryGetValue(handle.Value, out DBObject o)) return o.ObjectId;
            throw new Exception("eUnknownHandle");
        }

        /// <summary>Copies the given entities, with the records they use, into the block (or
        /// space) ownerId of the destination database.</summary>
        public void WblockCloneObjects(ObjectIdCollection ids, ObjectId ownerId, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            // The deferTranslation flag is ignored, and the mapping gets entries only for the
            // given entities, not for the layers, linetypes and blocks brought along with them,
            // which ZWCAD also maps.
            BlockTableRecord target = (BlockTableRecord)ownerId.GetObject(OpenMode.ForWrite);
            Database dest = target.Database;
            foreach (ObjectId id in ids)
            {
                Entity source = (Entity)id.GetObject(OpenMode.ForRead);
                Entity copy = dest.ImportEntity(source, cloning);
                target.AppendEntity(copy);
                mapping[id] = copy.ObjectId;
            }
        }

        /// <summary>A clone of an entity of another database, with its layer, linetype and block
        /// definitions brought over by name.</summary>
        internal Entity ImportEntity(Entity source, DuplicateRecordCloning cloning)
        {
            ImportLayer(source.Database, source.Layer);
            ImportLinetype(source.Database, source.Linetype);
            Entity copy = (Entity)source.Clone();
            if (source is BlockReference br && source.Database != this)
                ((BlockReference)copy).blockRecord = ImportBlock((BlockTableRecord)br.BlockTableRecord.GetObject(OpenMode.ForRead), cloning);
            return copy;
        }

        internal void ImportLayer(Database from, string name)
        {
            // Only the name, color, lock state and linetype are copied, so the frozen and off
            // states are not brought over, unlike a ZWCAD clone of the layer.
            if (from == null || from == this || layerTable.Has(name)) return;
            LayerTableRecord src = (LayerTableRecord)from.layerTable.Find(name);
            if (src == null) return;
            LinetypeTableRecord lt = src.LinetypeObjectId.IsNull ? null : (LinetypeTableRecord)src.LinetypeObjectId.GetObject(OpenMode.ForRead);
            if (lt != null) ImportLinetype(from, lt.Name);
            layerTable.Add(new LayerTableRecord
            {
                Name = src.Name, Color = src.Color, IsLocked = src.IsLocked,
                LinetypeObjectId = lt == null ? ContinuousLinetype : linetypeTable[lt.Name]
            });
        }

        internal void ImportLinetype(Database from, string name)
        {
            if (from == null || from == this || linetypeTable.Has(name)) return;
            LinetypeTableRecord src = (LinetypeTableRecord)from.linetypeTable.Find(name);
            if (src == null) return;
            LinetypeTableRecord copy = new LinetypeTableRecord { Name = src.Name, AsciiDescription = src.AsciiDescription };
            copy.Dashes.AddRange(src.Dashes);
            linetypeTable.Add(copy);
        }

        private BlockTableRecord ImportBlock(BlockTableRecord src, DuplicateRecordCloning cloning)
        {
            BlockTableRecord existing = (BlockTableRecord)blockTable.Find(src.Name);
            // The cloning mode is never applied: a block of the same name is always kept as it is,
            // whereas in ZWCAD Replace overwrites the existing definition.
            if (existing != null) return existing;
            BlockTableRecord copy = new BlockTableRecord { Name = src.Name, Origin = src.Origin };
            blockTable.Add(copy);
            foreach (Entity e in src.Live) copy.AppendEntity(ImportEntity(e, cloning));
            return copy;
        }

        /// <summary>Adds the named linetype; the pattern comes from the standard patterns that
        /// the linetype file names (CENTER, HIDDEN, PHANTOM, DASHED, DOT).</summary>
        public void LoadLineTypeFile(string name, string fileName)
        {
            // The linetype file is never read: fileName is ignored, only the five names below are
            // known, and the stored name is upper-cased whatever case was passed.
            if (linetypeTable.Has(name)) throw new Exception("eDuplicateRecordName: " + name);
            double[] dashes;
            switch (name.ToUpper())
            {
                case "CENTER": dashes = new[] { 31.75, -6.35, 6.35, -6.35 }; break;
                case "HIDDEN": dashes = new[] { 6.35, -3.175 }; break;
                case "DASHED": dashes = new[] { 12.7, -6.35 }; break;
                case "PHANTOM": dashes = new[] { 31.75, -6.35, 6.35, -6.35, 6.35, -6.35 }; break;
                case "DOT": dashes = new[] { 0, -6.35 }; break;
                default: throw new Exception("eUndefinedLineType: " + name);
            }
            LinetypeTableRecord ltr = new LinetypeTableRecord { Name = name.ToUpper(), AsciiDescription = name.ToUpper() };
            ltr.Dashes.AddRange(dashes);
            linetypeTable.Add(ltr);
        }

        /// <summary>Removes layers, linetypes and blocks that nothing uses.</summary>
        internal void Purge()
        {
            // This deletes the unused records itself, while ZWCAD's Database.Purge only narrows a
            // given id collection down to the ones that can be erased.
            List<Entity> all = blockTable.records.Cast<BlockTableRecord>().SelectMany(b => b.Live).ToList();
            HashSet<string> usedBlocks = new HashSet<string>(all.OfType<BlockReference>().Select(b => b.Name.ToUpper()));
            foreach (BlockTableRecord b in blockTable.records.Cast<BlockTableRecord>().ToList())
                if (!b.IsLayout && !usedBlocks.Contains(b.Name.ToUpper())) blockTable.Remove(b);
            all = blockTable.records.Cast<BlockTableRecord>().SelectMany(b => b.Live).ToList();
            HashSet<string> usedLayers = new HashSet<string>(all.Select(e => e.Layer.ToUpper()));
            LayerTableRecord current = Clayer.IsNull ? null : Clayer.Object as LayerTableRecord;
            foreach (LayerTableRecord l in layerTable.records.Cast<LayerTableRecord>().ToList())
                if (l.Name != "0" && !l.Name.Equals("Defpoints", StringComparison.OrdinalIgnoreCase)
                    && l != current && !usedLayers.Contains(l.Name.ToUpper())) layerTable.Remove(l);
            HashSet<string> usedTypes = new HashSet<string>(all.Select(e => e.Linetype.ToUpper()));
            foreach (LayerTableRecord l in layerTable.records.Cast<LayerTableRecord>())
                if (!l.LinetypeObjectId.IsNull) usedTypes.Add(((LinetypeTableRecord)l.LinetypeObjectId.Object).Name.ToUpper());
            foreach (LinetypeTableRecord t in linetypeTable.records.Cast<LinetypeTableRecord>().ToList())
                if (!new[] { "BYBLOCK", "BYLAYER", "CONTINUOUS" }.Contains(t.Name.ToUpper()) && !usedTypes.Contains(t.Name.ToUpper()))
                    linetypeTable.Remove(t);
        }

        public void Dispose() { }
    }

    public struct Extents3d
    {
        private bool set;
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; set = true; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d p)
        {
            if (!set) { MinPoint = p; MaxPoint = p; set = true; return; }
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }

        public void AddExtents(Extents3d e)
        {
            if (!e.set) return;
            AddPoint(e.MinPoint);
            AddPoint(e.MaxPoint);
        }

        /// <summary>Adds the extents of every entity of the block that has any.</summary>
        public void AddBlockExtents(BlockTableRecord btr)
        {
            foreach (Entity e in btr.Live)
                if (e.TryGetExtents(out Extents3d x)) AddExtents(x);
        }

        internal bool IsSet => set;
    }

    public struct Extents2d
    {
        public Extents2d(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
        public Extents2d(double minX, double minY, double maxX, double maxY) : this(new Point2d(minX, minY), new Point2d(maxX, maxY)) { }
        public Point2d MinPoint { get; }
        public Point2d MaxPoint { get; }
    }
}
