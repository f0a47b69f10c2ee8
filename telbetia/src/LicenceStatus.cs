namespace telbetia
{
	internal enum LicenceStatus
	{
		Trial,
		Licensed,
		LicenceExpired,
		LicenceRevoked,
		Free
	}
}
