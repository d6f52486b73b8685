/*
 * Tests licence checks against a local HTTP listener started on a free port, with the client
 * pointed at it through an environment variable. xUnit runs the constructor and Dispose around
 * each test, so every test starts with a fresh listener and no saved license.json. Tests that need
 * an offline case repoint the variable at a port where nothing listens.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using IxsaRio.App.License;
using IxsaRio.Data;
using IxsaRio.LicenseServer;
using static IxsaRio.App.License.LicenseManager;

namespace IxsaRio.Tests;

/// <summary>Runs against the stand-in licence server, which refuses everything.</summary>
public class LicenseTests : IDisposable
{
    private readonly HttpListener _server;
    /// <summary>
    /// license.json is kept in the same folder as the database file.
    /// </summary>
    private static string LicenseFile => Path.Combine(Path.GetDirectoryName(DbInitializer.GetDbPath())!, "license.json");

    public LicenseTests()
    {
        var port = FreePort();
        _server = StandInLicenseServer.Start(port);
        // Every LicenseClient call in the test goes to this local listener.
        Environment.SetEnvironmentVariable(LicenseClient.ServerVariable, $"http://127.0.0.1:{port}");
        // Deleting the file first means no test inherits a licence saved by an earlier one.
        File.Delete(LicenseFile);
    }

    public void Dispose()
    {
        _server.Close();
        Environment.SetEnvironmentVariable(LicenseClient.ServerVariable, null);
        File.Delete(LicenseFile);
    }

    private static int FreePort()
    {
        // Binding port 0 lets the OS pick an unused port. The port is read and the probe released,
        // so the caller can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static void SaveData(LicenseData data) => File.WriteAllText(LicenseFile, JsonSerializer.Serialize(data));

    /// <summary>
    /// MachineId comes from HardwareId.Generate, so the saved data matches this machine unless a
    /// test overwrites it.
    /// </summary>
    private static LicenseData SavedOnThisMachine(string expiresAt, DateTime lastOnlineCheck) => new()
    {
        LicenseKey = "IXSA-TEST-0000-0000", CustomerName = "Ravi", ExpiresAt = expiresAt,
        LastOnlineCheck = lastOnlineCheck, MachineId = HardwareId.Generate(), Status = "active"
    };

    [Fact]
    public async Task WithoutASavedLicenceTheAppNeedsActivation()
    {
        Assert.Null(GetCachedData());
        Assert.Equal(LicenseStatus.NeedsActivation, await CheckAsync());

        var other = SavedOnThisMachine("2099-12-31", DateTime.UtcNow);
        // Even with a far expiry and a fresh online check, a licence saved for another machine
        // still needs activation.
        other.MachineId = "another machine";
        SaveData(other);
        Assert.Equal(LicenseStatus.NeedsActivation, await CheckAsync());
    }

    [Fact]
    public async Task TheStandInRefusesActivation()
    {
        var result = await LicenseClient.ActivateAsync("IXSA-TEST-0000-0000", "Ravi", "ravi@example.com", "9822012345");
        Assert.False(result.Success);
        Assert.Equal("This licence key is not recognised.", result.Message);
    }

    [Fact]
    public async Task ASavedLicenceTheServerRefusesIsNotValid()
    {
        // SaveActivation writes the file as if activation had succeeded. CheckAsync then asks the
        // server, which refuses, and the saved status is changed to "invalid".
        LicenseManager.SaveActivation(new ActivationResult { Success = true, ExpiresAt = "2099-12-31" }, "IXSA-TEST-0000-0000", "Ravi", "ravi@example.com");

        Assert.Equal(LicenseStatus.Expired, await CheckAsync());
        var saved = GetCachedData()!;
        Assert.Equal("invalid", saved.Status);
        // The refused check still stamps LastOnlineCheck with the current time.
        Assert.True(DateTime.UtcNow - saved.LastOnlineCheck < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public async Task OfflineAPastExpiryIsExpiredAndAnOldOnlineCheckTimesOut()
    {
        // Nothing listens on a freshly probed port, so the server cannot be reached and the check
        // runs on saved data alone.
        Environment.SetEnvironmentVariable(LicenseClient.ServerVariable, $"http://127.0.0.1:{FreePort()}");

        // An expiry of yesterday is Expired even though the last online check is fresh.
        SaveData(SavedOnThisMachine(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), DateTime.UtcNow));
        Assert.Equal(LicenseStatus.Expired, await CheckAsync());

        // An expiry a year ahead is not enough when the last online check was 8 days ago.
        SaveData(SavedOnThisMachine(DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"), DateTime.UtcNow.AddDays(-8)));
        Assert.Equal(LicenseStatus.OfflineTimeout, await CheckAsync());
    }

    [Fact]
    public void HardwareIdIsAStableSha256Hex()
    {
        var id = HardwareId.Generate();
        // 64 hex characters is the length of a 32-byte SHA-256 hash written as hex. The second
        // call checks that the value is the same each time.
        Assert.Matches("^[0-9A-Fa-f]{64}$", id);
        Assert.Equal(id, HardwareId.Generate());
    }
}
