// Stand-in for the app's backend: the user's notifications, newest first, 50 a page from the
// offset in the path. The app marks them viewed and deletes them by lists of ids in the body.
using System.Text.Json;

namespace ParkingServer;

public static class NotificationEndpoints
{
    const int PageSize = 50;

    public static void Map(WebApplication app, State state)
    {
        app.MapGet("/api/v2/notification/{offset:int}", (HttpRequest request, int offset) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                return Api.Ok(OfUser(state, session.UserId)
                    .OrderByDescending(n => n.CreatedDate).ThenByDescending(n => n.Id)
                    .Skip(Math.Max(0, offset)).Take(PageSize)
                    .Select(n => new
                    {
                        notificationId = n.Id,
                        notificationType = n.Type,
                        entityTableId = n.EntityTableId,
                        seasonPassName = n.SeasonPassName,
                        Title = n.Title,
                        Content = n.Content,
                        createdDate = n.CreatedDate,
                        viewDate = n.ViewDate
                    }));
            }
        });

        app.MapPut("/api/notification/update-view", async (HttpRequest request) =>
        {
            var ids = await ReadIds(request);
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                if (ids == null)
                    return Api.Fail(ResultCode.InvalidRequest, "Invalid request");

                foreach (var notification in OfUser(state, session.UserId).Where(n => ids.Contains(n.Id) && n.ViewDate == null))
                    notification.ViewDate = Api.ServerTime(DateTime.UtcNow);
                return Api.Ok();
            }
        });

        app.MapDelete("/api/notification", async (HttpRequest request) =>
        {
            var ids = await ReadIds(request);
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                if (ids == null)
                    return Api.Fail(ResultCode.InvalidRequest, "Invalid request");

                var found = OfUser(state, session.UserId).Where(n => ids.Contains(n.Id)).ToList();
                if (found.Count == 0)
                    return Api.Fail(ResultCode.NoRecordFound, "Notification not found");
                found.ForEach(n => n.IsDeleted = true);
                return Api.Ok();
            }
        });
    }

    static IEnumerable<UserNotification> OfUser(State state, int userId) =>
        state.Notifications.Where(n => n.UserId == userId && !n.IsDeleted);

    /// <summary>
    /// A JSON array of ids, or null when the body is not one.
    /// </summary>
    internal static async Task<List<int>> ReadIds(HttpRequest request)
    {
        try
        {
            string text = await new StreamReader(request.Body).ReadToEndAsync();
            return JsonSerializer.Deserialize<List<int>>(text);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
