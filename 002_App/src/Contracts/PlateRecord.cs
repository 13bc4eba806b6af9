using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lormetra.Segments.Domain.ValueObjects;

namespace Contracts
{
    /// <summary>
    /// Mutable record compared by value over all eight fields. Setters alter Equals and
    /// GetHashCode, so an instance used as a dictionary key or set member must not be changed.
    /// </summary>
    public sealed class PlateRecord : IEquatable<PlateRecord>
    {
        private Guid _key;
        private string _label;
        private string _note;
        private double _offset;
        private string _tag;
        private SegmentColor _color;
        private int _rank;
        private double _span;

        public PlateRecord(Guid key, string label, string note, double offset, string tag, SegmentColor color, int rank, double span)
        {
            _key = key;
            _label = label;
            _note = note;
            _offset = offset;
            _tag = tag;
            _color = color;
            _rank = rank;
            _span = span;
        }

        /// <summary>
        /// Copies every field as is for Clone. Reference-type fields end up shared with the source.
        /// </summary>
        private PlateRecord(PlateRecord source)
        {
            _key = source._key;
            _label = source._label;
            _note = source._note;
            _offset = source._offset;
            _tag = source._tag;
            _color = source._color;
            _rank = source._rank;
            _span = source._span;
        }

        public Guid GetKey() => _key;
        public void SetKey(Guid value) => _key = value;

        public string GetLabel() => _label;
        public void SetLabel(string value) => _label = value;

        public string GetNote() => _note;
        public void SetNote(string value) => _note = value;

        public double GetOffset() => _offset;
        public void SetOffset(double value) => _offset = value;

        public string GetTag() => _tag;
        public void SetTag(string value) => _tag = value;

        public SegmentColor GetColor() => _color;
        public void SetColor(SegmentColor value) => _color = value;

        public int GetRank() => _rank;
        public void SetRank(int value) => _rank = value;

        public double GetSpan() => _span;
        public void SetSpan(double value) => _span = value;

        public PlateRecord Clone() => new PlateRecord(this);

        public void Deconstruct(out Guid key, out string label, out string note, out double offset, out string tag, out SegmentColor color, out int rank, out double span)
        {
            key = GetKey();
            label = GetLabel();
            note = GetNote();
            offset = GetOffset();
            tag = GetTag();
            color = GetColor();
            rank = GetRank();
            span = GetSpan();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Resources.StringTable.StringAt604());
            builder.Append(Resources.StringTable.CachedText034());
            // AppendMembers always reports true, so a space always precedes the closing brace.
            if (AppendMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool AppendMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException before the stack overflows when nested
            // ToString calls recurse.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            // Offset, rank and span are formatted with the current culture, so the text varies
            // with machine settings. A null label, note or tag appends nothing.
            builder.Append(Resources.StringTable.StringAt597()).Append(GetKey().ToString())
                   .Append(Resources.StringTable.StringAt569()).Append(GetLabel())
                   .Append(Resources.StringTable.StringAt476()).Append(GetNote())
                   .Append(Resources.StringTable.StringAt435()).Append(GetOffset().ToString())
                   .Append(Resources.StringTable.StringAt436()).Append(GetTag())
                   .Append(Resources.StringTable.StringAt598()).Append(GetColor().ToString())
                   .Append(Resources.StringTable.StringAt605()).Append(GetRank().ToString())
                   .Append(Resources.StringTable.StringAt600()).Append(GetSpan().ToString());
            return true;
        }

        public static bool operator ==(PlateRecord left, PlateRecord right)
        {
            // Null on both sides is equal. Null only on the left is unequal, and Equals is not
            // called.
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(PlateRecord left, PlateRecord right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a PlateRecord becomes null and so compares unequal.
            return Equals(obj as PlateRecord);
        }

        public bool Equals(PlateRecord other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // Comparison stops at the first differing field. Doubles use double.Equals, so NaN
            // matches NaN.
            return EqualityComparer<Guid>.Default.Equals(_key, other._key)
                && EqualityComparer<string>.Default.Equals(_label, other._label)
                && EqualityComparer<string>.Default.Equals(_note, other._note)
                && EqualityComparer<double>.Default.Equals(_offset, other._offset)
                && EqualityComparer<string>.Default.Equals(_tag, other._tag)
                && EqualityComparer<SegmentColor>.Default.Equals(_color, other._color)
                && EqualityComparer<int>.Default.Equals(_rank, other._rank)
                && EqualityComparer<double>.Default.Equals(_span, other._span);
        }

        public override int GetHashCode()
        {
            const int factor = -1521134295;
            // Every field compared in Equals is folded in here. A field added to one method must
            // be added to the other, so that equal records keep equal hashes. The running product
            // relies on int overflow wrapping and must stay unchecked.
            int hash = EqualityComparer<Type>.Default.GetHashCode(typeof(PlateRecord));
            hash = hash * factor + EqualityComparer<Guid>.Default.GetHashCode(_key);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_label);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_note);
            hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_offset);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_tag);
            hash = hash * factor + EqualityComparer<SegmentColor>.Default.GetHashCode(_color);
            hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(_rank);
            hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_span);
            return hash;
        }
    }
}
