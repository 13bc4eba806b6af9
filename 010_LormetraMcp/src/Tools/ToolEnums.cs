namespace Lormetra.Mcp.Tools
{
	internal enum StagePalette
	{
		ProjectBrowser,
		Properties,
	}
	internal enum PaletteSetOutcome
	{
		AlreadySet,
		Scheduled,
		Failed,
	}
	public enum SnapshotArea
	{
		Visible,
		Whole,
	}
	internal enum TransactionOutcome
	{
		Committed,
		RolledBack,
		GroupRolledBack,
		Undone,
		Redone,
	}
	internal enum ViewFrameAction
	{
		Save,
		Restore,
	}
	internal enum FingerprintLevel { Quick, Full }
}
