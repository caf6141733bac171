/*
 * Builds ZwCAD geometry in memory and turns some of it into block definitions in the working
 * database. The tube, fillet, flattening, slot, section-symbol and text helpers create entities
 * that are not yet in any database. Each returns a fresh List<Entity>, and a matching extension
 * overload appends that result to a caller's list. RectangularTube, Channel and BoltAssembly
 * collect their entities into a new BlockTableRecord, add it to the block table and return its
 * ObjectId, which is a definition and not an inserted reference. The clone-and-transform helpers
 * copy entities before moving or mirroring them, so source entities stay as they were unless Move
 * is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;



namespace ZW.NET
{
    //Lib : ZwSoft.ZwCAD.Runtime , ZwManaged , ZwDatabaseMgd
    public static class EntTools
    {
        /// <summary>
        /// Appends every item of newEnts to ents in its current order. Passing the same list as
        /// both arguments makes List.ForEach throw InvalidOperationException, because the list
        /// changes while it is being enumerated.
        /// </summary>
        public static void Add(this List<Entity> ents, List<Entity> newEnts)
        {
            newEnts.ForEach(ent => ents.Add(ent));
        }

        /// <summary>
        /// Draws a straight tube as two lines parallel to the axis from startPoint to endPoint,
        /// each offset by half the diameter. For example, a diameter of 10 gives walls 5 units on
        /// each side of the axis.
        /// </summary>
        public static List<Entity> AddTube(string layer, Point3d startPoint, Point3d endPoint, double diameter, bool centerLine)
        {
            List<Entity> ents = new List<Entity>();
            Line line = new Line(startPoint, endPoint);
            // For a straight line, each offset side yields one parallel line. The positive and
            // negative distances put the two walls on opposite sides of the axis.
            DBObjectCollection lineColl = line.GetOffsetCurves(diameter / 2);
            for (int i = 0; i < lineColl.Count; i++)
            {
                Entity ent = (Entity)lineColl[i];
                ent.Layer = layer;
                ents.Add(ent);
            }
            // Clearing only empties the collection before it is reused. The walls already copied
            // into ents are kept.
            lineColl.Clear();
            lineColl = line.GetOffsetCurves(-diameter / 2);
            for (int i = 0; i < lineColl.Count; i++)
            {
                Entity ent = (Entity)lineColl[i];
                ent.Layer = layer;
                ents.Add(ent);
            }
            // The axis line is returned only as the optional centre line, and it always goes on
            // layer "2" whatever layer is passed. When centerLine is false, the axis line is
            // dropped.
            if (centerLine)
            {
                line.Layer = "2";
                ents.Add(line);
            }
            return ents;
        }

        /// <summary>
        /// Extension form of the straight tube: builds the entities with the static overload and
        /// appends them to ents.
        /// </summary>
        public static void AddTube(this List<Entity> ents, string layer, Point3d startPoint, Point3d endPoint, double diameter, bool centerLine)
        {
            AddTube(layer, startPoint, endPoint, diameter, centerLine).ForEach(ent => ents.Add(ent));
        }

        /// <summary>
        /// Draws a curved tube as two concentric arcs about center with the same start and end
        /// angles, at radius ∓ diameter/2. For example, radius 50 and diameter 10 give walls at 45
        /// and 55. The optional centre arc at radius 50 goes on layer "2".
        /// </summary>
        public static List<Entity> AddTube(string layer, Point3d center, double radius, double startAngle, double endAngle, double diameter, bool centerLine)
        {
            List<Entity> ents = new List<Entity>();
            Arc arc = new Arc(center, radius - diameter / 2, startAngle, endAngle);
            arc.Layer = layer;
            ents.Add(arc);
            arc = new Arc(center, radius + diameter / 2, startAngle, endAngle);
            arc.Layer = layer;
            ents.Add(arc);
            if (centerLine)
            {
                arc = new Arc(center, radius, startAngle, endAngle);
                arc.Layer = "2";
                ents.Add(arc);
            }
            return ents;
        }

        /// <summary>
        /// Extension form of the curved tube, appending the arcs to ents.
        /// </summary>
        public static void AddTube(this List<Entity> ents, string layer, Point3d center, double radius, double startAngle, double endAngle, double diameter, bool centerLine)
        {
            AddTube(layer, center, radius, startAngle, endAngle, diameter, centerLine).ForEach(ent => ents.Add(ent));
        }

        /// <summary>
        /// Builds a fillet arc of the given radius tangent to both sides of the corner at corner.
        /// startAngle and endAngle are the arc's own angles in radians, and their difference sets
        /// the corner's opening.
        /// </summary>
        public static Arc AddFillet(string layer, Point3d corner, double startAngle, double endAngle, double radius)
        {
            Arc arc = new Arc();
            Point3d center = new Point3d();
            // Half of the arc's span. The corner's interior angle is π minus the span, so the
            // corner-to-centre distance is radius / sin((π − span)/2), which equals radius /
            // cos(wedgeAngle). A span of π makes the cosine zero.
            double wedgeAngle = (endAngle - startAngle) / 2;
            double cornerToCenterLength = radius / Math.Cos(wedgeAngle);
            // Places the centre by rotating a point at that distance on +X about corner. Trace:
            // start 0, end π/2, radius 1 gives wedge π/4, distance √2 and rotation 5π/4, so the
            // centre is corner − (1, 1). The arc then runs from (corner.X, corner.Y − 1) to
            // (corner.X − 1, corner.Y), touching both edges of a corner that opens down and left.
            center = new Point3d(corner.X + cornerToCenterLength, corner.Y, 0).RotateBy(endAngle + Math.PI / 2 + (Math.PI / 2 - wedgeAngle), Vector3d.ZAxis, corner);
            arc.Center = center;
            arc.StartAngle = startAngle;
            arc.EndAngle = endAngle;
            arc.Radius = radius;
            arc.Layer = layer;
            return arc;
        }

        /// <summary>
        /// Extension form: appends the single fillet arc to ents.
        /// </summary>
        public static void AddFillet(this List<Entity> ents, string layer, Point3d corner, double startAngle, double endAngle, double radius)
        {
            ents.Add(AddFillet(layer, corner, startAngle, endAngle, radius));
        }

        /// <summary>
        /// Draws a flattened-tube mark 10 units along vector from center. It consists of a cross
        /// line of length width perpendicular to vector and a half ellipse bulging 40 units in the
        /// vector's direction.
        /// </summary>
        public static List<Entity> AddFlatten(string layer, Point3d center, Vector2d vector, double width)
        {
            List<Entity> ents = new List<Entity>();
            // The ellipse's radius ratio is width / 80, and the ratio must not exceed 1. Wider
            // inputs therefore return an empty list instead.
            if (width > 80) return ents;
            Point3d centerP = new Point3d();
            Point3d startP1 = new Point3d();
            Point3d startP2 = new Point3d();
            Point3d endP1 = new Point3d();
            Line line = new Line();
            double rotateAngle = vector.Angle;
            // Vector of length 40 along vector's angle, used as the ellipse's major axis. Its
            // length together with the ratio width/80 gives a minor radius of width/2.
            Vector3d moveDist = new Vector3d(40 * Math.Cos(rotateAngle), 40 * Math.Sin(rotateAngle), 0);
            startP2 = new Point3d(center.X + 10, center.Y, 0);
            centerP = startP2.RotateBy(rotateAngle, Vector3d.ZAxis, center);
            // Each end of the cross line is built straight above or below centerP and then rotated
            // by the vector's angle. This puts both ends width/2 from centerP at right angles to
            // vector.
            startP2 = new Point3d(centerP.X, centerP.Y + width / 2, 0);
            startP1 = startP2.RotateBy(rotateAngle, Vector3d.ZAxis, centerP);
            startP2 = new Point3d(centerP.X, centerP.Y - width / 2, 0);
            endP1 = startP2.RotateBy(rotateAngle, Vector3d.ZAxis, centerP);
            line = new Line(startP1, endP1);
            line.Layer = layer;
            ents.Add(line);
            // Parameters −π/2 to π/2 keep the half on the +major side. Its ends fall at centerP ∓
            // width/2 along the minor axis, which are exactly endP1 and startP1, so the curve
            // closes the cross line. For example, width 20 gives a minor radius of 10.
            Ellipse outSideOfTube = new Ellipse(centerP, Vector3d.ZAxis, moveDist, width / 80, -Math.PI / 2, Math.PI / 2);
            outSideOfTube.Layer = layer;
            ents.Add(outSideOfTube);
            return ents;
        }

        public static void AddFlatten(this List<Entity> ents, string layer, Point3d center, Vector2d vector, double width)
        {
            AddFlatten(layer, center, vector, width).ForEach(ent => ents.Add(ent));
        }

        /// <summary>
        /// Draws a slot (obround) of straight length length and width width, centred on center and
        /// turned by rotateAngle. The overall extent along the slot is length + width; length 40
        /// and width 10 span 50.
        /// </summary>
        public static List<Entity> AddLongHole(string layer, Point3d center, double length, double width, double rotateAngle)
        {
            List<Entity> ents = new List<Entity>();
            // The shape is built around the origin and then moved to center. The rotation is about
            // center, so it has to come after the move; applying it first would swing the slot
            // around center instead of turning it in place.
            Matrix3d matrix = Matrix3d.Displacement(Point3d.Origin.GetVectorTo(center));
            Matrix3d rotate = Matrix3d.Rotation(rotateAngle, Vector3d.ZAxis, center);
            Point3d pt0 = new Point3d();
            pt0 = new Point3d(-length / 2, 0, 0);
            // Left semicircle from π/2 to 4.71238898038469 (3π/2), centred at −length/2.
            ArcTools.AddArc(ents, layer, pt0, width / 2, Math.PI / 2, 4.71238898038469);
            pt0 = new Point3d(length / 2, 0, 0);
            // Right semicircle from −π/2 to π/2, centred at +length/2, so both caps open toward
            // the middle.
            ArcTools.AddArc(ents, layer, pt0, width / 2, -Math.PI / 2, Math.PI / 2);
            pt0 = new Point3d(0, -width / 2, 0);
            // Bottom and top edges at y = ∓width/2, each reaching length/2 either side of x = 0 so
            // they meet the caps' ends.
            LineTools.AddLine(ents, layer, pt0, length / 2, length / 2, 0, 0);
            pt0 = new Point3d(0, width / 2, 0);
            LineTools.AddLine(ents, layer, pt0, length / 2, length / 2, 0, 0);
            foreach (Entity ent in ents)
            {
                ent.TransformBy(matrix);
                ent.TransformBy(rotate);
            }
            return ents;
        }

        /// <summary>
        /// Extension form: appends the slot entities to ents through the list Add helper above.
        /// </summary>
        public static void AddLongHole(this List<Entity> ents, string layer, Point3d center, double length, double width, double rotateAngle)
        {
            ents.Add(AddLongHole(layer, center, length, width, rotateAngle));
        }

        /// <summary>
        /// Returns mirrored clones of every entity across line. The source entities are not moved,
        /// and the result holds only the copies.
        /// </summary>
        public static List<Entity> MirrorClone(this List<Entity> ents, Line3d line)
        {
            List<Entity> newEnts = new List<Entity>();
            Matrix3d matrix = Matrix3d.Mirroring(line);
            for (int i = 0; i < ents.Count; i++)
            {
                Entity cloneEnt = (ents[i].Clone() as Entity);
                cloneEnt.TransformBy(matrix);
                newEnts.Add(cloneEnt);
            }
            return newEnts;
        }

        /// <summary>
        /// Moves a database-resident entity by the vector from sourcePt to targetPt. It opens the
        /// entity for write through GetObject, so a transaction must be active, and it downgrades
        /// the open once the transform is done.
        /// </summary>
        public static void Move(this ObjectId id, Point3d sourcePt, Point3d targetPt)
        {
            Matrix3d matrix = Matrix3d.Displacement(sourcePt.GetVectorTo(targetPt));
            Entity ent = id.GetObject(OpenMode.ForWrite) as Entity;
            ent.TransformBy(matrix);
            ent.DowngradeOpen();
        }

        /// <summary>
        /// Moves an entity in place whether or not it is in a database. A new entity (IsNewObject)
        /// is transformed directly. A stored one is moved through its ObjectId so that it is opened
        /// for write first.
        /// </summary>
        public static void Move(this Entity ent, Point3d sourcePt, Point3d targetPt)
        {
            if (ent.IsNewObject)
            {
                Matrix3d matrix = Matrix3d.Displacement(sourcePt.GetVectorTo(targetPt));
                ent.TransformBy(matrix);
            }
            else ent.ObjectId.Move(sourcePt, targetPt);
        }

        /// <summary>
        /// Returns a copy displaced by (x, y, z); the original stays where it is.
        /// </summary>
        public static Entity MoveClone(this Entity ent, double x, double y, double z)
        {
            Entity ent2 = ent.Clone() as Entity;
            Matrix3d matrix = Matrix3d.Displacement(new Vector3d(x, y, z));
            ent2.TransformBy(matrix);
            return ent2;
        }

        /// <summary>
        /// Wraps a single entity in a list so that the list-based helpers, such as the two-argument
        /// TransformBy, can take it.
        /// </summary>
        public static List<Entity> ToList(this Entity ent)
        {
            return new List<Entity> { ent };
        }

        /// <summary>
        /// Each matrix is applied to every entity gathered so far, including copies made by earlier
        /// matrices, and the results are appended. So n entities and k matrices give n·2^k entries.
        /// For example, entity e with matrices A and B gives [e, A(e), B(e), B(A(e))]. The
        /// originals are included uncloned.
        /// </summary>
        public static List<Entity> TransformBy(this List<Entity> ents, params Matrix3d[] mts)
        {
            List<Entity> newEnts = new List<Entity>();
            ents.ForEach(ent => newEnts.Add(ent));
            foreach (Matrix3d mt in mts)
            {
                List<Entity> es = new List<Entity>();
                newEnts.ForEach(ent =>
                {
                    Entity e = (Entity)ent.Clone();
                    e.TransformBy(mt);
                    es.Add(e);
                });
                es.ForEach(ent => newEnts.Add(ent));
            }
            return newEnts;
        }

        /// <summary>
        /// Returns a transformed clone of each entity, each followed by its source unless
        /// eraseSource is true. With true, the source is only left out of the returned list;
        /// nothing is erased from any database here. BoltAssembly uses this with a mirror matrix to
        /// get both halves of a symmetric shape.
        /// </summary>
        public static List<Entity> TransformBy(this List<Entity> ents, Matrix3d mt, bool eraseSource)
        {
            List<Entity> newEnts = new List<Entity>();
            foreach (Entity ent in ents)
            {
                Entity cloneEnt = (Entity)ent.Clone();
                cloneEnt.TransformBy(mt);
                newEnts.Add(cloneEnt);
                if (!eraseSource) newEnts.Add(ent);
            }
            return newEnts;
        }

        /// <summary>
        /// Builds a block definition for a rectangular hollow section a wide and b high with wall
        /// t. The outer corners have radius 2t and the inner corners radius t, both centred 2t in
        /// from each outer corner. The straight sides only keep their direction while a and b
        /// exceed 4t.
        /// </summary>
        public static ObjectId RectangularTube(double a, double b, double t)
        {
            ObjectId id = ObjectId.Null;
            Database db = HostApplicationServices.WorkingDatabase;
            BlockTable bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead);
            BlockTableRecord btr = new BlockTableRecord();
            btr.Name = StringTools.BLK_NAME();
            List<Entity> ents = new List<Entity>();
            Point3d pt;
            Point3d pt2;

            // The centre lines go on layer "2" and reach 0.75·a and 0.75·b from the origin, so
            // they overshoot the outline by a quarter of each size.
            pt = new Point3d(-0.75 * a, 0, 0);
            pt2 = new Point3d(0.75 * a, 0, 0);
            LineTools.AddLine(ents, "2", pt, pt2);

            pt = new Point3d(0, -0.75 * b, 0);
            pt2 = new Point3d(0, 0.75 * b, 0);
            LineTools.AddLine(ents, "2", pt, pt2);

            // For a = 100, b = 50 and t = 5, the outer vertical sides run from y = −15 to 15 and
            // end where the corner arcs centred at (±40, ±15) begin.
            pt = new Point3d(-0.5 * a, -0.5 * b + 2 * t, 0);
            pt2 = new Point3d(-0.5 * a, 0.5 * b - 2 * t, 0);
            LineTools.AddLine(ents, "0", pt, pt2);

            pt = new Point3d(0.5 * a, -0.5 * b + 2 * t, 0);
            pt2 = new Point3d(0.5 * a, 0.5 * b - 2 * t, 0);
            LineTools.AddLine(ents, "0", pt, pt2);

            pt = new Point3d(-0.5 * a + t, -0.5 * b + 2 * t, 0);
            pt2 = new Point3d(-0.5 * a + t, 0.5 * b - 2 * t, 0);
            LineTools.AddLine(ents, "0", pt, pt2);

            pt = new Point3d(0.5 * a - t, -0.5 * b + 2 * t, 0);
            pt2 = new Point3d(0.5 * a - t, 0.5 * b - 2 * t, 0);
            LineTools.AddLine(ents, "0", pt, pt2);

            pt = new Point3d(-0.5 * a + 2 * t, -0.5 * b, 0);
            pt2 = new Point3d(0.5 * a - 2 * t, -0.5 * b, 0);
            LineTools.AddLine(ents, "0", pt, pt2);

            pt = new Point3d(-0.5 * a + 2 * t, 0.5 * b, 0);
            pt2 = new Point3d(0.5 * a - 2 * t, 0.5 * b, 0);
            LineTools.AddLine(ents, "0", pt, pt2);

            pt = new Point3d(-0.5 * a + 2 * t, -0.5 * b + t, 0);
            pt2 = new Point3d(0.5 * a - 2 * t, -0.5 * b + t, 0);
            LineTools.AddLine(ents, "0", pt, pt2);

            pt = new Point3d(-0.5 * a + 2 * t, 0.5 * b - t, 0);
            pt2 = new Point3d(0.5 * a - 2 * t, 0.5 * b - t, 0);
            LineTools.AddLine(ents, "0", pt, pt2);

            // Each corner gets two arcs about one shared centre: radius t meets the inner lines,
            // which are inset by t, and radius 2t meets the outer lines. Here the arcs span 0 to
            // π/2 for the top-right corner.
            pt = new Point3d(0.5 * a - 2 * t, 0.5 * b - 2 * t, 0);
            ArcTools.AddArc(ents, "0", pt, t, 0, Math.PI / 2);
            ArcTools.AddArc(ents, "0", pt, 2 * t, 0, Math.PI / 2);

            pt = new Point3d(-0.5 * a + 2 * t, 0.5 * b - 2 * t, 0);
            ArcTools.AddArc(ents, "0", pt, t, Math.PI / 2, Math.PI);
            ArcTools.AddArc(ents, "0", pt, 2 * t, Math.PI / 2, Math.PI);
            pt = new Point3d(-0.5 * a + 2 * t, -0.5 * b + 2 * t, 0);
            ArcTools.AddArc(ents, "0", pt, t, Math.PI, 4.71238898038469);
            ArcTools.AddArc(ents, "0", pt, 2 * t, Math.PI, 4.71238898038469);
            pt = new Point3d(0.5 * a - 2 * t, -0.5 * b + 2 * t, 0);
            ArcTools.AddArc(ents, "0", pt, t, -Math.PI / 2, 0);
            ArcTools.AddArc(ents, "0", pt, 2 * t, -Math.PI / 2, 0);
            // The entities are appended before the record is added to the block table, so they go
            // into the database with it.
            ents.ForEach(ent => btr.AppendEntity(ent));
            // The block table was opened for read, so it is upgraded before Add and downgraded
            // afterwards. Registering the new record with the transaction manager needs an active
            // transaction.
            bt.UpgradeOpen();
            id = bt.Add(btr);
            db.TransactionManager.AddNewlyCreatedDBObject(btr, true);
            bt.DowngradeOpen();
            return id;
        }

        /// <summary>
        /// Builds an equal- or unequal-leg angle section with its heel at the origin. The vertical
        /// leg is a long and the horizontal leg is b long, with thickness t, root radius r and toe
        /// radius t/3.
        /// </summary>
        public static ObjectId AngleSteel(double a, double b, double t, double r)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            List<Entity> ents = new List<Entity>();
            Point3d pt1 = new Point3d();
            Point3d pt2 = new Point3d();
            pt1 = Point3d.Origin;
            pt2 = new Point3d(0, a, 0);
            LineTools.AddLine(ents, "0", pt1, pt2);
            pt1 = Point3d.Origin;
            pt2 = new Point3d(b, 0, 0);
            LineTools.AddLine(ents, "0", pt1, pt2);
            pt1 = new Point3d(0, a, 0);
            pt2 = new Point3d(2 * t / 3, a, 0);
            LineTools.AddLine(ents, "0", pt1, pt2);
            pt1 = new Point3d(b, 0, 0);
            pt2 = new Point3d(b, 2 * t / 3, 0);
            LineTools.AddLine(ents, "0", pt1, pt2);
            // The inner faces stop at t + r, where the root arc centred at (t + r, t + r) begins,
            // and at a − t/3 and b − t/3, where the toe arcs begin.
            pt1 = new Point3d(t, a - t / 3, 0);
            pt2 = new Point3d(t, t + r, 0);
            LineTools.AddLine(ents, "0", pt1, pt2);
            pt1 = new Point3d(t + r, t, 0);
            pt2 = new Point3d(b - t / 3, t, 0);
            LineTools.AddLine(ents, "0", pt1, pt2);
            pt1 = new Point3d(2 * t / 3, a - t / 3, 0);
            // Toe arc centred at (2t/3, a − t/3): it starts at (t, a − t/3) on the inner face and
            // ends at (2t/3, a) on the leg end line.
            ArcTools.AddArc(ents, "0", pt1, t / 3, 0, Math.PI / 2);
            pt1 = new Point3d(b - t / 3, 2 * t / 3, 0);
            ArcTools.AddArc(ents, "0", pt1, t / 3, 0, Math.PI / 2);
            pt1 = new Point3d(t + r, t + r, 0);
            // Root arc from π to 4.71238898038469 (3π/2), joining (t, t + r) on the vertical leg
            // to (t + r, t) on the horizontal leg.
            ArcTools.AddArc(ents, "0", pt1, r, Math.PI, 4.71238898038469);
            // Unlike the other builders, registration of the block definition is left to
            // BlockTools.AddBlockTableRecord, whose result is returned.
            return BlockTools.AddBlockTableRecord(db, ents);
        }

        /// <summary>
        /// Builds a channel-section block with overall height h and flange width b, the web running
        /// up the Y axis from the origin. The lower flange's inner face slopes and has fillets, and
        /// that part is mirrored across the X axis to form the upper flange.
        /// </summary>
        public static ObjectId Channel(double h, double b, double d, double r)
        {
            ObjectId id = ObjectId.Null;
            Database db = HostApplicationServices.WorkingDatabase;
            BlockTable bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead);
            BlockTableRecord btr = new BlockTableRecord();
            btr.Name = StringTools.BLK_NAME();
            List<Entity> ents = new List<Entity>();
            Point3d pt1 = new Point3d();
            Point3d pt2 = new Point3d();
            pt1 = Point3d.Origin;
            LineTools.AddLine(ents, "2", pt1, b / 10, b, 0, 0);
            pt1 = Point3d.Origin;
            LineTools.AddLine(ents, "0", pt1, 0, h);
            pt1 = new Point3d(0, -h / 2, 0);
            LineTools.AddLine(ents, "0", pt1, 0, b, 0, 0);
            pt1 = new Point3d(0, h / 2, 0);
            LineTools.AddLine(ents, "0", pt1, 0, b, 0, 0);
            // The inner flange face falls 1 in 10, so its angle is atan(0.1), about 5.71°.
            double angle = Math.Atan(0.1);

            List<Entity> ents2 = new List<Entity>();

            pt1 = Point3d.Origin;
            pt2 = new Point3d(10, 0, 0);
            // Mirror line along the X axis (origin to (10, 0)). Everything later placed in ents2
            // is added both as drawn and as its reflection.
            Matrix3d mirror = Matrix3d.Mirroring(new Line3d(pt1, pt2));

            pt1 = new Point3d(d, -h / 2, 0);
            pt2 = new Point3d(d, h / 2, 0);
            Line outSideOfChannel = new Line(pt1, pt2);

            // The sloping line passes through the flange's mid-width point between d and b, at
            // height r above the bottom face. It is tilted by −angle, so it drops toward the
            // flange tip.
            pt1 = new Point3d(d + (b - d) / 2, -h / 2 + r, 0);
            pt2 = new Point3d(pt1.X + 10, pt1.Y, 0).RotateBy(-angle, Vector3d.ZAxis, pt1);
            Line slopeLine = new Line(pt1, pt2);

            pt1 = new Point3d(b, -h / 2, 0);
            pt2 = new Point3d(b, h / 2, 0);
            Line LineBOutside = new Line(pt1, pt2);

            // Taking [0] throws when the lines miss each other; ExtendArgument lets the short slope
            // line be extended to meet the full-height web and flange-tip lines.
            Point3d pointA = IntersectWith(outSideOfChannel, slopeLine, Intersect.ExtendArgument)[0];
            // Root fillet of radius r in the corner between the web's inner face x = d and the
            // sloping face. Its end angle is tilted by the slope angle so that it stays tangent to
            // the sloped face.
            Arc rootFillet = AddFillet("0", pointA, Math.PI, 4.71238898038469 - angle, r);
            ents2.Add(rootFillet);
            Point3d pointA2 = IntersectWith(LineBOutside, slopeLine, Intersect.ExtendArgument)[0];
            // Tip fillet of radius r/2 where the sloping face meets the flange end x = b.
            Arc tipFillet = AddFillet("0", pointA2, 0, Math.PI / 2 - angle, r / 2);
            ents2.Add(tipFillet);
            // The web's inner line joins the root fillet's start to its reflection across the X
            // axis. It is symmetric itself, so it goes into ents directly and is not mirrored.
            pt1 = rootFillet.StartPoint;
            pt2 = new Point3d(pt1.X, -pt1.Y, 0);
            LineTools.AddLine(ents, "0", pt1, pt2);
            pt1 = rootFillet.EndPoint;
            pt2 = tipFillet.EndPoint;
            ents2.Add(LineTools.AddLine("0", pt1, pt2));
            pt1 = tipFillet.StartPoint;
            pt2 = new Point3d(b, -h / 2, 0);
            ents2.Add(LineTools.AddLine("0", pt1, pt2));
            // Each lower-flange piece is kept and also cloned across the X axis to make the upper
            // flange.
            foreach (Entity ent in ents2)
            {
                ents.Add(ent);
                Entity ent2 = (Entity)ent.Clone();
                ent2.TransformBy(mirror);
                ents.Add(ent2);
            }
            ents.ForEach(ent => btr.AppendEntity(ent));
            bt.UpgradeOpen();
            id = bt.Add(btr);
            db.TransactionManager.AddNewlyCreatedDBObject(btr, true);
            bt.DowngradeOpen();
            return id;
        }

        /// <summary>
        /// Builds a side view of a hex bolt, flat washer, spring washer and nut on a clamp
        /// thickness of distance. The data comes from the table for type and spec, and the method
        /// returns the new block definition's id or ObjectId.Null. Both type and spec are compared
        /// as exact strings, so specs starred in the table must be passed with the star.
        /// </summary>
        public static ObjectId BoltAssembly(string type, string spec, double distance)
        {
            ObjectId id = ObjectId.Null;
            //0:螺栓直径d  1:螺栓头作图外径D  2:螺栓头高H  4:螺栓长度最小值  5:螺栓长度最大值  7:平垫外径  
            //8:平垫厚度  9:弹垫内径  10:弹垫厚度  11:螺母厚度  12:螺母作图外径
            double[] doms = new double[13];
            // When type or spec does not match, doms stays all zeros. A length is then picked from
            // distance alone, but it exceeds the zero maximum and the method returns
            // ObjectId.Null.
            if (type == "GB/T 5780")
            {
                #region
                switch (spec)
                {
                    case "M5":
                        doms = new double[] { 5, 8.63, 3.5, 22, 25, 50, 5.5, 10, 1, 5.1, 1.3, 5.6, 8.63 };
                        break;
                    case "M6":
                        doms = new double[] { 6, 10.89, 4, 24, 30, 60, 6.6, 12, 1.6, 6.1, 1.6, 6.4, 10.89 };
                        break;
                    case "M8":
                        doms = new double[] { 8, 14.2, 5.3, 28, 40, 80, 9, 16, 1.6, 8.1, 2.1, 7.9, 14.2 };
                        break;
                    case "M10":
                        doms = new double[] { 10, 17.59, 6.4, 32, 45, 100, 11, 20, 2, 10.2, 2.6, 9.5, 17.59 };
                        break;
                    case "M12":
                        doms = new double[] { 12, 19.85, 7.5, 36, 55, 120, 13.5, 24, 2.5, 12.2, 3.1, 12.2, 19.85 };
                        break;
                    case "*M14":
                        doms = new double[] { 14, 22.78, 8.8, 40, 60, 140, 15.5, 28, 2.5, 14.2, 3.6, 13.9, 22.78 };
                        break;
                    case "M16":
                        doms = new double[] { 16, 26.17, 10, 44, 65, 160, 17.5, 30, 3, 16.2, 4.1, 15.9, 26.17 };
                        break;
                    case "*M18":
                        doms = new double[] { 18, 29.56, 11.5, 48, 80, 180, 20, 34, 3, 18.2, 4.5, 16.9, 29.56 };
                        break;
                    case "M20":
                        doms = new double[] { 20, 32.95, 12.5, 52, 80, 200, 22, 37, 3, 20.2, 5, 19, 32.95 };
                        break;
                    case "*M22":
                        doms = new double[] { 22, 37.29, 14, 56, 90, 220, 24, 39, 3, 22.5, 5.5, 20.2, 37.29 };
                        break;
                    case "M24":
                        doms = new double[] { 24, 39.55, 15, 60, 100, 240, 26, 44, 4, 24.5, 6, 22.3, 39.55 };
                        break;
                    case "*M27":
                        doms = new double[] { 27, 45.2, 17, 66, 110, 260, 30, 50, 4, 27.5, 6.8, 24.7, 45.2 };
                        break;
                    case "M30":
                        doms = new double[] { 30, 50.85, 18.7, 72, 120, 300, 33, 56, 4, 30.5, 7.5, 26.4, 50.85 };
                        break;
                    case "*M33":
                        doms = new double[] { 33, 55.37, 21, 78, 130, 320, 36, 60, 5, 33.5, 8.5, 29.5, 55.37 };
                        break;
                    case "M36":
                        doms = new double[] { 36, 60.79, 22.5, 84, 140, 360, 39, 66, 5, 36.5, 9, 31.9, 60.79 };
                        break;
                    case "*M39":
                        doms = new double[] { 39, 66.44, 25, 90, 150, 400, 42, 72, 6, 39.5, 10, 34.3, 66.44 };
                        break;
                    case "M42":
                        doms = new double[] { 42, 71.3, 26, 96, 180, 420, 45, 78, 8, 42.5, 10.5, 34.9, 71.3 };
                        break;
                    case "*M45":
                        doms = new double[] { 45, 76.95, 28, 102, 180, 440, 48, 85, 8, 45.5, 11, 36.9, 76.95 };
                        break;
                    case "M48":
                        doms = new double[] { 48, 82.6, 30, 108, 200, 480, 52, 92, 8, 48.5, 12, 38.9, 82.6 };
                        break;
                }
            }
            #endregion

            #region
            else if (type == "GB/T 5781")
            {
                switch (spec)
                {
                    case "M5":
                        doms = new double[] { 5, 8.63, 3.5, 2.4, 10, 50, 5.5, 10, 1, 5.1, 1.3, 5.6, 8.63 };
                        break;
                    case "M6":
                        doms = new double[] { 6, 10.89, 4, 3, 12, 60, 6.6, 12, 1.6, 6.1, 1.6, 6.4, 10.89 };
                        break;
                    case "M8":
                        doms = new double[] { 8, 14.2, 5.3, 4, 16, 80, 9, 16, 1.6, 8.1, 2.1, 7.9, 14.2 };
                        break;
                    case "M10":
                        doms = new double[] { 10, 17.59, 6.4, 4.5, 20, 100, 11, 20, 2, 10.2, 2.6, 9.5, 17.59 };
                        break;
                    case "M12":
                        doms = new double[] { 12, 19.85, 7.5, 5.3, 25, 120, 13.5, 24, 2.5, 12.2, 3.1, 12.2, 19.85 };
                        break;
                    case "*M14":
                        doms = new double[] { 14, 22.78, 8.8, 6, 30, 140, 15.5, 28, 2.5, 14.2, 3.6, 13.9, 22.78 };
                        break;
                    case "M16":
                        doms = new double[] { 16, 26.17, 10, 6, 30, 160, 17.5, 30, 3, 16.2, 4.1, 15.9, 26.17 };
                        break;
                    case "*M18":
                        doms = new double[] { 18, 29.56, 11.5, 7.5, 35, 180, 20, 34, 3, 18.2, 4.5, 16.9, 29.56 };
                        break;
                    case "M20":
                        doms = new double[] { 20, 32.95, 12.5, 7.5, 40, 200, 22, 37, 3, 20.2, 5, 19, 32.95 };
                        break;
                    case "*M22":
                        doms = new double[] { 22, 37.29, 14, 7.5, 45, 220, 24, 39, 3, 22.5, 5.5, 20.2, 37.29 };
                        break;
                    case "M24":
                        doms = new double[] { 24, 39.55, 15, 9, 50, 240, 26, 44, 4, 24.5, 6, 22.3, 39.55 };
                        break;
                    case "*M27":
                        doms = new double[] { 27, 45.2, 17, 9, 55, 280, 30, 50, 4, 27.5, 6.8, 24.7, 45.2 };
                        break;
                    case "M30":
                        doms = new double[] { 30, 50.85, 18.7, 10.5, 60, 300, 33, 56, 4, 30.5, 7.5, 26.4, 50.85 };
                        break;
                    case "*M33":
                        doms = new double[] { 33, 55.37, 21, 10.5, 65, 360, 36, 60, 5, 33.5, 8.5, 29.5, 55.37 };
                        break;
                    case "M36":
                        doms = new double[] { 36, 60.79, 22.5, 12, 70, 360, 39, 66, 5, 36.5, 9, 31.9, 60.79 };
                        break;
                    case "*M39":
                        doms = new double[] { 39, 66.44, 25, 12, 80, 400, 42, 72, 6, 39.5, 10, 34.3, 66.44 };
                        break;
                    case "M42":
                        doms = new double[] { 42, 71.3, 26, 13.5, 80, 420, 45, 78, 8, 42.5, 10.5, 34.9, 71.3 };
                        break;
                    case "*M45":
                        doms = new double[] { 45, 76.95, 28, 13.5, 90, 440, 48, 85, 8, 45.5, 11, 36.9, 76.95 };
                        break;
                    case "M48":
                        doms = new double[] { 48, 82.6, 30, 15, 100, 480, 52, 92, 8, 48.5, 12, 38.9, 82.6 };
                        break;
                }
            }
            #endregion

            // Length series in ascending order. The loop picks the first one long enough, so a
            // required length above 500 leaves boltLen at 0.
            double[] lens = new double[] { 10, 12, 16, 20, 25, 30, 35, 40, 45, 50, 55, 60, 65, 70, 80, 90, 100, 110, 120, 130, 140, 150, 160, 180, 200, 220, 240, 260, 280, 300, 320, 340, 360, 380, 400, 420, 440, 460, 480, 500 };
            double boltLen = 0;
            for (int i = 0; i < lens.Count(); i++)
            {
                // The required length is the clamp thickness plus the flat washer, spring washer
                // and nut thicknesses, plus 0.3·d of protrusion. For GB/T 5780 M10 and distance
                // 20: 20 + 2 + 2.6 + 9.5 + 3 = 37.1, so 40 is picked.
                if (lens[i] >= (distance + doms[8] + doms[10] + doms[11] + 0.3 * doms[0]))
                {
                    boltLen = lens[i];
                    break;
                }
            }
            // Raised to the table's minimum length. In the M10 example 40 becomes 45, which is
            // within the maximum of 100.
            if (boltLen > 0 && boltLen < doms[4])
                boltLen = doms[4];

            // If no length fits or it exceeds the table maximum, the method returns before any
            // layer or block record is created.
            if (boltLen == 0 || boltLen > doms[5])
                return id;

            Database db = HostApplicationServices.WorkingDatabase;
            BlockTable bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead);
            BlockTableRecord btr = new BlockTableRecord();
            btr.Name = StringTools.BLK_NAME();
            // Layers "1" and "2" are made sure of before entities are placed on them.
            LayerTools.AddLayer(db, "1", 3, "CONTINUOUS");
            LayerTools.AddLayer(db, "2", 1, "CENTER");

            List<Entity> ents = new List<Entity>();

            Point3d pt1 = new Point3d();
            Point3d pt2 = new Point3d();
            Point3d pt3 = new Point3d();
            double d = doms[0];//螺栓直径d
            double H = doms[2];//螺栓头高度H
            double h = doms[8];//平垫厚度h
            double dw = doms[10];//弹垫厚度dw
            double hz = doms[11];//螺母厚度hz
            double D = doms[1];//螺栓头作图外径D
            double S = doms[7];//平垫外径S
            // The spring washer is drawn as wide as its inner diameter plus twice its thickness.
            double DW = doms[9] + 2 * doms[10];//弹垫作图宽度DW
            double dz = doms[12];//螺母作图外径

            //螺栓
            pt1 = Point3d.Origin;
            // Mirror line along the bolt axis. Upper-half shapes passed through
            // TransformBy(mirror, false) come back as the reflected copy followed by the original.
            pt2 = new Point3d(10, 0, 0);//用于镜像
            Matrix3d mirror = Matrix3d.Mirroring(new Line3d(pt1, pt2));
            pt1 = Point3d.Origin;
            // The centre-line lengths H + d and boltLen + d exceed the head height and bolt length
            // by d each, so the axis overshoots both ends.
            LineTools.AddLine(ents, "2", pt1, H + d, boltLen + d, 0, 0);  //螺栓中心线
            pt1 = new Point3d(distance + h + dw + hz, d / 2, 0);
            // The thread's outer lines at ±d/2 span from the nut's outer face to 0.1·d short of
            // boltLen, where the tip chamfer starts.
            ents.Add(LineTools.AddLine("0", pt1, 0, boltLen - distance - h - dw - hz - 0.1 * d, 0, 0).TransformBy(mirror, false));//六角螺栓-右侧
            pt1 = new Point3d(distance + h + dw + hz, 0.4 * d, 0);//中缘线
            ents.Add(LineTools.AddLine("1", pt1, 0, boltLen - distance - h - dw - hz, 0, 0).TransformBy(mirror, false));
            // Chamfer from (boltLen − 0.1·d, d/2) to the tip at (boltLen, 0.4·d), mirrored to the
            // lower side.
            pt1 = new Point3d(boltLen - 0.1 * d, d / 2, 0);
            pt2 = new Point3d(boltLen, 0.4 * d, 0);
            ents.Add(LineTools.AddLine("0", pt1, pt2).ToList().TransformBy(mirror, false));
            pt1 = new Point3d(boltLen - 0.1 * d, 0, 0);
            // End lines at the chamfer start and at the tip, sized d and 0.8·d to match the ±d/2
            // and ±0.4·d lines.
            LineTools.AddLine(ents, "0", pt1, 0, d);
            pt1 = new Point3d(boltLen, 0, 0);
            LineTools.AddLine(ents, "0", pt1, 0, 0.8 * d);
            // The head runs from x = −H to x = 0. The back face is sized 0.75·D and the bearing
            // face D.
            pt1 = new Point3d(-H, 0, 0);
            LineTools.AddLine(ents, "0", pt1, 0, 0.75 * D);
            pt1 = Point3d.Origin;
            LineTools.AddLine(ents, "0", pt1, 0, D);
            pt1 = new Point3d(0, 0.25 * D, 0);
            // Head edge lines at 0.25·D and 0.5·D, each 0.85·H long, end where the three-point
            // arcs below begin.
            ents.Add(LineTools.AddLine("0", pt1, 0.85 * H, 0, 0, 0).TransformBy(mirror, false));
            pt1 = new Point3d(0, D / 2, 0);
            ents.Add(LineTools.AddLine("0", pt1, 0.85 * H, 0, 0, 0).TransformBy(mirror, false));
            pt1 = new Point3d(-0.85 * H, D / 2, 0);
            pt2 = new Point3d(-H, 0.375 * D, 0);
            pt3 = new Point3d(-0.85 * H, 0.25 * D, 0);
            // Three-point arc from (−0.85H, D/2) through (−H, 0.375D) to (−0.85H, 0.25D),
            // mirrored. The middle arc below is already symmetric about the axis, so it is added
            // once.
            ents.Add(ArcTools.AddArc("0", pt1, pt2, pt3).ToList().TransformBy(mirror, false));
            pt1 = new Point3d(-0.85 * H, 0.25 * D, 0);
            pt2 = new Point3d(-H, 0, 0);
            pt3 = new Point3d(-0.85 * H, -0.25 * D, 0);
            ArcTools.AddArc(ents, "0", pt1, pt2, pt3);

            //平垫、弹垫
            pt1 = new Point3d(distance + h / 2, 0, 0);
            // The flat washer rectangle is centred at distance + h/2, with thickness h and size S.
            // The spring washer follows straight after it.
            PolylineTools.AddRectangle(ents, "0", pt1, h, S);
            pt1 = new Point3d(distance + h + dw / 2, 0, 0);
            PolylineTools.AddRectangle(ents, "0", pt1, dw, DW);
            pt1 = new Point3d(distance + h, 0, 0);
            // Two parallel lines rising at 15° across the spring washer thickness, 2·dw·tan 15°
            // apart at the washer's left face.
            pt2 = new Point3d(distance + h + dw, dw * Math.Tan(Math.PI * 15 / 180), 0);
            LineTools.AddLine(ents, "0", pt1, pt2);
            pt1 = new Point3d(distance + h, -2 * dw * Math.Tan(Math.PI * 15 / 180), 0);
            pt2 = new Point3d(distance + h + dw, -dw * Math.Tan(Math.PI * 15 / 180), 0);
            LineTools.AddLine(ents, "0", pt1, pt2);

            //螺母
            pt1 = new Point3d(distance + h + dw + hz / 2, 0.25 * dz, 0);
            ents.Add(LineTools.AddLine("0", pt1, 0.85 * hz, 0).TransformBy(mirror, false));
            pt1 = new Point3d(distance + h + dw + hz / 2, dz / 2, 0);
            ents.Add(LineTools.AddLine("0", pt1, 0.85 * hz, 0).TransformBy(mirror, false));
            // Nut faces at distance + h + dw and that plus hz, each sized 0.75·dz.
            pt1 = new Point3d(distance + h + dw, 0, 0);
            LineTools.AddLine(ents, "0", pt1, 0, 0.75 * dz);
            pt1 = new Point3d(distance + h + dw + hz, 0, 0);
            LineTools.AddLine(ents, "0", pt1, 0, 0.75 * dz);
            // The nut arcs sit 0.075·hz in from each face, matching the head arcs' 0.15·H inset in
            // proportion.
            pt1 = new Point3d(distance + h + dw + 0.075 * hz, dz / 2, 0);
            pt2 = new Point3d(distance + h + dw, 0.375 * dz, 0);
            pt3 = new Point3d(distance + h + dw + 0.075 * hz, 0.25 * dz, 0);
            ents.Add(ArcTools.AddArc("0", pt1, pt2, pt3).ToList().TransformBy(mirror, false));
            pt1 = new Point3d(distance + h + dw + hz - 0.075 * hz, dz / 2, 0);
            pt2 = new Point3d(distance + h + dw + hz, 0.375 * dz, 0);
            pt3 = new Point3d(distance + h + dw + hz - 0.075 * hz, 0.25 * dz, 0);
            ents.Add(ArcTools.AddArc("0", pt1, pt2, pt3).ToList().TransformBy(mirror, false));
            pt1 = new Point3d(distance + h + dw + 0.075 * hz, 0.25 * dz, 0);
            pt2 = new Point3d(distance + h + dw, 0, 0);
            pt3 = new Point3d(distance + h + dw + 0.075 * hz, -0.25 * dz, 0);
            ents.Add(ArcTools.AddArc("0", pt1, pt2, pt3).ToList().TransformBy(mirror, false));
            pt1 = new Point3d(distance + h + dw + hz - 0.075 * hz, 0.25 * dz, 0);
            pt2 = new Point3d(distance + h + dw + hz, 0, 0);
            pt3 = new Point3d(distance + h + dw + hz - 0.075 * hz, -0.25 * dz, 0);
            ents.Add(ArcTools.AddArc("0", pt1, pt2, pt3).ToList().TransformBy(mirror, false));

            // Same registration order as the other block builders: append the entities, upgrade
            // the table, add the record, register it with the transaction, then downgrade.
            ents.ForEach(ent => btr.AppendEntity(ent));
            bt.UpgradeOpen();
            id = bt.Add(btr);
            db.TransactionManager.AddNewlyCreatedDBObject(btr, true);
            bt.DowngradeOpen();
            return id;
        }

        /// <summary>
        /// Draws lines inside a trapezoid whose top edge, upWidth wide, is centred on position and
        /// whose bottom edge, downWidth wide, lies height below. It returns two lines on layer "0"
        /// and one on layer "3".
        /// </summary>
        public static List<Entity> AddXC(Point3d position, double upWidth, double downWidth, double height, double xcWidth, double hideLineWidth)
        {
            List<Entity> ents = new List<Entity>();
            Point3d upLeftP = new Point3d();
            Point3d upRightP = new Point3d();
            Point3d downLeftP = new Point3d();
            Point3d downRightP = new Point3d();
            upLeftP = new Point3d(position.X - upWidth / 2, position.Y, 0);
            upRightP = new Point3d(position.X + upWidth / 2, position.Y, 0);
            downLeftP = new Point3d(position.X - downWidth / 2, position.Y - height, 0);
            downRightP = new Point3d(position.X + downWidth / 2, position.Y - height, 0);
            double lineWidth = PointTools.Distance2dTo(upLeftP, downRightP);
            // A line through downRight turned by this angle from the diagonal passes exactly
            // xcWidth from upLeft, because the diagonal length × sin(angle) = xcWidth. xcWidth
            // above the diagonal length makes Asin return NaN.
            double xcAngle = Math.Asin(xcWidth / lineWidth);
            Line LineA = new Line(upLeftP, downRightP);
            Matrix3d rotateMatrix = Matrix3d.Rotation(xcAngle, Vector3d.ZAxis, downRightP);
            Line xcLine = (Line)LineA.Clone();
            xcLine.TransformBy(rotateMatrix);
            Line LineB = new Line(upLeftP, downLeftP);
            // ExtendThis lets the rotated line, which is diagonal-length only, be extended to
            // reach the left side. The first intersection found is used.
            Point3d insertP = IntersectWith(xcLine, LineB, Intersect.ExtendThis)[0];
            Line xcLine2 = LineTools.AddLine("0", insertP, downRightP);
            ents.Add(xcLine2);
            // The same construction mirrored: the diagonal is turned about upLeft and extended to
            // the right side.
            Matrix3d rotateMatrix2 = Matrix3d.Rotation(xcAngle, Vector3d.ZAxis, upLeftP);
            Line xcLine3 = (Line)LineA.Clone();
            xcLine3.TransformBy(rotateMatrix2);
            Line LineC = new Line(upRightP, downRightP);
            Point3d insertP2 = IntersectWith(xcLine3, LineC, Intersect.ExtendThis)[0];
            Line xcLine4 = LineTools.AddLine("0", upLeftP, insertP2);
            ents.Add(xcLine4);
            // The second line is shifted sideways along its perpendicular, which is
            // upLeft→insertP2 turned −90°. The shift is that vector's length × hideLineWidth /
            // lineWidth.
            Matrix3d moveMatrix = Matrix3d.Displacement(PointTools.VectorTo(upLeftP, insertP2).RotateBy(-Math.PI / 2, Vector3d.ZAxis) * hideLineWidth / lineWidth);
            Line xcLine5 = (Line)xcLine4.Clone();
            xcLine5.TransformBy(moveMatrix);
            // The shifted line is extended to both sides so the layer "3" line spans the full
            // width of the trapezoid at that offset.
            Point3d insertP3 = IntersectWith(xcLine5, LineB, Intersect.ExtendThis)[0];
            Point3d insertP4 = IntersectWith(xcLine5, LineC, Intersect.ExtendThis)[0];
            Line xcLine6 = LineTools.AddLine("3", insertP3, insertP4);
            ents.Add(xcLine6);
            return ents;
        }

        /// <summary>
        /// Extension form: appends the three lines to ents.
        /// </summary>
        public static void AddXC(this List<Entity> ents, Point3d position, double upWidth, double downWidth, double height, double xcWidth, double hideLineWidth)
        {
            AddXC(position, upWidth, downWidth, height, xcWidth, hideLineWidth).ForEach(ent => ents.Add(ent));
        }

        /// <summary>
        /// Adds a single-line text entity with the given layer, content, insertion point and
        /// height. Like the other builders, it is not in any database until the caller appends it.
        /// </summary>
        public static void AddText(this List<Entity> ents, string layer, string textString, Point3d position, double height)
        {
            DBText dBText = new DBText();
            dBText.Layer = layer;
            dBText.TextString = textString;
            dBText.Position = position;
            dBText.Height = height;
            ents.Add(dBText);
        }

        /// <summary>
        /// 求与其他线段的交点，用这个返回的集合不一定为起点到终点距离最短的交点
        /// </summary>
        /// <param name="intersectType">交点类型</param>
        public static Point3dCollection IntersectWith(this Entity ent, Entity entityPointer, Intersect intersectType)
        {
            // The collection starts empty and stays empty when the entities do not meet. Callers
            // that index [0] throw in that case.
            Point3dCollection ptColl = new Point3dCollection();
            // IntPtr.Zero is passed for both graphics-system markers, so the whole of each entity
            // is tested.
            ent.IntersectWith(entityPointer, intersectType, ptColl, IntPtr.Zero, IntPtr.Zero);
            return ptColl;
        }
    }
}
