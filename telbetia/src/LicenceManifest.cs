namespace Zenvatix.Licensing
{
	internal sealed class LicenceManifest
	{
	}
}
