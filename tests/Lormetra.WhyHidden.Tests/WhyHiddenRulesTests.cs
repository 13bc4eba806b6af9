/*
 * Tests the hidden-reason checks and the diagnoser against one JSON model that holds one element
 * for each way an element can be hidden, plus a set of views to test them in. Each test instance
 * opens the model into its own temporary folder and deletes that folder when it is disposed.
 * Checks are looked up by class name and evaluated one element and one view at a time. The
 * diagnoser tests then look at the combined status and the order of reasons for whole diagnoses,
 * and at how bad ids and unsupported view types are reported.
 */
using Autodesk.Revit.DB;
using HiddenReasons;
using Lormetra.WhyHidden.Models;
using RevitStandIn;

namespace Lormetra.WhyHidden.Tests;

/// <summary>The checks' rules on a model holding one element per way of hiding.</summary>
public sealed class WhyHiddenRulesTests : IDisposable
{
    /// <summary>
    /// Each element is paired with a view that hides it by one means. For example, wall 110 is
    /// created and demolished in phase 10 ("Existing"). Element 126 sits on workset 2, which is not
    /// visible by default. Element 125 belongs to the non-primary option 40. Element 118 lies
    /// outside view 200's section box, and element 130 spans z 1 to 3, from its sill of 1.0 plus
    /// its type height of 2.0.
    /// </summary>
    private const string Model = """
        {
          "title": "Rules", "activeView": 200, "isWorkshared": true,
          "worksets": [ { "id": 1, "name": "Shared", "visibleByDefault": true }, { "id": 2, "name": "Archive", "visibleByDefault": false } ],
          "elements": [
            { "id": 1, "class": "Level", "name": "Level 1", "elevation": 0.0 },
            { "id": 10, "class": "Phase", "name": "Existing", "sequence": 1 },
            { "id": 11, "class": "Phase", "name": "New Construction", "sequence": 2 },
            { "id": 20, "class": "PhaseFilter", "name": "Show New", "presentations": { "Existing": "DontShow" } },
            { "id": 21, "class": "PhaseFilter", "name": "Show All" },
            { "id": 30, "class": "ParameterFilterElement", "name": "Demo", "categories": ["OST_Furniture"], "rules": [ { "parameter": "Comments", "equals": "demo" } ] },
            { "id": 31, "class": "ParameterFilterElement", "name": "Ghost lines", "categories": ["OST_Furniture"], "rules": [ { "parameter": "Comments", "equals": "ghost" } ] },
            { "id": 32, "class": "SelectionFilterElement", "name": "Picked", "elements": [114] },
            { "id": 40, "class": "DesignOption", "name": "Option B", "primary": false },
            { "id": 50, "class": "RevitLinkType", "name": "Site.rvt" },
            { "id": 51, "class": "ElementType", "category": "OST_Doors", "name": "Door 2 ft", "parameters": { "FAMILY_HEIGHT_PARAM": 2.0 } },

            { "id": 100, "class": "Wall", "category": "OST_Walls", "name": "Wall", "level": 1, "phaseCreated": 11, "parameters": { "Structural": 1 }, "bbox": { "min": [0, 0, 0], "max": [10, 1, 3] } },
            { "id": 110, "class": "Wall", "category": "OST_Walls", "name": "Demolished", "level": 1, "phaseCreated": 10, "phaseDemolished": 10, "bbox": { "min": [0, 2, 0], "max": [10, 3, 3] } },
            { "id": 111, "class": "FamilyInstance", "category": "OST_Furniture", "name": "Old chair", "level": 1, "phaseCreated": 10, "bbox": { "min": [1, 1, 0], "max": [2, 2, 1] } },
            { "id": 112, "class": "FamilyInstance", "category": "OST_Furniture", "name": "Demo table", "level": 1, "parameters": { "Comments": "demo" }, "bbox": { "min": [3, 1, 0], "max": [4, 2, 1] } },
            { "id": 113, "class": "FamilyInstance", "category": "OST_Furniture", "name": "Ghost table", "level": 1, "parameters": { "Comments": "ghost" }, "bbox": { "min": [5, 1, 0], "max": [6, 2, 1] } },
            { "id": 114, "class": "FamilyInstance", "category": "OST_Furniture", "name": "Picked table", "level": 1, "bbox": { "min": [7, 1, 0], "max": [8, 2, 1] } },
            { "id": 115, "class": "Wall", "category": "OST_Walls", "name": "Cut ghost", "level": 1, "bbox": { "min": [0, 4, 0], "max": [10, 5, 3] } },
            { "id": 116, "class": "Wall", "category": "OST_Walls", "name": "Partition", "level": 1, "parameters": { "Structural": 0 }, "bbox": { "min": [0, 6, 0], "max": [10, 7, 3] } },
            { "id": 117, "class": "RevitLinkInstance", "category": "OST_RvtLinks", "name": "Site", "type": 50, "bbox": { "min": [0, 0, 0], "max": [1, 1, 1] } },
            { "id": 118, "class": "FamilyInstance", "category": "OST_GenericModel", "name": "Far box", "level": 1, "bbox": { "min": [60, 60, 0], "max": [61, 61, 1] } },
            { "id": 119, "class": "FamilyInstance", "category": "OST_GenericModel", "name": "Touching box", "level": 1, "bbox": { "min": [50, 0, 0], "max": [51, 1, 1] } },
            { "id": 120, "class": "FamilyInstance", "category": "OST_Columns", "name": "Column", "level": 1, "bbox": { "min": [9, 9, 0], "max": [10, 10, 3] } },
            { "id": 122, "class": "Element", "category": "OST_DetailComponents", "name": "Detail", "ownerView": 201, "bbox": { "min": [0, 0, 0], "max": [1, 1, 0] } },
            { "id": 123, "class": "FamilyInstance", "category": "OST_GenericModel", "name": "High shelf", "level": 1, "bbox": { "min": [0, 0, 20], "max": [1, 1, 25] } },
            { "id": 125, "class": "FamilyInstance", "category": "OST_Furniture", "name": "Option chair", "level": 1, "designOption": 40, "bbox": { "min": [1, 8, 0], "max": [2, 9, 1] } },
            { "id": 126, "class": "FamilyInstance", "category": "OST_Furniture", "name": "Archived chair", "level": 1, "workset": 2, "bbox": { "min": [3, 8, 0], "max": [4, 9, 1] } },
            { "id": 127, "class": "FamilyInstance", "category": "OST_Furniture", "name": "Fine lamp", "level": 1, "geometryLevels": ["Fine"], "bbox": { "min": [5, 8, 0], "max": [6, 9, 1] } },
            { "id": 128, "class": "TextNote", "category": "OST_TextNotes", "name": "Note", "ownerView": 200, "bbox": { "min": [0, 0, 0], "max": [1, 1, 0] } },
            { "id": 130, "class": "FamilyInstance", "category": "OST_Doors", "name": "Door", "level": 1, "type": 51, "parameters": { "Sill Height": 1.0 }, "bbox": { "min": [0, 0, 1], "max": [1, 1, 3] } },

            { "id": 200, "class": "View3D", "name": "{3D}", "viewType": "ThreeD", "phase": 11, "phaseFilter": 21, "detailLevel": "Medium",
              "sectionBoxActive": true, "sectionBox": { "min": [-10, -10, -10], "max": [50, 50, 50] },
              "filters": [ { "id": 30, "visible": false, "enabled": true }, { "id": 31, "visible": true, "enabled": true, "overrides": { "projectionLinePatternId": -3 } },
                           { "id": 32, "visible": false, "enabled": true } ],
              "hidden": [120], "temporaryHidden": [116], "overrides": { "115": { "cutLinePatternId": -3 } } },
            { "id": 201, "class": "ViewPlan", "name": "Phased plan", "viewType": "FloorPlan", "level": 1, "phase": 11, "phaseFilter": 20,
              "filters": [ { "id": 30, "visible": false, "enabled": false } ] },
            { "id": 202, "class": "ViewPlan", "name": "Cropped plan", "viewType": "FloorPlan", "level": 1, "hiddenCategories": ["OST_Columns"],
              "cropBoxActive": true, "cropBox": { "min": [-1, -1, -1], "max": [20, 20, 20] } },
            { "id": 203, "class": "ViewPlan", "name": "Structural plan", "viewType": "FloorPlan", "level": 1, "discipline": "Structural" },
            { "id": 204, "class": "ViewPlan", "name": "Templated plan", "viewType": "FloorPlan", "level": 1, "template": 205,
              "viewRange": { "cutPlane": { "level": "current", "offset": 2 } } },
            { "id": 205, "class": "ViewPlan", "name": "Plan template", "viewType": "FloorPlan", "isTemplate": true },
            { "id": 208, "class": "ViewSchedule", "name": "Schedule", "viewType": "Schedule" },
            { "id": 209, "class": "ViewSheet", "name": "Sheet", "viewType": "DrawingSheet" }
          ]
        }
        """;

    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own fresh folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("lormetra-whyhidden-rules").FullName;
    private readonly Document _document;

    /// <summary>
    /// The output sink discards anything the session writes, so opening the model prints nothing
    /// during tests.
    /// </summary>
    public WhyHiddenRulesTests() => _document = AddIn.Open(new HostSession { Output = _ => { } }, Model, _folder);

    /// <summary>
    /// The recursive delete removes everything left in the folder as well as the folder itself.
    /// </summary>
    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// The null-forgiving operator only silences the nullable warning, so every id passed here must
    /// exist in Model.
    /// </summary>
    private Element Element(long id) => _document.GetElement(new ElementId(id))!;

    /// <summary>
    /// The cast throws if the id belongs to an element that is not a view.
    /// </summary>
    private View View(long id) => (View)Element(id);

    /// <summary>
    /// Single throws if no check, or more than one check, has this class name, so a renamed or
    /// duplicated check fails here first.
    /// </summary>
    private static HiddenReasonCheck Check(string name) => AddIn.Checks().Single(c => c.GetType().Name == name);

    /// <summary>
    /// Each row gives the check's class name, the element id, the view id, the expected
    /// HiddenReason name, the English title and the detail, which may be null.
    /// </summary>
    [Theory]
    [InlineData("PhaseHiddenReason", 110, 200, "Phase", "Wrong phase", "Existing")]
    [InlineData("PhaseHiddenReason", 111, 201, "Phase", "Phase filter", "Show New → Existing status")]
    [InlineData("ViewFilterHiddenReason", 112, 200, "ViewFilter", "Applied filter hides this element", "Demo")]
    [InlineData("ViewFilterHiddenReason", 113, 200, "ViewFilter", "Applied filter hides this element", "Ghost lines")]
    [InlineData("ViewFilterHiddenReason", 114, 200, "ViewFilter", "Applied filter hides this element", "Picked")]
    [InlineData("SectionBoxHiddenReason", 118, 200, "SectionBox", "Section Box", null)]
    [InlineData("TemporaryHideHiddenReason", 116, 200, "TemporaryHide", "Temporarily hidden or isolated", null)]
    [InlineData("OverrideGraphicsReason", 115, 200, "OverrideGraphics", "Override Graphics makes lines invisible", "cut")]
    [InlineData("ViewDisciplineHiddenReason", 116, 203, "ViewDiscipline", "Architectural view dims structural walls", "Detail level / Visibility")]
    [InlineData("RevitLinkHiddenReason", 117, 200, "RevitLink", "Revit link category", "Site.rvt")]
    public void Checks_with_readable_texts_report_their_reason_in_english(string check, long element, long view, string reason, string title, string? detail)
    {
        // With false passed, the texts match the English titles in the rows. The null-forgiving
        // operator turns a null result into a failure on the next line.
        var result = Check(check).Evaluate(Element(element), View(view), false)!;

        // Comparing one tuple means a failure shows reason, title and detail together.
        Assert.Equal((Enum.Parse<HiddenReason>(reason), title, detail), (result.Reason, result.Title, result.Detail));
        // Switching the language must change the title, which proves a second text exists for it.
        Assert.NotEqual(result.Title, result.WithLanguage(true).Title);
    }

    /// <summary>
    /// Each row is a case that sits close to the check's rule but must fall outside it, so the
    /// check must return null rather than a reason.
    /// </summary>
    [Theory]
    [InlineData("PhaseHiddenReason", 111, 200)]           // Existing status shown by the view's phase filter
    [InlineData("ViewFilterHiddenReason", 112, 201)]      // the hiding filter is disabled in this view
    [InlineData("ViewFilterHiddenReason", 120, 200)]      // hidden by hand: left to the direct-hide check
    [InlineData("SectionBoxHiddenReason", 119, 200)]      // touching the box's face counts as inside
    [InlineData("ViewDisciplineHiddenReason", 100, 203)]  // a structural wall
    [InlineData("ViewRangeReasonProvider", 130, 204)]     // the door's sill-to-head span holds the cut plane
    [InlineData("AnnotationCropReason", 100, 200)]        // model elements are left to the crop region check
    public void Checks_give_no_reason_where_their_rule_does_not_apply(string check, long element, long view)
    {
        Assert.Null(Check(check).Evaluate(Element(element), View(view), false));
    }

    /// <summary>These checks build their texts (or their log lines) from the hidden table: they fire, then stop there.</summary>
    [Theory]
    [InlineData("DirectHideReason", 120, 200)]
    [InlineData("CategoryHiddenReason", 120, 202)]
    [InlineData("ViewSpecificReasonProvider", 122, 200)]
    [InlineData("ViewTemplateReasonProvider", 100, 204)]
    [InlineData("ViewRangeReasonProvider", 123, 203)]     // above the top clip plane
    [InlineData("ViewRangeReasonProvider", 130, 203)]     // a door whose span stays below the cut plane
    [InlineData("CropRegionReason", 118, 202)]
    [InlineData("DesignOptionReason", 125, 200)]
    [InlineData("WorksetReasonProvider", 126, 200)]
    [InlineData("DetailLevelReason", 127, 200)]
    [InlineData("AnnotationCropReason", 128, 200)]
    public void Checks_with_hidden_texts_fire_and_stop_at_the_table_this_repository_does_not_hold(string check, long element, long view)
    {
        // The assertion passes only if the check reaches its text lookup. Reaching that lookup
        // means the check's rule matched the element.
        var error = Assert.Throws<NullReferenceException>(() => Check(check).Evaluate(Element(element), View(view), false));
        // Checking the stack trace guards against a NullReferenceException thrown earlier in the
        // check, which would look the same from outside.
        Assert.Contains("Strings.StringTable.StringResource", error.StackTrace);
    }

    [Fact]
    public void Diagnosis_is_camouflaged_when_graphics_hide_an_element_in_the_view_and_hidden_when_the_view_leaves_it_out()
    {
        // Every diagnosis in this test runs in view 200, the 3D view with a section box, filters
        // and temporary hides.
        var diagnoser = AddIn.Diagnoser();
        var viewId = new ElementId(200L);
        // Reasons are joined in the order the diagnoser reports them, so an element with no
        // reasons formats as "Visible:".
        string Reasons(VisibilityDiagnosis d) => d.Status + ":" + string.Join(",", d.Reasons.Select(r => r.Reason));

        // Element 115 keeps its geometry in view 200, but its cut line pattern override hides its
        // lines, so it counts as camouflaged rather than hidden.
        Assert.Equal("Camouflaged:OverrideGraphics", Reasons(diagnoser.Diagnose(_document, new ElementId(115L), viewId, false)));
        // Filter 31 leaves element 113 visible but overrides its projection line pattern. This
        // gives a camouflaged result under the ViewFilter reason.
        Assert.Equal("Camouflaged:ViewFilter", Reasons(diagnoser.Diagnose(_document, new ElementId(113L), viewId, false)));
        // The expected lists show TemporaryHide for elements 112 and 110, although only element
        // 116 is in view 200's temporaryHidden list.
        Assert.Equal("Hidden:ViewFilter,TemporaryHide", Reasons(diagnoser.Diagnose(_document, new ElementId(112L), viewId, false)));
        // Wall 110 was demolished in phase 10, before view 200's phase 11, so the Phase reason
        // comes first.
        Assert.Equal("Hidden:Phase,TemporaryHide", Reasons(diagnoser.Diagnose(_document, new ElementId(110L), viewId, false)));
        // Wall 100 is created in the view's phase, falls inside the section box and matches no
        // filter, so no reason is reported.
        Assert.Equal("Visible:", Reasons(diagnoser.Diagnose(_document, new ElementId(100L), viewId, false)));
        // A check that fails is logged with a hidden template, so the whole diagnosis stops.
        Assert.Throws<NullReferenceException>(() => diagnoser.Diagnose(_document, new ElementId(120L), viewId, false));
    }

    [Fact]
    public void Unsupported_and_missing_views_and_missing_elements_are_reported_before_any_check()
    {
        // Each case here fails before any check runs, so none of these diagnoses can reach a text
        // lookup.
        var diagnoser = AddIn.Diagnoser();
        DiagnosisStatus Status(long element, long view) =>
            diagnoser.Diagnose(_document, new ElementId(element), new ElementId(view), false).Status;

        // View 208 is a schedule and view 209 is a sheet. Both view types are rejected even when
        // the element exists.
        Assert.Equal(DiagnosisStatus.UnsupportedView, Status(100, 208));
        Assert.Equal(DiagnosisStatus.UnsupportedView, Status(120, 209));
        // Element 100 exists but is a wall, so an id that does not resolve to a view reports
        // ViewNotFound.
        Assert.Equal(DiagnosisStatus.ViewNotFound, Status(100, 100));
        // With both ids bad, the view is checked first, so the result is ViewNotFound.
        Assert.Equal(DiagnosisStatus.ViewNotFound, Status(999, -1));
        Assert.Equal(DiagnosisStatus.ElementNotFound, Status(999, 200));
        Assert.Equal(DiagnosisStatus.ElementNotFound, Status(-1, 200));
        // Support is decided per ViewType, independent of any document.
        Assert.False(diagnoser.IsViewTypeSupported(ViewType.DrawingSheet));
        Assert.True(diagnoser.IsViewTypeSupported(ViewType.Section));
        // One entry per element and view, element-major; a bad view wins over a bad element.
        Assert.Equal(new[] { DiagnosisStatus.Visible, DiagnosisStatus.UnsupportedView, DiagnosisStatus.ElementNotFound, DiagnosisStatus.UnsupportedView },
            diagnoser.DiagnoseAll(_document, [new ElementId(100L), new ElementId(999L)], [new ElementId(200L), new ElementId(208L)], false).Select(d => d.Status));
    }
}
