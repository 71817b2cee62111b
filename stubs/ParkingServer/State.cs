// Stand-in for the app's backend: everything the server knows, held in memory. It starts from
// seed.json (users, the country list and the version-control file) and changes only through the
// endpoints. Callers take Gate while they read or change it.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ParkingServer;

public partial class State
{
    public object Gate { get; } = new object();

    public int TokenLifetimeSeconds { get; set; } = 3600;
    public int PinLifetimeMinutes { get; set; } = 5;
    public List<User> Users { get; set; } = new List<User>();
    public JsonNode CountryList { get; set; }
    public JsonNode VersionControl { get; set; }

    public Dictionary<string, Session> Sessions { get; } = new Dictionary<string, Session>();
    public Dictionary<int, Verification> Verifications { get; } = new Dictionary<int, Verification>();

    public static State Load(string seedPath)
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        // Each area may keep its part of the seed in a seed.<area>.json beside the main file.
        var root = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
        foreach (string part in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(seedPath)), "seed.*.json").OrderBy(f => f))
        {
            foreach (var entry in JsonNode.Parse(File.ReadAllText(part)).AsObject().ToList())
            {
                root[entry.Key] = entry.Value?.DeepClone();
            }
        }
        return root.Deserialize<State>(options);
    }

    public User FindUser(string username) =>
        Users.FirstOrDefault(u => u.Username == username);

    public Session StartSession(User user)
    {
        var session = new Session
        {
            Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant(),
            UserId = user.Id,
            ExpiresUtc = DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds)
        };
        Sessions[session.Token] = session;
        return session;
    }
}

public class User
{
    public int Id { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Gender { get; set; }
    public string Dob { get; set; }
    public string CreatedSince { get; set; }
    public string PhotoFile { get; set; }
    public List<Vehicle> Vehicles { get; set; } = new List<Vehicle>();
    public string Language { get; set; } = "en-gb";
    public int DateFormat { get; set; }
    public int TimeFormat { get; set; }
    public bool IsNotificationOn { get; set; } = true;
    public string PushId { get; set; }
    public string MobileId { get; set; }

    public string FullName => (FirstName + " " + LastName).Trim();
}

public class Vehicle
{
    public int Id { get; set; }
    public string Description { get; set; }
    public string RegistrationNumber { get; set; }
    public string Type { get; set; }
}

public class Session
{
    public string Token { get; set; }
    public int UserId { get; set; }
    public DateTime ExpiresUtc { get; set; }
    public bool Ended { get; set; }
}

/// <summary>
/// A one-time pin sent to a phone. Type is the app's tokenType: 1 sign-up, 3 forgot password,
/// 4 change of contact number.
/// </summary>
public class Verification
{
    public int Id { get; set; }
    public string PhoneNo { get; set; }
    public string Type { get; set; }
    public string Pin { get; set; }
    public string Code { get; set; }
    public DateTime IssuedUtc { get; set; }
    public bool Used { get; set; }
}
