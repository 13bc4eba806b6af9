/*
 * Holds one anchor as a mutable value: a CornerKind layer, an origin, four corner points and two
 * axis vectors, each read and written through its own Get/Set pair. Equality, hashing and
 * Deconstruct all cover the same eight fields in the same order. Two anchors are equal only when
 * every field matches under its type's default comparer. ToString builds its text from StringTable
 * entries followed by each field's own ToString, in declaration order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lormetra.Segments.Domain.ValueObjects;
using Resources;

namespace Model
{
    /// <summary>
    /// As a struct, assignment and passing by value copy all eight fields, so calling a setter on a
    /// copy, such as a value returned by a method or read from a collection, leaves the original
    /// unchanged.
    /// </summary>
    public struct Anchor : IEquatable<Anchor>
    {
        private CornerKind _layer;
        private Point3D _origin;
        private Point3D _cornerA;
        private Point3D _cornerB;
        private Point3D _cornerC;
        private Point3D _cornerD;
        private Vector3D _axisX;
        private Vector3D _axisY;

        /// <summary>
        /// Stores every argument as given, with no check that the corners relate to the origin or
        /// that the axes relate to each other; default(Anchor) bypasses this constructor and leaves
        /// every field at its type's default.
        /// </summary>
        public Anchor(CornerKind layer, Point3D origin, Point3D cornerA, Point3D cornerB, Point3D cornerC, Point3D cornerD, Vector3D axisX, Vector3D axisY)
        {
            _layer = layer;
            _origin = origin;
            _cornerA = cornerA;
            _cornerB = cornerB;
            _cornerC = cornerC;
            _cornerD = cornerD;
            _axisX = axisX;
            _axisY = axisY;
        }

        public CornerKind GetLayer()
        {
            return _layer;
        }

        public void SetLayer(CornerKind value)
        {
            _layer = value;
        }

        public Point3D GetOrigin()
        {
            return _origin;
        }

        public void SetOrigin(Point3D value)
        {
            _origin = value;
        }

        public Point3D GetCornerA()
        {
            return _cornerA;
        }

        public void SetCornerA(Point3D value)
        {
            _cornerA = value;
        }

        public Point3D GetCornerB()
        {
            return _cornerB;
        }

        public void SetCornerB(Point3D value)
        {
            _cornerB = value;
        }

        public Point3D GetCornerC()
        {
            return _cornerC;
        }

        public void SetCornerC(Point3D value)
        {
            _cornerC = value;
        }

        public Point3D GetCornerD()
        {
            return _cornerD;
        }

        public void SetCornerD(Point3D value)
        {
            _cornerD = value;
        }

        public Vector3D GetAxisX()
        {
            return _axisX;
        }

        public void SetAxisX(Vector3D value)
        {
            _axisX = value;
        }

        public Vector3D GetAxisY()
        {
            return _axisY;
        }

        public void SetAxisY(Vector3D value)
        {
            _axisY = value;
        }

        /// <summary>
        /// The output is two StringTable texts, then the member list from PrintMembers, a space and
        /// a closing brace; because PrintMembers always returns true, the space is always written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(StringTable.StringAt696());
            builder.Append(StringTable.CachedText034());
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// For each of the eight fields it appends a StringTable label and then that field's
        /// ToString, from layer first to axisY last, adding no separators beyond what the labels
        /// hold.
        /// </summary>
        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append(StringTable.StringAt697());
            builder.Append(GetLayer().ToString());
            builder.Append(StringTable.StringAt698());
            builder.Append(GetOrigin().ToString());
            builder.Append(StringTable.StringAt699());
            builder.Append(GetCornerA().ToString());
            builder.Append(StringTable.StringAt700());
            builder.Append(GetCornerB().ToString());
            builder.Append(StringTable.StringAt701());
            builder.Append(GetCornerC().ToString());
            builder.Append(StringTable.StringAt702());
            builder.Append(GetCornerD().ToString());
            builder.Append(StringTable.StringAt507());
            builder.Append(GetAxisX().ToString());
            builder.Append(StringTable.StringAt508());
            builder.Append(GetAxisY().ToString());
            return true;
        }

        /// <summary>
        /// Both operators defer to Equals(Anchor), so == and != always agree with Equals.
        /// </summary>
        public static bool operator !=(Anchor left, Anchor right)
        {
            return !(left == right);
        }

        public static bool operator ==(Anchor left, Anchor right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Folds the field hashes in order: the running value is multiplied by -1521134295 and the
        /// next field's hash is added, so swapping two corners normally changes the result; equal
        /// anchors hash alike because Equals uses the same eight fields and the same default
        /// comparers.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((((EqualityComparer<CornerKind>.Default.GetHashCode(_layer) * -1521134295
                + EqualityComparer<Point3D>.Default.GetHashCode(_origin)) * -1521134295
                + EqualityComparer<Point3D>.Default.GetHashCode(_cornerA)) * -1521134295
                + EqualityComparer<Point3D>.Default.GetHashCode(_cornerB)) * -1521134295
                + EqualityComparer<Point3D>.Default.GetHashCode(_cornerC)) * -1521134295
                + EqualityComparer<Point3D>.Default.GetHashCode(_cornerD)) * -1521134295
                + EqualityComparer<Vector3D>.Default.GetHashCode(_axisX)) * -1521134295
                + EqualityComparer<Vector3D>.Default.GetHashCode(_axisY);
        }

        /// <summary>
        /// Returns false for null and for any boxed value that is not an Anchor, and otherwise
        /// unboxes and compares field by field.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Anchor && Equals((Anchor)obj);
        }

        /// <summary>
        /// The &amp;&amp; chain runs in field order, so the first mismatching field ends the
        /// comparison.
        /// </summary>
        public bool Equals(Anchor other)
        {
            return EqualityComparer<CornerKind>.Default.Equals(_layer, other._layer)
                && EqualityComparer<Point3D>.Default.Equals(_origin, other._origin)
                && EqualityComparer<Point3D>.Default.Equals(_cornerA, other._cornerA)
                && EqualityComparer<Point3D>.Default.Equals(_cornerB, other._cornerB)
                && EqualityComparer<Point3D>.Default.Equals(_cornerC, other._cornerC)
                && EqualityComparer<Point3D>.Default.Equals(_cornerD, other._cornerD)
                && EqualityComparer<Vector3D>.Default.Equals(_axisX, other._axisX)
                && EqualityComparer<Vector3D>.Default.Equals(_axisY, other._axisY);
        }

        /// <summary>
        /// Supports var (layer, origin, a, b, c, d, x, y) = anchor; the outputs follow the
        /// constructor's parameter order.
        /// </summary>
        public void Deconstruct(out CornerKind layer, out Point3D origin, out Point3D cornerA, out Point3D cornerB, out Point3D cornerC, out Point3D cornerD, out Vector3D axisX, out Vector3D axisY)
        {
            layer = GetLayer();
            origin = GetOrigin();
            cornerA = GetCornerA();
            cornerB = GetCornerB();
            cornerC = GetCornerC();
            cornerD = GetCornerD();
            axisX = GetAxisX();
            axisY = GetAxisY();
        }
    }
}
