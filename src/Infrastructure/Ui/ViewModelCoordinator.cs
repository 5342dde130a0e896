using System.Windows;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    /// <summary>
    /// Attaches a view to the view model in its DataContext when the view is loaded, and detaches
    /// it when the view is unloaded.
    /// </summary>
    public class ViewModelCoordinator
    {
        private readonly FrameworkElement _view;
        private IViewAware? _viewModel;

        public ViewModelCoordinator(FrameworkElement view)
        {
            _view = view;
            _view.Loaded += OnLoaded;
            _view.Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel = _view.DataContext as IViewAware;
            _viewModel?.AttachView(_view);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _viewModel?.DetachView();
            _viewModel = null;
        }
    }
}
