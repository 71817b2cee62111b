// Stand-in for the app's backend (not served here): an ASP.NET Core minimal API on 127.0.0.1 only,
// at the port given by --urls (5080 without it), with its state in memory, seeded from seed.json
// beside it (or the file named by --seed) and the seed.*.json files beside that. Tests start it in-process with StartAsync on port 0.
namespace ParkingServer;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(Program).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);

        string urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
        int port = new Uri(urls.Split(';')[0].Replace("*", "localhost").Replace("+", "localhost")).Port;
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");

        string seed = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
        var state = State.Load(seed);
        builder.Services.AddSingleton(state);

        var app = builder.Build();
        // Each area's endpoints live in a class named *Endpoints with Map(WebApplication, State).
        foreach (var type in typeof(Program).Assembly.GetTypes().Where(t => t.Name.EndsWith("Endpoints")).OrderBy(t => t.Name))
        {
            type.GetMethod("Map", new[] { typeof(WebApplication), typeof(State) })?.Invoke(null, new object[] { app, state });
        }
        return app;
    }

    /// <summary>
    /// Starts a server and returns it with the address it listens on, e.g. "http://127.0.0.1:41234".
    /// </summary>
    public static async Task<(WebApplication App, string Address)> StartAsync(string urls = "http://127.0.0.1:0")
    {
        var app = Build(new[] { "--urls", urls });
        await app.StartAsync();
        return (app, app.Urls.First());
    }
}
