namespace Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.CreateNew;

/// <summary>
/// A server in a list: shown by its name, chosen by its key.
/// </summary>
public class ServerDisplayItem
{
	public ServerDisplayItem(string name, string key)
	{
		Name = name;
		Key = key;
	}

	public string Name { get; }

	public string Key { get; }

	public override string ToString() => Name;
}
