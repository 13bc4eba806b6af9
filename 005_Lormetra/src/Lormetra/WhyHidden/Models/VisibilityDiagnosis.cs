/*
 * Records the immutable outcome of diagnosing one element in one view: a status and the reasons
 * found.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Lormetra.WhyHidden.Models;

public sealed class VisibilityDiagnosis
{
    public VisibilityDiagnosis(ElementId elementId, ElementId viewId, DiagnosisStatus status, IReadOnlyList<HiddenReasonResult>? reasons = null)
    {
        ElementId = elementId;
        ViewId = viewId;
        Status = status;
        // Null reasons become an empty array, so Reasons is never null.
        Reasons = reasons ?? Array.Empty<HiddenReasonResult>();
    }

    public ElementId ElementId { get; }

    public ElementId ViewId { get; }

    public DiagnosisStatus Status { get; }

    public IReadOnlyList<HiddenReasonResult> Reasons { get; }
}
