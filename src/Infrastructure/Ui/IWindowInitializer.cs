using System.Windows;

namespace Oblatix.ManicTime.ServerWizard.Infrastructure.Ui
{
    /// <summary>
    /// Sets up the window of one view model; found by name as "XWindowInitializer" for
    /// "XViewModel".
    /// </summary>
    public interface IWindowInitializer
    {
        void Initialize(Window window);
    }
}
