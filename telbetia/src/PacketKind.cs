namespace telbetia
{
	internal enum PacketKind
	{
		None = 0
	}
}
