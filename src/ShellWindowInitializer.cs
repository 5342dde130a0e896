/*
 * Prepares the shell window: it centres the window on screen, gives it a fixed 500×760 size, and
 * turns off SizeToContent so the explicit size is kept.
 */
using System.Windows;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard
{
    public class ShellWindowInitializer : IWindowInitializer
    {
        public void Initialize(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Height = 760;
            window.Width = 500;
            window.SizeToContent = SizeToContent.Manual;
        }
    }
}
