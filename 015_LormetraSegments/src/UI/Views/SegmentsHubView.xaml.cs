using System.Windows;
using Lormetra.Segments.UI.ViewModels.Hub;

namespace Lormetra.Segments.UI.Views;

/// <summary>
/// The Segments hub: a modeless window bound to <see cref="SegmentsHubViewModel"/>.
/// </summary>
public partial class SegmentsHubView : Window
{
    public SegmentsHubView(SegmentsHubViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = viewModel;
        InitializeComponent();
    }

    public SegmentsHubViewModel ViewModel { get; }
}
