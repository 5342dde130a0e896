/*
 * Code-behind for this page that loads its XAML and builds a ViewModelCoordinator for itself.
 */
using System.Windows.Controls;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.ServerShutdownNotification;

public partial class ServerShutdownNotificationView : UserControl
{
    public ServerShutdownNotificationView()
    {
        InitializeComponent();
        new ViewModelCoordinator(this);
    }
}
