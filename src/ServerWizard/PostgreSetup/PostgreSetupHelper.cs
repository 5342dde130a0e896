using Oblatix.ManicTime.ServerWizard.Infrastructure;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.PostgreSetup;

public static class PostgreSetupHelper
{
    /// <summary>
    /// Builds an Npgsql connection string; with Windows sign-in the username and password are
    /// left out, so Npgsql signs in with the Windows account.
    /// </summary>
    public static string BuildConnectionString(string host, int port, string databaseName, string username, string password, bool useWindowsAuthentication = false)
    {
        if (useWindowsAuthentication)
        {
            return BuildWindowsAuthenticationConnectionString(host, port, databaseName);
        }
        else
        {
            return BuildUserAuthenticationConnectionString(host, port, databaseName, username, password);
        }
    }

    private static string BuildUserAuthenticationConnectionString(string host, int port, string databaseName, string username, string password)
    {
        var auth = $"User Id={username.AsConnectionStringValue()}; Password={password.AsConnectionStringValue()};";
        return BuildBaseConnectionString(host, port, databaseName) + " " + auth;
    }

    private static string BuildWindowsAuthenticationConnectionString(string host, int port, string databaseName)
    {
        return BuildBaseConnectionString(host, port, databaseName);
    }

    private static string BuildBaseConnectionString(string host, int port, string databaseName)
    {
        // Each part ends with ';', and the auth part is appended after a space. Typed values are
        // quoted where needed, so a ';' or '=' in them cannot end the value.
        return $"Host={host.AsConnectionStringValue()}; Port={port}; Database={databaseName.AsConnectionStringValue()}; SSL Mode=Prefer;";
    }
}
