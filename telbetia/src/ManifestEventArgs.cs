using System;
using Zenvatix.Licensing;

namespace telbetia
{
    /// <summary>
    /// A class that provides event data carrying a licence manifest.
    /// </summary>
    internal sealed class ManifestEventArgs : EventArgs
    {
        #region Fields
        private LicenceManifest _Manifest;
        #endregion
        #region Safecall Methods

        internal LicenceManifest GetManifest() { return _Manifest; }
        internal void SetManifest(LicenceManifest manifest) { _Manifest = manifest; }

        #endregion
    }
}
