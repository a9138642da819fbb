/*
 * CheckSyncState compares SyncState values numerically, so their order matters.
 */
namespace Garnovia.Components
{
	public enum Source
	{
		MainSystem=0,
		PDA=1
	}

	public enum SyncState
	{
		SyncMainSystem=0,
		SyncPDABase=1,
		CanEdit=2,
		CanDelete=3
	}

	public enum ModificationType
	{
		Add=0,
		Update=1,
		Remove=2
	}
}
