/*
 * Rebuilds the placement type options of a properties view model from a list of definitions, then
 * chooses the selected option. The previous selection is recorded before the list is cleared: a
 * definition id for an existing type, or a draft of the form values when the new-type entry was
 * selected. With preserveSelection set, the matching definition is reselected, or the new-type
 * entry is reselected with its draft restored. Otherwise, or when the old type is no longer
 * listed, the defaults callback runs and the new-type entry is selected.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.UI.ViewModels;

namespace Lormetra.Segments.UI.Flows;

/// <summary>Synchronisiert Platzierungs-Optionen ohne UI-Abhängigkeiten.</summary>
public static class SegmentPlacementOptionsSync
{
    public static void Apply(
        SegmentPropertiesViewModel viewModel,
        IReadOnlyList<Domain.SegmentDefinition> placementDefinitions,
        Func<string> newTypeLabel,
        bool preserveSelection,
        Action resetToNewTypeDefaults)
    {
        if (viewModel is null) throw new ArgumentNullException(nameof(viewModel));
        if (placementDefinitions is null) throw new ArgumentNullException(nameof(placementDefinitions));
        if (newTypeLabel is null) throw new ArgumentNullException(nameof(newTypeLabel));
        if (resetToNewTypeDefaults is null) throw new ArgumentNullException(nameof(resetToNewTypeDefaults));

        Guid? selectedDefinitionId = null;
        // An empty selection counts as neither new nor existing, so no id is kept and the reset
        // path at the end runs.
        bool wasNewSelection = viewModel.SelectedOption?.IsNew == true;
        if (!wasNewSelection)
            selectedDefinitionId = viewModel.SelectedOption?.Definition?.Id;

        // The draft is captured before Options.Clear, so it holds the values shown for the
        // new-type entry before the list is rebuilt.
        NewTypeDraft? draft = wasNewSelection && preserveSelection
            ? NewTypeDraft.Capture(viewModel)
            : null;

        viewModel.Options.Clear();

        SegmentTypeOption? matchedOption = null;
        foreach (Domain.SegmentDefinition definition in placementDefinitions)
        {
            var option = new SegmentTypeOption(definition, null);
            viewModel.Options.Add(option);
            // Matching is by definition id, so a rebuilt definition object with the same id is
            // reselected.
            if (selectedDefinitionId is { } id && definition.Id == id)
                matchedOption = option;
        }

        // The new-type entry is added last, after all definitions.
        var newOption = new SegmentTypeOption(null, newTypeLabel);
        viewModel.Options.Add(newOption);

        if (preserveSelection)
        {
            // A matched existing type takes precedence over the new-type path.
            if (matchedOption is not null)
            {
                viewModel.SelectedOption = matchedOption;
                return;
            }

            if (wasNewSelection)
            {
                viewModel.SelectedOption = newOption;
                // Restore runs after the selection is set, so the draft values are the last ones
                // written to the form.
                draft?.Restore(viewModel);
                return;
            }
        }

        // Defaults are applied before the new-type entry is selected.
        resetToNewTypeDefaults();
        viewModel.SelectedOption = newOption;
    }

    /// <summary>
    /// Snapshot of the form fields for an unsaved new type, including the RAL code and the
    /// construction and preview colour components.
    /// </summary>
    private sealed class NewTypeDraft
    {
        private readonly string _mark;
        private readonly string _description;
        private readonly string? _unfoldedWidth;
        private readonly string? _scheduleGroup;
        private readonly double _lengthMillimeters;
        private readonly double _widthMillimeters;
        private readonly double _thicknessMillimeters;
        private readonly string? _imagePath;
        private readonly string? _ralCode;
        private readonly int _constructionR;
        private readonly int _constructionG;
        private readonly int _constructionB;
        private readonly int _previewR;
        private readonly int _previewG;
        private readonly int _previewB;

        private NewTypeDraft(SegmentPropertiesViewModel viewModel)
        {
            _mark = viewModel.Mark;
            _description = viewModel.Description;
            _unfoldedWidth = viewModel.UnfoldedWidth;
            _scheduleGroup = viewModel.ScheduleGroup;
            _lengthMillimeters = viewModel.LengthMillimeters;
            _widthMillimeters = viewModel.WidthMillimeters;
            _thicknessMillimeters = viewModel.ThicknessMillimeters;
            _imagePath = viewModel.ImagePath;
            _ralCode = viewModel.Ral.RalCode;
            _constructionR = viewModel.Ral.ConstructionR;
            _constructionG = viewModel.Ral.ConstructionG;
            _constructionB = viewModel.Ral.ConstructionB;
            _previewR = viewModel.PreviewR;
            _previewG = viewModel.PreviewG;
            _previewB = viewModel.PreviewB;
        }

        public static NewTypeDraft Capture(SegmentPropertiesViewModel viewModel) => new(viewModel);

        public void Restore(SegmentPropertiesViewModel viewModel)
        {
            viewModel.Mark = _mark;
            viewModel.Description = _description;
            viewModel.UnfoldedWidth = _unfoldedWidth;
            viewModel.ScheduleGroup = _scheduleGroup;
            viewModel.LengthMillimeters = _lengthMillimeters;
            viewModel.WidthMillimeters = _widthMillimeters;
            viewModel.ThicknessMillimeters = _thicknessMillimeters;
            viewModel.ImagePath = _imagePath;
            // A null RAL code falls back to the default code. The stored int components are cast to
            // byte for the colour.
            viewModel.Ral.LoadFromPaint(_ralCode ?? Domain.SegmentDefinition.DefaultRalCode, new Domain.ValueObjects.SegmentColor(
                (byte)_constructionR, (byte)_constructionG, (byte)_constructionB));
            viewModel.PreviewR = _previewR;
            viewModel.PreviewG = _previewG;
            viewModel.PreviewB = _previewB;
        }
    }
}
