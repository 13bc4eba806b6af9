/*
 * Applies one fix payload to an element in a view inside its own Revit transaction. First it
 * checks the view, the element, whether the document is read-only and whether a transaction is
 * already open. Each failed precondition returns its own status with a message in the chosen
 * language. An exception inside the transaction becomes Failed and carries the exception message.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Lormetra.WhyHidden.Models;
using Strings;

namespace HiddenReasons;

public sealed class VisibilityFixer : FixService
{
    public Lormetra.WhyHidden.Models.VisibilityFixResult Apply(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.ElementId elementId,
        Autodesk.Revit.DB.ElementId viewId, Lormetra.WhyHidden.Models.FixPayload payload, bool useRussian)
    {
        // The view id must be valid and must resolve to a View, not just to any element.
        if (!ElementIdExtensions.IsValid(viewId) || document.GetElement(viewId) is not Autodesk.Revit.DB.View view)
        {
            return new Lormetra.WhyHidden.Models.VisibilityFixResult(Lormetra.WhyHidden.Models.FixStatus.ViewNotFound,
                useRussian ? StringTable.StringResource43() : StringTable.StringResource42());
        }

        if (!ElementIdExtensions.IsValid(elementId) || document.GetElement(elementId) == null)
        {
            return new Lormetra.WhyHidden.Models.VisibilityFixResult(Lormetra.WhyHidden.Models.FixStatus.ElementNotFound,
                useRussian ? StringTable.StringResource45() : StringTable.StringResource44());
        }

        // These checks run in order, so a missing view is reported before a read-only document.
        if (document.IsReadOnly)
        {
            return new Lormetra.WhyHidden.Models.VisibilityFixResult(Lormetra.WhyHidden.Models.FixStatus.DocumentReadOnly,
                useRussian ? StringTable.StringResource47() : StringTable.StringResource46());
        }

        // A modifiable document already has a transaction open, and Revit will not start another
        // one on it, so this returns early.
        if (document.IsModifiable)
        {
            return new Lormetra.WhyHidden.Models.VisibilityFixResult(Lormetra.WhyHidden.Models.FixStatus.TransactionAlreadyOpen,
                useRussian ? StringTable.StringResource49() : StringTable.StringResource48());
        }

        try
        {
            // Leaving the using block without Commit lets Revit roll back the partial changes.
            using var transaction = new Autodesk.Revit.DB.Transaction(document, StringTable.StringResource50());
            transaction.Start();
            ApplyPayload(payload, elementId, view);
            transaction.Commit();
            // Success carries no message.
            return new Lormetra.WhyHidden.Models.VisibilityFixResult(Lormetra.WhyHidden.Models.FixStatus.Applied, null);
        }
        catch (Exception ex)
        {
            return new Lormetra.WhyHidden.Models.VisibilityFixResult(Lormetra.WhyHidden.Models.FixStatus.Failed, ex.Message);
        }
    }

    private static void ApplyPayload(Lormetra.WhyHidden.Models.FixPayload payload, Autodesk.Revit.DB.ElementId elementId,
        Autodesk.Revit.DB.View view)
    {
        // A kind not listed here changes nothing, yet the transaction still commits and reports
        // Applied.
        switch (payload.Kind)
        {
            case Lormetra.WhyHidden.Models.FixKind.UnhideElement:
                view.UnhideElements(new List<ElementId> { elementId });
                break;
            case Lormetra.WhyHidden.Models.FixKind.ResetOverrideGraphics:
                // This starts from the payload's original overrides when present, otherwise from
                // default settings. In both cases the projection and cut line patterns are then
                // cleared.
                Autodesk.Revit.DB.OverrideGraphicSettings reset = payload.OriginalOverrides ?? new Autodesk.Revit.DB.OverrideGraphicSettings();
                reset.SetProjectionLinePatternId(ElementId.InvalidElementId);
                reset.SetCutLinePatternId(ElementId.InvalidElementId);
                view.SetElementOverrides(elementId, reset);
                break;
            case Lormetra.WhyHidden.Models.FixKind.ResetTemporaryHide:
                // This turns off temporary hide/isolate for the whole view, not only for this
                // element.
                view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                break;
        }
    }
}
