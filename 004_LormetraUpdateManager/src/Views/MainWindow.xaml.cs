/*
 * Main window that binds to its view model and disposes of that view model when the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using Lormetra.UpdateManager.ViewModels;

namespace Lormetra.UpdateManager.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow(MainViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Closed += (_, _) => viewModel.Dispose();
        }
    }
}
