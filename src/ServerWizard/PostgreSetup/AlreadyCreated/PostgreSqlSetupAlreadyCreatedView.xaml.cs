/*
 * Code-behind for the existing PostgreSQL database page. The password box is not bound, so each
 * typed change is passed to the view model, and the view model can write a saved password back
 * through the view interface.
 */
using System.Windows;
using System.Windows.Controls;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.AlreadyCreated;

public partial class PostgreSqlSetupAlreadyCreatedView : UserControl, IPostgreSqlSetupAlreadyCreatedView
{
    public PostgreSqlSetupAlreadyCreatedView()
    {
        InitializeComponent();
        new ViewModelCoordinator(this);
    }

    private void SqlServerPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        // Before a view model is attached, DataContext is null and the change is dropped;
        // otherwise it must be a PostgreSqlSetupAlreadyCreatedViewModel or the cast throws.
        if (DataContext != null) {
            ((PostgreSqlSetupAlreadyCreatedViewModel) DataContext).SetSqlServerPassword(SQLServerPasswordBox.Password);
        }
    }

    public void SetSqlServerPassword(string password) => SQLServerPasswordBox.Password = password;
}
