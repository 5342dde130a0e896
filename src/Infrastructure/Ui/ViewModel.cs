using System;
using System.ComponentModel;
using System.Threading;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    /// <summary>
    /// Base of every view model. Free of WPF types: work for the view is sent to the
    /// synchronization context that was current when the view was attached.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged, IViewAware
    {
        private SynchronizationContext? _viewContext;
        private bool _hasBeenAttached;

        public event PropertyChangedEventHandler? PropertyChanged;

        public object? AttachedView { get; private set; }

        public void AttachView(object view)
        {
            // A view attached before makes this a reattach, even when it is a new view instance.
            var isReattached = _hasBeenAttached;
            _hasBeenAttached = true;
            _viewContext = SynchronizationContext.Current;
            AttachedView = view;
            OnViewAttached(isReattached);
        }

        public void DetachView()
        {
            AttachedView = null;
            OnViewDetached();
        }

        protected virtual void OnViewAttached(bool isReattached)
        {
        }

        protected virtual void OnViewDetached()
        {
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs the action on the view's thread; inline when already there or when no context was
        /// seen at attach.
        /// </summary>
        public void InvokeView(Action action)
        {
            if (_viewContext == null || _viewContext == SynchronizationContext.Current)
            {
                action();
                return;
            }

            _viewContext.Send(_ => action(), null);
        }

        /// <summary>
        /// Runs the action against the attached view when it is a TView; otherwise nothing runs.
        /// </summary>
        public void InvokeView<TView>(Action<TView> action)
        {
            if (AttachedView is TView view)
                InvokeView(() => action(view));
        }
    }
}
