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
        // Values are inserted as they are, so a ';' or '=' in the username or password would break
        // the string.
        var auth = $"User Id={username}; Password={password};";
        return BuildBaseConnectionString(host, port, databaseName) + " " + auth;
    }

    private static string BuildWindowsAuthenticationConnectionString(string host, int port, string databaseName)
    {
        return BuildBaseConnectionString(host, port, databaseName);
    }

    private static string BuildBaseConnectionString(string host, int port, string databaseName)
    {
        // Each part ends with ';', and the auth part is appended after a space.
        return $"Host={host}; Port={port}; Database={databaseName}; SSL Mode=Prefer;";
    }
}
