/*
 * Batch install window that binds to its view model and starts the view model's run once it has
 * loaded.
 */
using System.Windows;
using Lormetra.UpdateManager.ViewModels;

namespace Lormetra.UpdateManager.Views
{
    public partial class BatchInstallWindow : Window
    {
        public BatchInstallWindow(BatchInstallViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Loaded += async (_, _) => await viewModel.RunAsync();
        }
    }
}
