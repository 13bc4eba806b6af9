/*
 * Declares eight contracts over segments, profiles, images, snapshots and selections, mostly keyed
 * by Guid. The placing, image and colour operations return int; the others return nothing or the
 * stored items.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace Contracts
{
	public interface IElementResolver
	{
		int Resolve(PlacementCommand command);
	}
	public interface ISegmentImageStore
	{
		int SaveImage(Guid segmentId, string imagePath);
		int SaveImageFromPath(string sourcePath, string imagePath);
		int StoreImage(Guid segmentId, string imagePath);
		int SaveImages(IReadOnlyList<Guid> segmentIds, string imagePath);
	}
	public interface ISegmentPlacer
	{
		/// <summary>
		/// A default value is bound from the type the caller uses, so calls through this interface
		/// get true when flag is omitted.
		/// </summary>
		int PlaceSegment(Guid profileId, double x, double y, bool flag = true);
	}
	public interface ISegmentSnapshots
	{
		void Record(ScopedKey key);
		Optional Snapshot(ScopedKey key);
	}
	public interface IMarkerRepository
	{
		void Add(SegmentProfile profile);
		IReadOnlyList<SegmentProfile> GetAll();
		SegmentProfile Get(Guid id);
		void Remove(Guid id);
	}
	public interface ISegmentColorChanger
	{
		/// <summary>
		/// As with PlaceSegment, callers that omit flag through this interface pass true.
		/// </summary>
		int ReplaceColors(Guid id, string oldCode, SegmentColor oldColor, string newCode, SegmentColor newColor, bool flag = true);
	}
	public interface ISegmentSelectionBatch
	{
		void Select(IReadOnlyList<Guid> ids);
		void Deselect(IReadOnlyList<Guid> ids);
		void Move(IReadOnlyList<Guid> ids, double distance);
		void MoveAll(IReadOnlyList<Guid> ids, double distance);
	}
	public interface ISegmentLinkStore
	{
		void Link(Segment2 segment, SegmentProfile profile);
		void Unlink(Segment2 segment, SegmentProfile profile);
		void Clear(Guid id);
	}
}
