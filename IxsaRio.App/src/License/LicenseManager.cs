using System.Net.Http;
using System.Text.Json;
using IxsaRio.Data;

namespace IxsaRio.App.License;

/// <summary>
/// Holds the activation saved on this machine and checks it with the licence server.
/// </summary>
public static class LicenseManager
{
    public enum LicenseStatus { Valid, NeedsActivation, Expired, Revoked, OfflineTimeout }

    /// <summary>How long the saved licence stands while the server cannot be reached.</summary>
    private static readonly TimeSpan OfflineGrace = TimeSpan.FromDays(7);

    /// <summary>The licence file lives beside the database.</summary>
    private static string FilePath =>
        Path.Combine(Path.GetDirectoryName(DbInitializer.GetDbPath())!, "license.json");

    /// <summary>
    /// No activation, or one saved for another machine, needs activation. Otherwise the server's
    /// answer is saved and decides; when the server cannot be reached, a past expiry date means
    /// Expired and a last online check more than 7 days old means OfflineTimeout, else the saved
    /// status stands.
    /// </summary>
    public static async Task<LicenseStatus> CheckAsync()
    {
        var data = GetCachedData();
        if (data == null || data.MachineId != HardwareId.Generate()) return LicenseStatus.NeedsActivation;
        try
        {
            var answer = await LicenseClient.CheckAsync(data.LicenseKey, data.MachineId);
            data.Status = answer.Status;
            data.ExpiresAt = answer.ExpiresAt ?? data.ExpiresAt;
            data.LastOnlineCheck = DateTime.UtcNow;
            Save(data);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            if (DateTime.TryParse(data.ExpiresAt, out var expires) && expires.Date < DateTime.Today)
                return LicenseStatus.Expired;
            if (DateTime.UtcNow - data.LastOnlineCheck > OfflineGrace)
                return LicenseStatus.OfflineTimeout;
        }
        return data.Status?.ToLower() switch
        {
            "active" => LicenseStatus.Valid,
            "revoked" => LicenseStatus.Revoked,
            _ => LicenseStatus.Expired
        };
    }

    /// <summary>The saved licence data, or null when this machine was never activated.</summary>
    public static LicenseData? GetCachedData()
    {
        try { return JsonSerializer.Deserialize<LicenseData>(File.ReadAllText(FilePath)); }
        catch (Exception ex) when (ex is IOException or JsonException) { return null; }
    }

    /// <summary>Saves a successful activation for this machine, replacing any earlier one.</summary>
    public static void SaveActivation(ActivationResult result, string licenseKey, string name, string email) =>
        Save(new LicenseData
        {
            LicenseKey = licenseKey,
            CustomerName = name,
            CustomerEmail = email,
            ExpiresAt = result.ExpiresAt,
            LastOnlineCheck = DateTime.UtcNow,
            MachineId = HardwareId.Generate(),
            Status = "active"
        });

    private static void Save(LicenseData data) => File.WriteAllText(FilePath, JsonSerializer.Serialize(data));
}

/// <summary>The licence as saved on this machine.</summary>
public class LicenseData
{
    public string LicenseKey { get; set; } = "";
    public string? CustomerName { get; set; }
    public string? CustomerEmail { get; set; }
    public string? ExpiresAt { get; set; }
    /// <summary>UTC; the default value means never.</summary>
    public DateTime LastOnlineCheck { get; set; }
    public string MachineId { get; set; } = "";
    /// <summary>"active", "revoked"; anything else counts as expired.</summary>
    public string? Status { get; set; }
}
