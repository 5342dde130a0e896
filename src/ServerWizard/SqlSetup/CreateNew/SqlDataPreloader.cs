using System;
using System.Data;
using Microsoft.SqlServer.Management.Smo;
using Oblatix.ManicTime.ServerWizard.Infrastructure.Logging;

namespace Oblatix.ManicTime.ServerWizard.ServerWizard.SqlSetup.CreateNew;

/// <summary>
/// Lists the SQL Servers on the network in the background; the result is an
/// EnumerableRowCollection of their rows, or null where they can't be listed.
/// </summary>
public class SqlDataPreloader : AbstractDataPreloader
{
	public override void StartLoading()
	{
		StartLoadingData(() =>
		{
			try
			{
				return SmoApplication.EnumAvailableSqlServers(false).AsEnumerable();
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				return null;
			}
		});
	}
}
