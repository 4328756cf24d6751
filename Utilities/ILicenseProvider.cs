using System;

namespace Normero.Utilities
{
    /// <summary>
    /// Gives the platform name and the license words for this platform.
    /// </summary>
    public interface ILicenseProvider
    {
        String PlatformName { get; }
        uint[] License { get; }
    }
}
