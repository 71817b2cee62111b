// Stand-in for the app's backend: what needs no account. The server's UTC clock, and the static
// files the app reads whole: the country list of the phone pickers and the version-control file.
namespace ParkingServer;

public static class CommonEndpoints
{
    public static void Map(WebApplication app, State state)
    {
        app.MapGet("/api/common/utc-time-now", () => Api.Ok(Api.ServerTime(DateTime.UtcNow)));

        app.MapGet("/static/country-list.json", () => StaticFile(state, state.CountryList));

        app.MapGet("/static/version-control.json", () => StaticFile(state, state.VersionControl));
    }

    static IResult StaticFile(State state, System.Text.Json.Nodes.JsonNode file)
    {
        lock (state.Gate)
            return file == null ? Results.NotFound() : Results.Text(file.ToJsonString(Api.Json), "application/json");
    }
}
