/*
 * ViewModelCoordinator attaches the view when it loads and detaches it when it unloads.
 */
namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    public interface IViewAware
    {
        object? AttachedView { get; }

        void AttachView(object view);

        void DetachView();
    }
}
