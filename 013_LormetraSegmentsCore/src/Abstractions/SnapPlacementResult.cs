using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.Abstractions {
	/// <summary>
	/// Represents the resulting state after attempting to snap a segment creation request.
	/// </summary>
	public record struct SnapPlacementResult( SegmentCreationRequest Request, bool DidSnap, SnapAnchorKind? MatchedKind );
}
