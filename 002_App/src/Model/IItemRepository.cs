using System;
using System.Collections.Generic;

namespace Model;

/// <summary>
///     Stores the segments and gives access to them by their id
/// </summary>
public interface IItemRepository {
    void Add(Segment2 segment);

    /// <summary>
    /// The returned list type offers no way to add or remove segments.
    /// </summary>
    IReadOnlyList<Segment2> GetAll();

    Segment2 Get(Guid id);

    void Remove(Guid id);
}
