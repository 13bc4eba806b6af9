/*
 * Carries the inputs of one segment change as an immutable object: id, mark, description,
 * dimensions and transparency, plus optional text, colour, length-mode and scope values, previous
 * values and target segment ids. The constructor turns blank image paths and unfolded widths into
 * null and normalizes a non-blank schedule group. Create builds a command from a SegmentProfile.
 * Several getters return fields whose names differ from their own, so each getter is noted below
 * with the field it returns.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;

namespace Model
{
    public sealed class PlacementCommand
    {
        private readonly Guid _id;
        private readonly string _description;
        private readonly Dimensions _dimensions;
        private readonly int _transparency;
        private readonly string _imagePath;
        private readonly bool _imagePathSpecified;
        private readonly string _unfoldedWidth;
        private readonly string _scheduleGroup;
        private readonly string _ralCode;
        private readonly SegmentColor? _constructionColor;
        private readonly InstanceMode? _lengthInheritanceMode;
        private readonly SegmentScope _lengthEditScope;
        private readonly double? _previousLength;
        private readonly string _previousRalCode;
        private readonly SegmentColor? _previousConstructionColor;
        private readonly IReadOnlyList<Guid> _targetSegmentIds;
        private readonly bool _uniqueToSharedConfirmed;

        /// <summary>
        /// Only id, mark, description, dimensions and transparency are required. Scope defaults to
        /// AllInstances; the rest default to null or false.
        /// </summary>
        public PlacementCommand(Guid id, string mark, string description, Dimensions dimensions, int transparency, string imagePath = null, bool imagePathSpecified = false, string unfoldedWidth = null, string scheduleGroup = null, string ralCode = null, SegmentColor? constructionColor = null, InstanceMode? lengthInheritanceMode = null, SegmentScope lengthEditScope = SegmentScope.AllInstances, double? previousLength = null, string previousRalCode = null, SegmentColor? previousConstructionColor = null, IReadOnlyList<Guid> targetSegmentIds = null, bool uniqueToSharedConfirmed = false)
        {
            _id = id;
            Mark = mark;
            _description = description;
            _dimensions = dimensions;
            _transparency = transparency;
            _imagePathSpecified = imagePathSpecified;
            // A blank image path, such as "  ", becomes null; imagePathSpecified is stored
            // separately, so a true flag can be paired with a null path.
            _imagePath = string.IsNullOrWhiteSpace(imagePath) ? null : imagePath;
            // The unfolded width follows the same blank-to-null rule.
            _unfoldedWidth = string.IsNullOrWhiteSpace(unfoldedWidth) ? null : unfoldedWidth;
            // The schedule group goes through SegmentProfile.NormalizeScheduleGroup only when it is
            // not blank. The RAL code and the previous RAL code below keep empty strings as given.
            _scheduleGroup = string.IsNullOrWhiteSpace(scheduleGroup) ? null : SegmentProfile.NormalizeScheduleGroup(scheduleGroup);
            _ralCode = ralCode;
            _constructionColor = constructionColor;
            _lengthInheritanceMode = lengthInheritanceMode;
            _lengthEditScope = lengthEditScope;
            _previousLength = previousLength;
            _previousRalCode = previousRalCode;
            _previousConstructionColor = previousConstructionColor;
            // The list is kept as passed, null included, with no check for emptiness or duplicate
            // ids.
            _targetSegmentIds = targetSegmentIds;
            _uniqueToSharedConfirmed = uniqueToSharedConfirmed;
        }

        /// <summary>
        /// Set only by the constructor and stored as given, with no blank-to-null step.
        /// </summary>
        public string Mark { get; }

        public Guid GetId()
        {
            return _id;
        }

        public string GetName()
        {
            return _description;
        }

        public Dimensions GetDimensions()
        {
            return _dimensions;
        }

        /// <summary>
        /// Returns the transparency argument.
        /// </summary>
        public int GetDepth()
        {
            return _transparency;
        }

        /// <summary>
        /// Returns the image path, which is null when it was blank.
        /// </summary>
        public string GetCaption()
        {
            return _imagePath;
        }

        /// <summary>
        /// Returns the imagePathSpecified flag, not whether the image path is non-null.
        /// </summary>
        public bool IsLocked()
        {
            return _imagePathSpecified;
        }

        /// <summary>
        /// Returns the unfolded width, or null when it was blank.
        /// </summary>
        public string GetDescription()
        {
            return _unfoldedWidth;
        }

        /// <summary>
        /// Returns the normalized schedule group, or null when it was blank.
        /// </summary>
        public string GetReference()
        {
            return _scheduleGroup;
        }

        /// <summary>
        /// Returns the RAL code exactly as given, including an empty string.
        /// </summary>
        public string GetNote()
        {
            return _ralCode;
        }

        public SegmentColor? GetColor()
        {
            return _constructionColor;
        }

        /// <summary>
        /// Returns the length inheritance mode, or null when none was supplied.
        /// </summary>
        public InstanceMode? GetAnchor()
        {
            return _lengthInheritanceMode;
        }

        public SegmentScope GetScope()
        {
            return _lengthEditScope;
        }

        /// <summary>
        /// Returns the previous length.
        /// </summary>
        public double? GetWeight()
        {
            return _previousLength;
        }

        /// <summary>
        /// Returns the previous RAL code.
        /// </summary>
        public string GetTag()
        {
            return _previousRalCode;
        }

        /// <summary>
        /// Returns the previous construction colour.
        /// </summary>
        public SegmentColor? GetHighlightColor()
        {
            return _previousConstructionColor;
        }

        /// <summary>
        /// Returns the target segment ids, which may be null.
        /// </summary>
        public IReadOnlyList<Guid> GetChildIds()
        {
            return _targetSegmentIds;
        }

        /// <summary>
        /// Returns the uniqueToSharedConfirmed flag.
        /// </summary>
        public bool IsMirrored()
        {
            return _uniqueToSharedConfirmed;
        }

        /// <summary>
        /// Uses scope SingleInstance rather than the constructor's AllInstances default.
        /// Transparency() supplies the transparency and the image-path flag is false. The previous
        /// length, RAL code and colour and the target segment ids stay null.
        /// </summary>
        public static PlacementCommand Create(SegmentProfile profile, InstanceMode lengthInheritanceMode, bool uniqueToSharedConfirmed = false)
        {
            // The profile's Caption becomes the description, Description becomes the image path
            // and Comment becomes the unfolded width, so blank profile text in the last two
            // becomes null; the constructor normalizes the profile's schedule group again when it
            // is not blank.
            return new PlacementCommand(profile.Id(), profile.Mark(), profile.Caption, profile.Size(), profile.Transparency(), profile.Description, false, profile.Comment, profile.ScheduleGroup(), profile.RalCode(), new SegmentColor?(profile.PaintColor()), new InstanceMode?(lengthInheritanceMode), SegmentScope.SingleInstance, null, null, null, null, uniqueToSharedConfirmed);
        }
    }
}
