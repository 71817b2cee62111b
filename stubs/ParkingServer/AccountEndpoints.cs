// Stand-in for the app's backend: accounts. Login checks the phone number and the MD5 password hash
// and issues a bearer token that ends after the seed's token lifetime; refresh swaps a token (even
// an expired one) for a new one; logout ends it. A phone verification issues a pin with a token
// id, writing "SMS to <phone>: <pin>" to the console in place of an SMS gateway; the token id then
// vouches for the phone at registration, at a password reset or (with a signed-in user) a change of
// contact number, once, within 30 minutes.
using System.Globalization;
using System.Security.Cryptography;

namespace ParkingServer;

public static class AccountEndpoints
{
    const string SignUp = "1";
    const string ForgotPassword = "3";
    const string ChangeContact = "4";

    const int VerificationMinutes = 30;

    public static void Map(WebApplication app, State state)
    {
        app.MapPost("/api/authentication/login", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            lock (state.Gate)
            {
                var user = state.FindUser(fields.Field("username"));
                if (user == null || !string.Equals(user.Password, fields.Field("password"), StringComparison.OrdinalIgnoreCase))
                    return Api.Fail(ResultCode.InvalidRequest, "Invalid username or password");

                user.PushId = fields.Field("mobilePushId") ?? user.PushId;
                user.MobileId = fields.Field("mobileId") ?? user.MobileId;
                return Api.Ok(SessionData(state.StartSession(user)));
            }
        });

        app.MapPost("/api/authentication/refresh", (HttpRequest request) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal, allowExpired: true);
                if (session == null)
                    return refusal;

                session.Ended = true;
                return Api.Ok(SessionData(state.StartSession(UserOf(state, session))));
            }
        });

        app.MapPost("/api/authentication/generate-login-data", (HttpRequest request) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                var user = UserOf(state, session);
                return Api.Ok(new
                {
                    userId = user.Id,
                    username = user.Username,
                    firstName = user.FirstName,
                    lastName = user.LastName,
                    fullName = user.FullName,
                    email = user.Email,
                    gender = user.Gender,
                    profilePhoto = user.PhotoFile,
                    language = user.Language,
                    dateFormat = user.DateFormat,
                    timeFormat = user.TimeFormat,
                    isEnableNotification = user.IsNotificationOn
                });
            }
        });

        app.MapPost("/api/authentication/logout", (HttpRequest request) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal, allowExpired: true);
                if (session == null)
                    return refusal;

                session.Ended = true;
                return Api.Ok();
            }
        });

        app.MapPost("/api/registration/verification", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            string phone = fields.Field("phoneNo");
            string type = fields.Field("tokenType") ?? SignUp;
            if (!IsPhoneNumber(phone) || (type != SignUp && type != ForgotPassword && type != ChangeContact))
                return Api.Fail(ResultCode.InvalidRequest, "Invalid request");

            lock (state.Gate)
            {
                if (type == ChangeContact && Api.Authorize(request, state, out var refusal) == null)
                    return refusal;

                bool isRegistered = state.FindUser(phone) != null;
                if (type == ForgotPassword && !isRegistered)
                    return Api.Fail(ResultCode.NoRecordFound, "Phone number not registered");
                if (type != ForgotPassword && isRegistered)
                    return Api.Fail(ResultCode.RecordExist, "Phone number already registered");

                var verification = new Verification
                {
                    Id = state.Verifications.Count + 1,
                    PhoneNo = phone,
                    Type = type,
                    Pin = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"),
                    Code = new string(Enumerable.Range(0, 4).Select(_ => (char)('A' + RandomNumberGenerator.GetInt32(26))).ToArray()),
                    IssuedUtc = DateTime.UtcNow
                };
                state.Verifications[verification.Id] = verification;
                Console.WriteLine($"SMS to {phone}: {verification.Pin}");

                return Api.Ok(new
                {
                    tokenId = verification.Id,
                    SecureCode = verification.Code,
                    SecurePin = verification.Pin,
                    expiredDuration = state.PinLifetimeMinutes,
                    expiredDate = verification.IssuedUtc.AddMinutes(state.PinLifetimeMinutes).ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture)
                });
            }
        });

        app.MapPost("/api/v2/registration", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            string phone = fields.Field("username") ?? fields.Field("phoneNo");
            string email = fields.Field("email");
            string password = fields.Field("password");
            if (!IsPhoneNumber(phone) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(fields.Field("firstName")))
                return Api.Fail(ResultCode.InvalidRequest, "Invalid request");

            lock (state.Gate)
            {
                var verification = Redeem(state, fields.Field("tokenId"), phone, SignUp);
                if (verification == null)
                    return Api.Fail(ResultCode.InvalidRequest, "Phone number not verified");

                bool isPhoneTaken = state.FindUser(phone) != null;
                bool isEmailTaken = !string.IsNullOrEmpty(email)
                    && state.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
                if (isPhoneTaken && isEmailTaken)
                    return Api.Fail(ResultCode.RegisteredPhoneNumberAndEmailExist, "Phone number and email already registered");
                if (isPhoneTaken)
                    return Api.Fail(ResultCode.RegisteredPhoneNumberExist, "Phone number already registered");
                if (isEmailTaken)
                    return Api.Fail(ResultCode.RegisteredEmailExist, "Email already registered");

                var user = new User
                {
                    Id = state.Users.Select(u => u.Id).DefaultIfEmpty().Max() + 1,
                    Username = phone,
                    Password = password.ToLowerInvariant(),
                    FirstName = fields.Field("firstName"),
                    LastName = fields.Field("lastName"),
                    Email = email,
                    Dob = fields.Field("dob"),
                    CreatedSince = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                };
                string carPlate = fields.Field("carPlate");
                if (!string.IsNullOrEmpty(carPlate))
                {
                    int vehicleId = state.Users.SelectMany(u => u.Vehicles).Select(v => v.Id).DefaultIfEmpty().Max() + 1;
                    user.Vehicles.Add(new Vehicle { Id = vehicleId, Description = "", RegistrationNumber = carPlate.ToUpperInvariant(), Type = "1" });
                }

                state.Users.Add(user);
                verification.Used = true;
                return Api.Ok(new { userId = user.Id });
            }
        });

        app.MapPost("/api/registration/forgot-password", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            string phone = fields.Field("username");
            string password = fields.Field("password");
            if (string.IsNullOrEmpty(password))
                return Api.Fail(ResultCode.InvalidRequest, "Invalid request");

            lock (state.Gate)
            {
                var user = state.FindUser(phone);
                if (user == null)
                    return Api.Fail(ResultCode.NoRecordFound, "Phone number not registered");

                var verification = Redeem(state, fields.Field("tokenId"), phone, ForgotPassword);
                if (verification == null)
                    return Api.Fail(ResultCode.InvalidRequest, "Phone number not verified");

                user.Password = password.ToLowerInvariant();
                verification.Used = true;
                foreach (var session in state.Sessions.Values.Where(s => s.UserId == user.Id))
                    session.Ended = true;
                return Api.Ok();
            }
        });

        app.MapGet("/api/user/profile", (HttpRequest request) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                var user = UserOf(state, session);
                return Api.Ok(new
                {
                    personalInfo = new
                    {
                        firstName = user.FirstName,
                        lastName = user.LastName,
                        gender = user.Gender,
                        dob = user.Dob,
                        createdSince = user.CreatedSince,
                        photoFile = user.PhotoFile
                    },
                    accountInfo = new { username = user.Username, email = user.Email },
                    vehicleInfo = user.Vehicles.Select(v => new
                    {
                        id = v.Id,
                        description = v.Description,
                        registrationNumber = v.RegistrationNumber,
                        type = v.Type
                    }),
                    cardInfo = state.PaymentCards.Where(c => c.UserId == user.Id).Select(c => new { cardNo = c.CardNo, type = c.Type })
                });
            }
        });

        app.MapPut("/api/user/setting", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                var user = UserOf(state, session);
                if (int.TryParse(fields.Field("dateFormat"), out int dateFormat))
                    user.DateFormat = dateFormat;
                if (int.TryParse(fields.Field("timeFormat"), out int timeFormat))
                    user.TimeFormat = timeFormat;
                user.Language = fields.Field("language") ?? user.Language;
                user.PushId = fields.Field("mobilePushId") ?? user.PushId;
                if (fields.Field("isEnableNotification") is string notification)
                    user.IsNotificationOn = notification == "1" || notification.Equals("true", StringComparison.OrdinalIgnoreCase);
                return Api.Ok();
            }
        });
    }

    /// <summary>
    /// The token the app keeps: its end as Unix seconds and the server's clock, so the app can tell
    /// when it runs out whatever its own clock says.
    /// </summary>
    static object SessionData(Session session) => new
    {
        token = session.Token,
        expiredIn = Api.UnixTime(session.ExpiresUtc),
        serverTime = Api.ServerTime(DateTime.UtcNow),
        userId = session.UserId
    };

    static User UserOf(State state, Session session) =>
        state.Users.First(u => u.Id == session.UserId);

    static bool IsPhoneNumber(string phone) =>
        !string.IsNullOrEmpty(phone) && phone.Length >= 6 && phone.All(char.IsAsciiDigit);

    /// <summary>
    /// The verification a token id stands for, if it was issued for this phone and purpose, is
    /// unused and is recent enough.
    /// </summary>
    static Verification Redeem(State state, string tokenId, string phone, string type)
    {
        if (!int.TryParse(tokenId, out int id) || !state.Verifications.TryGetValue(id, out var verification))
            return null;
        bool isValid = verification.PhoneNo == phone && verification.Type == type && !verification.Used
            && verification.IssuedUtc.AddMinutes(VerificationMinutes) > DateTime.UtcNow;
        return isValid ? verification : null;
    }
}
