namespace telbetia
{
	internal static partial class GridRegistry
	{
		/// <summary>
		/// Shared static jagged array; null until assigned, and rows may differ in length.
		/// </summary>
		internal static Cell[][] Cells;
	}
}
