using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace IxsaRio.App.License;

public class ActivationResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = "";
    public string? ExpiresAt { get; set; }
}

/// <summary>
/// Talks to the licence server over HTTP. Its address comes from the IXSARIO_LICENSE_SERVER
/// environment variable, by default the stand-in licence server on this machine.
/// </summary>
public static class LicenseClient
{
    public const string ServerVariable = "IXSARIO_LICENSE_SERVER";
    private const string DefaultServer = "http://127.0.0.1:5099";
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    public record CheckAnswer(string Status, string? ExpiresAt);

    private static Uri Url(string path) =>
        new(new Uri(Environment.GetEnvironmentVariable(ServerVariable) ?? DefaultServer), path);

    /// <summary>Throws when the server cannot be reached; an answer that is not understood is a refusal.</summary>
    public static async Task<ActivationResult> ActivateAsync(string licenseKey, string name, string email, string phone)
    {
        using var response = await Http.PostAsJsonAsync(Url("/api/activate"),
            new { licenseKey, name, email, phone, machineId = HardwareId.Generate() });
        var result = await ReadAsync<ActivationResult>(response)
            ?? new ActivationResult { Message = $"The licence server answered {(int)response.StatusCode}." };
        result.Message ??= "";
        return result;
    }

    /// <summary>Throws when the server cannot be reached; an answer that is not understood is a refusal.</summary>
    public static async Task<CheckAnswer> CheckAsync(string licenseKey, string machineId)
    {
        using var response = await Http.PostAsJsonAsync(Url("/api/check"), new { licenseKey, machineId });
        var answer = await ReadAsync<CheckAnswer>(response);
        return answer is { Status: not null } ? answer : new CheckAnswer("invalid", null);
    }

    private static async Task<T?> ReadAsync<T>(HttpResponseMessage response) where T : class
    {
        try { return await response.Content.ReadFromJsonAsync<T>(); }
        catch (Exception ex) when (ex is JsonException or NotSupportedException) { return null; }
    }
}
