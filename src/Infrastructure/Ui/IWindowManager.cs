/*
 * Shows the window for a view model type, with an optional owner.
 */
namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    public interface IWindowManager
    {
        string? ApplicationName { get; set; }

        void Show<TViewModel>(object? owner);
    }
}
