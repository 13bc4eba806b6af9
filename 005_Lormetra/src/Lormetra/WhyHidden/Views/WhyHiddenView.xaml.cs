using System.Windows;
using Lormetra.WhyHidden.ViewModels;

namespace Lormetra.WhyHidden.Views;

/// <summary>
///     Window that shows why an element is hidden.
/// </summary>
public sealed partial class WhyHiddenView : Window
{
    /// <param name="viewModel">The main view model for the panel.</param>
    public WhyHiddenView(WhyHiddenViewModel viewModel)
    {
        // DataContext is set before InitializeComponent so bindings resolve against the view model
        // when the XAML loads.
        DataContext = viewModel;
        InitializeComponent();
        viewModel.RequestClose = Close;
        // Detach runs on every close path, including the view model's RequestClose and the Cancel
        // button.
        Closed += (_, _) => viewModel.Detach();
    }

    /// <summary>
    ///     Typed accessor for the view model.
    /// </summary>
    public WhyHiddenViewModel ViewModel => (WhyHiddenViewModel)DataContext;

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
