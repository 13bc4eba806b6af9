/*
 * Immutable value record for a panel, with numeric dimensions but the unfolded width kept as text.
 */
namespace App.Segments
{
	public readonly record struct PanelSpec(
		string Code,
		string Description,
		double Width,
		double Height,
		double Depth,
		string UnfoldedWidth,
		string Finish,
		string Label)
	{
	}
}
