using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;

namespace Model
{
    /// <summary>
    /// Immutable input for one placement. Every value is fixed at construction and read back
    /// through getters.
    /// </summary>
    public sealed class PlacementCommand
    {
        private readonly Guid _id;
        private readonly string _name;
        private readonly Dimensions _dimensions;
        private readonly int _quantity;
        private readonly string _profileId;
        private readonly bool _isEndAngle;
        private readonly string _beamProcess;
        private readonly string _endProcess;
        private readonly string _assortment;
        private readonly SegmentColor? _color;
        private readonly InstanceMode? _instanceMode;
        private readonly SegmentScope _scope;
        private readonly double? _length;
        private readonly string _lengthSource;
        private readonly SegmentColor? _colorSource;
        private readonly IReadOnlyList<Guid> _assemblyIds;
        private readonly bool _isKap;

        /// <summary>
        /// Only id, mark, name, dimensions and quantity are required. Scope defaults to
        /// AllInstances; the rest default to null or false.
        /// </summary>
        public PlacementCommand(Guid id, string mark, string name, Dimensions dimensions, int quantity, string profileId = null, bool isEndAngle = false, string beamProcess = null, string endProcess = null, string assortment = null, SegmentColor? color = null, InstanceMode? lGereinigd = null, SegmentScope cuttingMethod = SegmentScope.AllInstances, double? length = null, string lengthSource = null, SegmentColor? colorSource = null, IReadOnlyList<Guid> assemblyIds = null, bool isKap = false)
        {
            _id = id;
            Mark = mark;
            _name = name;
            _dimensions = dimensions;
            _quantity = quantity;
            _isEndAngle = isEndAngle;
            // Blank or whitespace-only text becomes null, so readers only have to test for null.
            _profileId = string.IsNullOrWhiteSpace(profileId) ? null : profileId;
            _beamProcess = string.IsNullOrWhiteSpace(beamProcess) ? null : beamProcess;
            // The end process goes through SegmentProfile.NormalizeScheduleGroup only when it is
            // not blank. Assortment and the length source below keep empty strings as given.
            _endProcess = string.IsNullOrWhiteSpace(endProcess) ? null : SegmentProfile.NormalizeScheduleGroup(endProcess);
            _assortment = assortment;
            _color = color;
            _instanceMode = lGereinigd;
            _scope = cuttingMethod;
            _length = length;
            _lengthSource = lengthSource;
            _colorSource = colorSource;
            // The list is kept by reference, without a copy, and may be null.
            _assemblyIds = assemblyIds;
            _isKap = isKap;
        }

        public string Mark { get; }

        public Guid GetId()
        {
            return _id;
        }

        public string GetName()
        {
            return _name;
        }

        public Dimensions GetDimensions()
        {
            return _dimensions;
        }

        public int GetDepth()
        {
            return _quantity;
        }

        public string GetCaption()
        {
            return _profileId;
        }

        public bool IsLocked()
        {
            return _isEndAngle;
        }

        public string GetDescription()
        {
            return _beamProcess;
        }

        public string GetReference()
        {
            return _endProcess;
        }

        public string GetNote()
        {
            return _assortment;
        }

        public SegmentColor? GetColor()
        {
            return _color;
        }

        public InstanceMode? GetAnchor()
        {
            return _instanceMode;
        }

        public SegmentScope GetScope()
        {
            return _scope;
        }

        public double? GetWeight()
        {
            return _length;
        }

        public string GetTag()
        {
            return _lengthSource;
        }

        public SegmentColor? GetHighlightColor()
        {
            return _colorSource;
        }

        public IReadOnlyList<Guid> GetChildIds()
        {
            return _assemblyIds;
        }

        public bool IsMirrored()
        {
            return _isKap;
        }

        /// <summary>
        /// Uses scope SingleInstance rather than the constructor's AllInstances default.
        /// Transparency() supplies the quantity and the end-angle flag is false. Length, its
        /// source, the colour source and the child ids stay null.
        /// </summary>
        public static PlacementCommand Create(SegmentProfile segment, InstanceMode lGereinigd, bool isKap = false)
        {
            return new PlacementCommand(segment.Id(), segment.Mark(), segment.Caption, segment.Size(), segment.Transparency(), segment.Description, false, segment.Comment, segment.ScheduleGroup(), segment.RalCode(), new SegmentColor?(segment.PaintColor()), new InstanceMode?(lGereinigd), SegmentScope.SingleInstance, null, null, null, null, isKap);
        }
    }
}
