namespace telbetia
{
	internal sealed class Cell
	{
	}
}
