// Stand-in for the publisher's licence server. It answers the requests the app's LicenseClient
// makes, on 127.0.0.1 at the port it is given, and refuses every one: no activation succeeds and
// no licence is reported active.
using System.Net;
using System.Text;
using System.Text.Json;

namespace IxsaRio.LicenseServer;

public static class StandInLicenseServer
{
    public static async Task Main(string[] args)
    {
        if (args.Length != 1 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("usage: LicenseServer <port>");
            Environment.Exit(2);
            return;
        }
        using var listener = Start(port);
        Console.WriteLine($"Stand-in licence server on http://127.0.0.1:{port}/ (refuses every request)");
        await Task.Delay(Timeout.Infinite);
    }

    /// <summary>Starts serving in the background; stop it by closing the listener.</summary>
    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException) { return; }
                Respond(context);
            }
        });
        return listener;
    }

    private static void Respond(HttpListenerContext context)
    {
        object? answer = context.Request.Url?.AbsolutePath switch
        {
            "/api/activate" => new { success = false, message = "This licence key is not recognised." },
            "/api/check" => new { status = "invalid", message = "This licence is not active." },
            _ => null
        };
        var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer ?? new { message = "Not found." }));
        context.Response.StatusCode = answer == null ? 404 : 403;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }
}
