using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace IxsaRio.App.License;

public static class HardwareId
{
    /// <summary>A stable ID of this machine: the SHA-256 of its facts as 64 hex characters.</summary>
    public static string Generate()
    {
        var facts = string.Join("|", Environment.MachineName, Environment.ProcessorCount,
            RuntimeInformation.OSArchitecture, Environment.OSVersion.Platform);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(facts)));
    }
}
