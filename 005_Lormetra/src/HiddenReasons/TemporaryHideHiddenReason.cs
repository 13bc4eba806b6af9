/*
 * Reports that the view has an active temporary Hide/Isolate state, whichever elements that state
 * covers. The result carries a reset action labelled in both languages.
 */
using Autodesk.Revit.DB;

using Lormetra.WhyHidden.Models;

namespace HiddenReasons;

public sealed class TemporaryHideHiddenReason : HiddenReasonCheck
{
    public HiddenReasonResult? Evaluate(Element element, View view, bool isRussian)
    {
        try
        {
            // The state is a per-view flag, so the element is never consulted. Any exception from
            // the query ends the check with no result.
            if (!view.IsTemporaryHideIsolateActive()) return null;

            // The payload carries the reset kind and both language labels, plus the label chosen
            // by isRussian.
            return HiddenReasonResult.Create(
                HiddenReason.TemporaryHide,
                "Временно скрыт или изолирован",
                "Temporarily hidden or isolated",
                "В виде включено временное Скрыть/Изолировать. Сбросьте состояние, чтобы снова показать элемент.",
                "The view has temporary Hide & Isolate state. Reset it to show the element again.",
                isRussian,
                fix: new FixPayload
                {
                    Kind = FixKind.ResetTemporaryHide,
                    FixButtonLabelRu = "Сбросить видимость",
                    FixButtonLabelEn = "Reset visibility",
                    FixButtonLabel = isRussian ? "Сбросить видимость" : "Reset visibility",
                });
        }
        catch
        {
            return null;
        }
    }
}
