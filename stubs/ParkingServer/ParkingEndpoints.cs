// Stand-in for the app's backend: car parks and parking sessions. The map reads the buildings with
// their lots and free spaces and each building's rate image; an entry through a gate starts the
// user's one active session (a season pass must be the user's, active, for that lot, with
// Bluetooth access, unexpired and good on the day), an exit through the lot's exit gate closes it
// into the history the app lists (a casual session must be paid and still within its time to
// leave, or cost nothing). The fee comes from the lot's rate and the time parked. Payment data
// points at the gateway page, which never pays; a session counts as paid once a payment of it is
// marked paid.
// At start the server prints each gate's QR text, as the sticker at the gate would show it.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ParkingServer;

public static class ParkingEndpoints
{
    const ResultCode PaymentExisted = (ResultCode)9;
    const string ApiTime = "yyyy-MM-dd HH:mm:ss";
    const string QRSecret = "EvmeZa.ParkingQR.v1";

    public static void Map(WebApplication app, State state)
    {
        lock (state.Gate)
        {
            foreach (var building in state.Buildings)
                foreach (var lot in building.Lots)
                    foreach (var gate in lot.Channels.SelectMany(c => c.Gates))
                        Console.WriteLine($"Gate QR {gate.Mac} ({building.Name}, {gate.Name}): {GateQR(building, lot, gate)}");
        }

        app.MapGet("/api/v2/building", (HttpRequest request) =>
        {
            lock (state.Gate)
            {
                if (Api.Authorize(request, state, out var refusal) == null)
                    return refusal;
                return Api.Ok(state.Buildings.Select(b => BuildingData(request, state, b)).ToList());
            }
        });

        app.MapPost("/api/v2/building/parking-space", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            lock (state.Gate)
            {
                if (Api.Authorize(request, state, out var refusal) == null)
                    return refusal;
                var building = state.Buildings.FirstOrDefault(b => b.Id == Int(fields, "buildingId"));
                if (building == null)
                    return Api.Fail(ResultCode.NoRecordFound, "No such building");
                return Api.Ok(SpaceData(state, building));
            }
        });

        app.MapGet("/static/parking-rate/{buildingId}.png", (int buildingId) =>
        {
            lock (state.Gate)
            {
                if (state.Buildings.All(b => b.Id != buildingId))
                    return Results.Content("<Error><Code>AccessDenied</Code><Message>Access Denied</Message></Error>", "application/xml", Encoding.UTF8, StatusCodes.Status403Forbidden);
            }
            return Results.Bytes(RateImage, "image/png");
        });

        app.MapGet("/api/parking-lot/season-pass-gate", (HttpRequest request) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                var lots = state.GatePasses.Where(p => p.UserId == session.UserId && p.IsActive)
                    .Select(p => (Pass: p, Lot: state.FindLot(p.LotId)))
                    .Where(x => x.Lot != null)
                    .Select(x => LotGateData(state, x.Lot, x.Pass))
                    .ToList();
                return Api.Ok(lots);
            }
        });

        app.MapGet("/api/parking-lot/search", (HttpRequest request, int buildingId, int companyId, int parkingLotId) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                var building = state.Buildings.FirstOrDefault(b => b.Id == buildingId && b.CompanyId == companyId);
                var lot = building?.Lots.FirstOrDefault(l => l.Id == parkingLotId);
                if (lot == null)
                    return Api.Fail(ResultCode.NoRecordFound, "No such car park");

                var pass = state.GatePasses.FirstOrDefault(p => p.UserId == session.UserId && p.LotId == lot.Id && p.IsActive);
                var data = LotGateData(state, lot, pass);
                data["companyId"] = building.CompanyId;
                data["isSeasonPassOnly"] = lot.IsSeasonPassOnly;
                data["latitude"] = building.Latitude;
                data["longitude"] = building.Longitude;
                return Api.Ok(data);
            }
        });

        app.MapGet("/api/active-entry", (HttpRequest request) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                var parking = state.ActiveSession(session.UserId);
                if (parking == null)
                    return Api.Fail(ResultCode.NoRecordFound, "Not parked");
                Settle(state, parking);
                return Api.Ok(ActiveEntryData(request, state, parking));
            }
        });

        app.MapPost("/api/transaction/entry", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                return Entry(state, session.UserId, fields);
            }
        });

        app.MapPut("/api/transaction/exit", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                return Exit(state, session.UserId, fields);
            }
        });

        app.MapPost("/api/payment", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                return Calculate(state, session.UserId, fields, false);
            }
        });

        app.MapPost("/api/payment/seasonpass", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                return Calculate(state, session.UserId, fields, true);
            }
        });

        app.MapPost("/api/transaction/get-payment-data", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                return PaymentData(request, state, session.UserId, fields);
            }
        });

        app.MapPost("/api/transaction/details", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;
                var parking = state.ParkingSessions.FirstOrDefault(s => s.Id == Int(fields, "id") && s.UserId == session.UserId);
                if (parking == null)
                    return Api.Fail(ResultCode.NoRecordFound, "No such parking");
                Settle(state, parking);
                return parking.Status == 1 ? Api.Ok("0") : Api.Fail(ResultCode.InvalidRequest, "Payment not completed");
            }
        });

        app.MapMethods("/gateway/pay", new[] { "GET", "POST" }, (HttpRequest request) =>
        {
            string reference = request.Query["ref"].ToString();
            ParkingPayment payment;
            lock (state.Gate)
                payment = state.ParkingPayments.FirstOrDefault(p => p.Reference == reference);
            string detail = payment == null ? $"Reference {WebUtility.HtmlEncode(reference)}." : $"Reference {payment.Reference}, amount {Money(payment.Amount)}.";
            return UnpaidPage(detail, "/web/App/Unapprove?ref=" + WebUtility.UrlEncode(reference));
        });

        app.MapGet("/web/Payment/{**code}", (string code) =>
            UnpaidPage($"Parking payment {WebUtility.HtmlEncode(code)}.", "/web/App/Return"));

        app.MapGet("/web/App/{result}", (string result) =>
            Results.Content("<html><body><p>Payment not completed. You may return to the app.</p></body></html>", "text/html"));
    }

    #region Sessions

    static IResult Entry(State state, int userId, Dictionary<string, string> fields)
    {
        int recordType = Int(fields, "recordType");
        string timeIn = fields.Field("timeIn") ?? DateTime.Now.ToString(ApiTime, CultureInfo.InvariantCulture);

        if (recordType == 3 || recordType == 4)
        {
            // A nested segment's gate, recorded on the active session.
            var active = state.ActiveSession(userId);
            if (active == null || active.Id != Int(fields, "id"))
                return Api.Fail(ResultCode.NoRecordFound, "Not parked");
            var (nestedLot, _, nestedGate) = state.FindGate(Int(fields, "entranceExitId"));
            if (nestedGate == null || nestedLot.Id != active.LotId)
                return Api.Fail(ResultCode.InvalidRequest, "Wrong gate");
            active.NestedRecords.Add(new NestedRecord { RecordType = recordType, GateId = nestedGate.Id, Time = timeIn });
            return Api.Ok(new { parkingEntriesId = active.Id, timeIn = active.TimeIn });
        }

        var (lot, _, gate) = state.FindGate(Int(fields, "entranceExitId"));
        if (gate == null || gate.Type != 1)
            return Api.Fail(ResultCode.InvalidRequest, "Not an entrance");

        var current = state.ActiveSession(userId);
        int prevId = Int(fields, "prevParkingEntriesId");
        if (prevId > 0)
        {
            // The time to leave after paying ran out: the paid session ends and a new one starts.
            if (current == null || current.Id != prevId || current.Status != 1)
                return Api.Fail(ResultCode.InvalidRequest, "No paid parking to renew");
            if (DateTime.Now <= ExitDeadline(state, current))
                return Api.Fail(ResultCode.InvalidRequest, "Time to leave has not run out");
            current.Status = 3;
            current.TimeOut = timeIn;
            current = null;
        }
        if (current != null)
            return Api.Fail(ResultCode.RecordExist, "Already parked");

        int seasonPassId = Int(fields, "seasonPassId");
        if (seasonPassId > 0)
        {
            var pass = state.GatePasses.FirstOrDefault(p => p.SeasonPassId == seasonPassId && p.UserId == userId);
            string problem = PassProblem(pass, lot, DateTime.UtcNow);
            if (problem != null)
                return Api.Fail(ResultCode.InvalidRequest, problem);
        }
        else if (lot.IsSeasonPassOnly)
        {
            return Api.Fail(ResultCode.InvalidRequest, "Season pass holders only");
        }

        var parking = new ParkingSession
        {
            Id = state.NextParkingSessionId(),
            UserId = userId,
            LotId = lot.Id,
            EntranceId = gate.Id,
            TimeIn = timeIn,
            SeasonPassId = seasonPassId,
            PrevSessionId = prevId > 0 ? prevId : null,
        };
        state.ParkingSessions.Add(parking);
        return Api.Ok(new { parkingEntriesId = parking.Id, timeIn = parking.TimeIn });
    }

    static IResult Exit(State state, int userId, Dictionary<string, string> fields)
    {
        var parking = state.ParkingSessions.FirstOrDefault(s => s.Id == Int(fields, "id") && s.UserId == userId && s.IsActive);
        if (parking == null)
            return Api.Fail(ResultCode.NoRecordFound, "Not parked");

        var (lot, _, gate) = state.FindGate(Int(fields, "entranceExitId"));
        if (gate == null || gate.Type != 2 || lot.Id != parking.LotId)
            return Api.Fail(ResultCode.InvalidRequest, "Not an exit of this car park");

        Settle(state, parking);
        string timeOut = fields.Field("timeOut") ?? DateTime.Now.ToString(ApiTime, CultureInfo.InvariantCulture);
        int minutes = MinutesBetween(parking.TimeIn, timeOut);

        if (parking.IsSeasonPass)
        {
            parking.Status = 4;
        }
        else if (parking.Status == 1)
        {
            if (DateTime.Now > ExitDeadline(state, parking))
                return Api.Fail(ResultCode.InvalidRequest, "Time to leave after paying has run out");
            parking.Status = 2;
        }
        else if (Fee(lot.Rate, minutes).NetPay == 0)
        {
            parking.Status = 2;
        }
        else
        {
            return Api.Fail(ResultCode.InvalidRequest, "Parking fee unpaid");
        }

        parking.TimeOut = timeOut;
        parking.ExitId = gate.Id;
        parking.DurationMinutes = minutes;
        state.HistoryRecords.Add(HistoryOf(state, parking, lot, gate));
        return Api.Ok();
    }

    /// <summary>
    /// The closed session as the history lists it, with what was paid for a casual parking.
    /// </summary>
    static HistoryRecord HistoryOf(State state, ParkingSession parking, ParkingLot lot, ParkingGate exit)
    {
        var building = state.BuildingOf(lot);
        var payment = state.ParkingPayments.LastOrDefault(p => p.SessionId == parking.Id && p.Paid);
        return new HistoryRecord
        {
            Id = parking.Id,
            UserId = parking.UserId,
            BuildingId = building.Id,
            BuildingName = building.Name,
            CompanyName = building.CompanyName,
            CompanyAddress = building.Address,
            ParkingLotId = lot.Id,
            ParkingLotName = lot.Name,
            EntranceDeviceName = state.FindGate(parking.EntranceId).Gate?.Name,
            ExitDeviceName = exit.Name,
            TimeIn = parking.TimeIn,
            TimeOut = parking.TimeOut,
            ParkingRateType = parking.IsSeasonPass ? 2 : 1,
            Currency = building.CurrencySymbol,
            Total = (double)(payment?.Amount ?? 0),
            TaxAmount = (double)(payment?.TaxAmount ?? 0),
            PaymentDate = payment == null ? null : parking.PaymentDate,
            InvoiceNo = payment?.Reference,
            ParkingEntryStatus = parking.Status,
        };
    }

    /// <summary>
    /// Why a pass does not open the lot's gates at nowUtc, or null when it does.
    /// </summary>
    public static string PassProblem(GatePass pass, ParkingLot lot, DateTime nowUtc)
    {
        if (pass == null || !pass.IsActive)
            return "No active season pass";
        if (pass.LotId != lot.Id)
            return "Season pass is for another car park";
        if (pass.IsBleAccess == 0)
            return "Season pass Bluetooth access is off";
        if (!string.IsNullOrEmpty(pass.ExpiredDate)
            && DateTime.Parse(pass.ExpiredDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal) < nowUtc)
            return "Season pass expired";
        string day = ((int)nowUtc.ToLocalTime().DayOfWeek).ToString(CultureInfo.InvariantCulture);
        if (!string.IsNullOrEmpty(pass.EffectiveOn) && !pass.EffectiveOn.Split(',').Any(d => d.Trim() == day))
            return "Season pass not valid today";
        return null;
    }

    /// <summary>
    /// A session counts as paid once one of its payments is marked paid.
    /// </summary>
    static void Settle(State state, ParkingSession parking)
    {
        if (parking.Status != 0)
            return;
        var payment = state.ParkingPayments.LastOrDefault(p => p.SessionId == parking.Id && p.Paid);
        if (payment == null)
            return;
        parking.Status = 1;
        parking.PaymentDate = payment.PaidOn ?? DateTime.Now.ToString(ApiTime, CultureInfo.InvariantCulture);
        parking.AmountPaid = payment.Amount;
        parking.DurationMinutes = payment.DurationMinutes;
    }

    static DateTime ExitDeadline(State state, ParkingSession parking) =>
        ParseTime(parking.PaymentDate).AddMinutes(state.FindLot(parking.LotId).Rate.ExitGracePeriod);

    #endregion

    #region Fees and payments

    public record FeeResult(int Minutes, decimal Fee, decimal Tax, decimal NetPay);

    /// <summary>
    /// The fee of minutes parked at a rate: nothing within the free minutes; otherwise the first
    /// hour and each further hour begun, capped per 24 hours begun, plus tax.
    /// </summary>
    public static FeeResult Fee(ParkingRate rate, int minutes)
    {
        if (minutes <= rate.FreeMinutes)
            return new FeeResult(minutes, 0, 0, 0);

        decimal fee = 0;
        int left = minutes;
        while (left > 0)
        {
            int block = Math.Min(left, 24 * 60);
            int extraHours = block <= 60 ? 0 : (block - 60 + 59) / 60;
            fee += Math.Min(rate.DailyMax, rate.FirstHourFee + rate.HourlyFee * extraHours);
            left -= block;
        }
        decimal tax = Math.Round(fee * rate.TaxPercent / 100, 2, MidpointRounding.AwayFromZero);
        return new FeeResult(minutes, fee, tax, fee + tax);
    }

    static IResult Calculate(State state, int userId, Dictionary<string, string> fields, bool isSeasonPass)
    {
        var parking = state.ParkingSessions.FirstOrDefault(s => s.Id == Int(fields, "parkingEntriesId") && s.UserId == userId && s.IsActive);
        if (parking == null)
            return Api.Fail(ResultCode.NoRecordFound, "Not parked");
        Settle(state, parking);
        if (parking.Status == 1)
            return Api.Fail(PaymentExisted, "Already paid");

        string outTime = fields.Field("exitTime") ?? DateTime.Now.ToString(ApiTime, CultureInfo.InvariantCulture);
        int minutes = MinutesBetween(parking.TimeIn, outTime);
        var rate = state.FindLot(parking.LotId).Rate;
        var fee = isSeasonPass || parking.IsSeasonPass ? new FeeResult(minutes, 0, 0, 0) : Fee(rate, minutes);

        return Api.Ok(new
        {
            calculateTime = DateTime.Now.ToString(ApiTime, CultureInfo.InvariantCulture),
            inTime = parking.TimeIn,
            outTime,
            parkingDurationMinutes = fee.Minutes,
            totalPay = fee.Fee,
            taxType = rate.TaxPercent > 0 ? 1 : 0,
            tax = rate.TaxPercent,
            taxAmount = fee.Tax,
            promoType = 0,
            promoDeduction = (decimal?)null,
            isFlatRate = false,
            isHoliday = false,
            holidayName = (string)null,
            netPay = fee.NetPay,
        });
    }

    static IResult PaymentData(HttpRequest request, State state, int userId, Dictionary<string, string> fields)
    {
        var parking = state.ParkingSessions.FirstOrDefault(s => s.Id == Int(fields, "id") && s.UserId == userId && s.IsActive);
        if (parking == null)
            return Api.Fail(ResultCode.NoRecordFound, "Not parked");
        Settle(state, parking);

        var rate = state.FindLot(parking.LotId).Rate;
        if (parking.Status == 1)
        {
            var paid = Fee(rate, parking.DurationMinutes);
            return Results.Json(new
            {
                code = (int)PaymentExisted,
                message = "Already paid",
                data = new
                {
                    parkingEntriesId = parking.Id,
                    inTime = parking.TimeIn,
                    outTime = parking.PaymentDate,
                    parkingDurationMinutes = parking.DurationMinutes,
                    taxType = rate.TaxPercent > 0 ? 1 : 0,
                    netPay = parking.AmountPaid,
                    taxAmount = paid.Tax,
                    promoDeduction = (object)null,
                    paymentDate = parking.PaymentDate,
                    txnStatus = 1,
                    parkingEntryStatus = parking.Status,
                    paymentMethod = 1,
                    isManualCheckout = 0,
                }
            }, Api.Json);
        }

        if (!decimal.TryParse(fields.Field("total"), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal total) || total <= 0)
            return Api.Fail(ResultCode.InvalidRequest, "Nothing to pay");

        var fee = Fee(rate, MinutesBetween(parking.TimeIn, DateTime.Now.ToString(ApiTime, CultureInfo.InvariantCulture)));
        var payment = new ParkingPayment
        {
            InvoiceId = state.NextParkingPaymentId(),
            SessionId = parking.Id,
            Amount = fee.NetPay,
            DurationMinutes = fee.Minutes,
            TaxAmount = fee.Tax,
        };
        payment.Reference = "PK" + payment.InvoiceId;
        state.ParkingPayments.Add(payment);

        string content = JsonSerializer.Serialize(new
        {
            reference = payment.Reference,
            amount = payment.Amount,
            custName = fields.Field("custName"),
            custEmail = fields.Field("custEmail"),
            custPhone = fields.Field("custPhone"),
        });
        return Api.Ok(new
        {
            url = $"{request.Scheme}://{request.Host}/gateway/pay?ref={payment.Reference}",
            content = Encrypt(content),
            invoiceId = payment.InvoiceId,
        });
    }

    static IResult UnpaidPage(string detail, string returnPath) =>
        Results.Content("<html><body><h3>Payment gateway</h3>"
            + $"<p>{detail}</p><p>The payment was not completed.</p>"
            + $"<p><a href=\"{returnPath}\">Return to the app</a></p></body></html>", "text/html");

    #endregion

    #region Data the app reads

    static object BuildingData(HttpRequest request, State state, Building b) => new
    {
        company = new { id = b.CompanyId, name = b.CompanyName },
        id = b.Id,
        name = b.Name,
        latitude = b.Latitude.ToString(CultureInfo.InvariantCulture),
        longitude = b.Longitude.ToString(CultureInfo.InvariantCulture),
        parkingRateFileURL = RateImageUrl(request, b),
        logoFileURL = (string)null,
        isOpenForPublic = b.IsOpenForPublic,
        parkingLots = SpaceData(state, b),
    };

    static List<object> SpaceData(State state, Building b) => b.Lots.Select(l => (object)new
    {
        buildingId = b.Id,
        id = l.Id,
        zoneName = l.Name,
        totalCasualParkingSpace = l.TotalSpaces,
        currentConsumptionSpace = state.ParkingSessions.Count(s => s.LotId == l.Id && s.IsActive),
    }).ToList();

    static string RateImageUrl(HttpRequest request, Building b) =>
        $"{request.Scheme}://{request.Host}/static/parking-rate/{b.Id}.png";

    static object DeviceData(ParkingGate g, int channelId) => new
    {
        entranceExitId = g.Id,
        type = g.Type,
        sequence = g.Id,
        sChannelId = channelId,
        device = new { deviceId = g.Id, serialNo = g.SerialNo, model = "BLE2", name = g.Name, deviceType = 0, macAddress = g.Mac },
    };

    static object ChannelData(ParkingChannel c) => new
    {
        channelId = c.Id,
        level = c.Level,
        entranceExit = c.Gates.Select(g => DeviceData(g, c.Id)).ToList(),
    };

    static object PassData(GatePass p) => p == null ? null : new
    {
        seasonPassId = p.SeasonPassId,
        isBleAccess = p.IsBleAccess,
        parkingRateName = p.RateName,
        expiredDate = p.ExpiredDate,
    };

    static Dictionary<string, object> LotGateData(State state, ParkingLot lot, GatePass pass)
    {
        var building = state.BuildingOf(lot);
        return new Dictionary<string, object>
        {
            ["parkingLotId"] = lot.Id,
            ["parkingLotName"] = lot.Name,
            ["building"] = new
            {
                buildingName = building.Name,
                parkingLot = building.Lots.Select(l => new { parkingLotId = l.Id, nestedParking = (object)null }).ToList(),
            },
            ["userSeasonPass"] = PassData(pass),
            ["passRateSetting"] = string.IsNullOrEmpty(pass?.EffectiveOn) ? null : new { effectiveOn = pass.EffectiveOn },
            ["channels"] = lot.Channels.Select(ChannelData).ToList(),
        };
    }

    static object ActiveEntryData(HttpRequest request, State state, ParkingSession s)
    {
        var lot = state.FindLot(s.LotId);
        var building = state.BuildingOf(lot);
        var channel = lot.Channels.FirstOrDefault(c => c.Gates.Any(g => g.Id == s.EntranceId)) ?? lot.Channels.First();
        var pass = s.IsSeasonPass ? state.GatePasses.FirstOrDefault(p => p.SeasonPassId == s.SeasonPassId) : null;
        return new
        {
            parkingEntriesId = s.Id,
            parkingEntryStatus = s.Status,
            parkingLotId = lot.Id,
            parkingLotName = lot.Name,
            buildingName = building.Name,
            parkingRateId = pass?.RateId ?? lot.Rate.Id,
            parkingRateType = s.IsSeasonPass ? 2 : 1,
            parkingRateInformation = RateImageUrl(request, building),
            entranceExitId = s.EntranceId,
            timeIn = s.TimeIn,
            paymentDate = s.PaymentDate,
            exitGracePeriod = lot.Rate.ExitGracePeriod,
            holidayListId = (int?)null,
            userGroupBuildingId = (int?)null,
            company = new
            {
                companyId = building.CompanyId,
                name = building.CompanyName,
                address = building.Address,
                timeZone = building.TimeZone,
                currencySymbol = building.CurrencySymbol,
                country = new { currencyCode = building.CurrencyCode, currencySymbol = building.CurrencySymbol },
            },
            channel = ChannelData(channel),
            nestedParkingDetails = (object)null,
            userSeasonPass = PassData(pass),
        };
    }

    #endregion

    #region Helpers

    static int Int(Dictionary<string, string> fields, string name) =>
        int.TryParse(fields.Field(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;

    static DateTime ParseTime(string text) =>
        DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None);

    /// <summary>
    /// Whole minutes begun between two times, never below zero.
    /// </summary>
    public static int MinutesBetween(string from, string to)
    {
        double minutes = (ParseTime(to) - ParseTime(from)).TotalMinutes;
        return minutes <= 0 ? 0 : (int)Math.Ceiling(minutes);
    }

    static string Money(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

    static string GateQR(Building building, ParkingLot lot, ParkingGate gate) =>
        Encrypt($"PRK_{building.CompanyId}_{building.Id}_{lot.Id}_{gate.SerialNo}_{gate.Mac}");

    /// <summary>
    /// The cipher the app reads QR and payment texts with: AES-128-CBC, zero padding, base64 of
    /// a random IV followed by the blocks.
    /// </summary>
    public static string Encrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(QRSecret)).Take(16).ToArray();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.Zeros;
        aes.GenerateIV();
        byte[] plain = Encoding.UTF8.GetBytes(text);
        byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
        return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
    }

    /// <summary>
    /// A 1x1 PNG standing for a car park's rate table.
    /// </summary>
    static readonly byte[] RateImage = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    #endregion
}
