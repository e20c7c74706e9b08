namespace Telmeria.Sysatia.Interface
{
	/// <summary>
	/// Ordered: callers subtract kinds to sort containers.
	/// </summary>
	public enum ContainerKind
	{
		Sync,
		Backup
	}

	public interface IContainer
	{
		string Name { get; }
	}
}

namespace Telmeria.Sysatia.Interface.Constant
{
	public enum BackupFrequency
	{
		Hourly,
		Daily,
		Weekly,
		Monthly
	}

	public enum BackupDeletedFilesHandling
	{
		Delete,
		Keep
	}
}
