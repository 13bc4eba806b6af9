using System.Windows;
using System.Windows.Input;
using Lormetra.Segments.Infrastructure.Ui;
using Lormetra.Segments.UI.Abstractions;
using Lormetra.Segments.UI.ViewModels.Hub;

namespace Lormetra.Segments.UI.Views;

/// <summary>
/// The Segments hub: a modeless window bound to <see cref="SegmentsHubViewModel"/>. It opens where it was
/// closed, on the section and with the columns it was left with (<see cref="IHubWindowSettings"/>). On the
/// selected segments R rotates and Space mirrors them (<see cref="SegmentSelectionTransformHandler"/>).
/// </summary>
public partial class SegmentsHubView : Window
{
    public SegmentsHubView(SegmentsHubViewModel viewModel, IHubWindowSettings settings)
    {
        ViewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
        viewModel.OwnerWindow = this;
        viewModel.OnRequestClose = Close;

        var layout = settings.LoadLayout();
        settings.Apply(this, layout);
        viewModel.SelectedSection = layout.Section;
        settings.ApplyColumnLayout(CatalogGrid, nameof(CatalogGrid));
        settings.ApplyColumnLayout(ScheduleGrid, nameof(ScheduleGrid));
        settings.ApplyColumnLayout(DisplayGrid, nameof(DisplayGrid));
        Closing += (_, _) =>
        {
            settings.SaveLayout(this, viewModel.SelectedSection);
            settings.SaveColumnLayout(CatalogGrid, nameof(CatalogGrid));
            settings.SaveColumnLayout(ScheduleGrid, nameof(ScheduleGrid));
            settings.SaveColumnLayout(DisplayGrid, nameof(DisplayGrid));
        };
        Closed += (_, _) => viewModel.Dispose();
    }

    public SegmentsHubViewModel ViewModel { get; }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);
        // Typing in a field keeps its keys.
        if (e.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase)
            return;

        var kind = e.Key switch
        {
            Key.R => SegmentSelectionTransformKind.RotateQuarterTurnClockwise,
            Key.Space => SegmentSelectionTransformKind.MirrorWidth,
            _ => SegmentSelectionTransformKind.None,
        };
        if (kind == SegmentSelectionTransformKind.None || ViewModel.CatalogSection.ResolveSelectedSegmentIds?.Invoke() is not { Count: > 0 } ids)
            return;

        Host.GetService<SegmentSelectionTransformHandler>().Request(kind, ids);
        e.Handled = true;
    }
}
