/*
 * Pairs a required SegmentProfile with a scale factor, and both stay fixed after construction.
 */
using System;
using Resources;

namespace Model
{
    public sealed class Measurement
    {
        private readonly SegmentProfile _source;
        private readonly double _scale;

        public Measurement(SegmentProfile source, double scale)
        {
            // A null source throws, but the scale is stored unchecked, so zero, negative or NaN
            // values pass through.
            _source = source ?? throw new ArgumentNullException(StringTable.StringAt692());
            _scale = scale;
        }

        public SegmentProfile GetSource()
        {
            return _source;
        }

        public double GetScale()
        {
            return _scale;
        }
    }
}
