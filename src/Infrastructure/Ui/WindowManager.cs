/*
 * Wraps a content object, either given directly or a view model resolved from the service locator,
 * in a new WPF window and shows it modally or modelessly. CreateWindow sizes the window to its
 * content and finds an owner window from a framework element or a view-aware object's attached
 * view. It builds the title from the content's name and ApplicationName, then runs the matching
 * window initializer if one exists. Modeless windows are created and shown through Invoke, while
 * ShowDialog does no dispatching and must be called on the UI thread.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ioc;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    public class WindowManager : IWindowManager
    {
        private readonly ViewWindowInitializerFinder _viewWindowInitializerFinder;
        private readonly IServiceLocator _serviceLocator;

        public ImageSource? DefaultIcon { get; set; }

        public string? ApplicationName { get; set; }

        public WindowManager(ViewWindowInitializerFinder viewWindowInitializerFinder, IServiceLocator serviceLocator)
        {
            _viewWindowInitializerFinder = viewWindowInitializerFinder;
            _serviceLocator = serviceLocator;
        }

        public bool? ShowDialog<TViewModel>(object? owner)
        {
            return ShowDialog<TViewModel>(owner, null);
        }

        public bool? ShowDialog<TViewModel>(object? owner, ImageSource? icon)
        {
            return ShowDialog(_serviceLocator.GetInstance<TViewModel>(), owner, icon);
        }

        public bool? ShowDialog(object content, object? owner)
        {
            return ShowDialog(content, owner, null);
        }

        public bool? ShowDialog(object content, object? owner, ImageSource? icon)
        {
            Window window = CreateWindow(content, owner, icon);
            // Modal dialogs are kept out of the taskbar; modeless windows shown by Show appear in
            // it.
            window.ShowInTaskbar = false;
            return window.ShowDialog();
        }

        public void Show<TViewModel>(object? owner)
        {
            Show<TViewModel>(owner, null);
        }

        public void Show<TViewModel>(object? owner, ImageSource? icon)
        {
            Show(_serviceLocator.GetInstance<TViewModel>(), owner, icon);
        }

        public void Show(object content, object? owner)
        {
            Show(content, owner, null);
        }

        public void Show(object content, object? owner, ImageSource? icon)
        {
            Invoke(owner, () =>
            {
                Window window = CreateWindow(content, owner, icon);
                window.ShowInTaskbar = true;
                window.Show();
            });
        }

        private Window CreateWindow(object content, object? owner, ImageSource? icon)
        {
            Window window = new() { Icon = icon ?? DefaultIcon, Content = content };
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.UseLayoutRounding = true;
            window.Owner = FindWindowOwner(owner);
            window.Title = GetWindowTitle(content);

            // CenterOwner is set only when an owner was found; otherwise WPF's default startup
            // location is used.
            if (window.Owner != null)
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The initializer runs last, after size, owner, title and location are set, so any of
            // them it changes take precedence.
            var windowInitialzerType = _viewWindowInitializerFinder.FindWindowInitializerType(content.GetType());
            if (windowInitialzerType != null)
            {
                var windowInitializer = (IWindowInitializer)_serviceLocator.GetInstance(windowInitialzerType);
                windowInitializer.Initialize(window);
            }

            return window;
        }

        /// <summary>
        /// A content name "Settings" with ApplicationName "Wizard" gives "Settings - Wizard". With
        /// no content name, the result is ApplicationName or, if that is empty, the entry
        /// assembly's name.
        /// </summary>
        public string GetWindowTitle(string? contentName)
        {
            if (string.IsNullOrEmpty(contentName))
            {
                if (!string.IsNullOrEmpty(ApplicationName))
                    return ApplicationName;

                return Assembly.GetEntryAssembly().GetName().Name;
            }

            if (!string.IsNullOrEmpty(ApplicationName))
                return $"{contentName} - {ApplicationName}";

            return contentName;
        }

        private string GetWindowTitle(object content)
        {
            // Content that does not implement INamed gets an empty name, so the title falls back
            // to the application name.
            return GetWindowTitle(content is INamed named ? named.Name : string.Empty);
        }

        /// <summary>
        /// Returns null for any owner that is neither a FrameworkElement nor an IViewAware whose
        /// attached view is a FrameworkElement.
        /// </summary>
        public Window? FindWindowOwner(object? owner)
        {
            if (owner is FrameworkElement element)
                return element.FindAncestor<Window>();

            if (owner is IViewAware viewAware && viewAware.AttachedView is FrameworkElement attachedView)
                return attachedView.FindAncestor<Window>();

            return null;
        }

        public void Invoke(object? owner, Action action)
        {
            // A ViewModel owner decides itself how the action reaches its view. Otherwise, a call
            // from another thread goes synchronously through the application dispatcher. On the UI
            // thread, or with no Application, the action runs directly.
            if (owner is ViewModel viewModel)
            {
                viewModel.InvokeView(action);
                return;
            }

            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(action);
                return;
            }

            action.Invoke();
        }

        public T? Invoke<T>(object? owner, Func<T> func)
        {
            T? result = default;

            // The lambda writes into the captured local, so result holds func's value only once
            // the action has run.
            Invoke(owner, () => result = func.Invoke());

            return result;
        }
    }

}
