/*
 * Declares persistence for Segment instances keyed by Guid: save one, list all, find one by id,
 * and delete.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentRepository
    {
        void Save(Segment segment);
        IReadOnlyList<Segment> GetAll();
        Segment FindById(Guid id);
        void Delete(Guid id);
    }
}
