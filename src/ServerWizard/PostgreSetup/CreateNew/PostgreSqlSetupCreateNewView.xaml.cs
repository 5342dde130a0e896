/*
 * Code-behind for the PostgreSQL create-new page: each password box edit goes to the
 * PostgreSqlSetupCreateNewViewModel in DataContext, and SetSqlServerPassword writes a given
 * password back into the box.
 */
using System.Windows;
using System.Windows.Controls;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Ui;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup.CreateNew;

public partial class PostgreSqlSetupCreateNewView : UserControl, IPostgreSqlSetupCreateNewView
{
    public PostgreSqlSetupCreateNewView()
    {
        InitializeComponent();
        new ViewModelCoordinator(this);
    }

    private void SqlServerPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        // Before a DataContext is set, edits are dropped; a DataContext of another type makes the
        // cast throw.
        if (DataContext != null) {
            ((PostgreSqlSetupCreateNewViewModel) DataContext).SetSqlServerPassword(SQLServerPasswordBox.Password);
        }
    }

    public void SetSqlServerPassword(string password) => SQLServerPasswordBox.Password = password;
}
