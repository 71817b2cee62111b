// Stand-in for the app's backend: season pass applications and purchases. Operators and the
// locations selling passes, company user groups and joining them, pricing and buying a pass (an
// application plus an invoice; a zero fee is paid at once), terms and application forms, the
// duplicate plate check, the user's applications, payment status and payment updates (an offline
// proof sets the payment pending verification), cancelling, and the e-invoice request setting.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ParkingServer;

public static class SeasonPassEndpoints
{
    public static void Map(WebApplication app, State state)
    {
        app.MapGet("/api/purchase/get-sp-operator-company-listing", (HttpRequest request) => WithUser(request, state, user =>
            Api.Ok(state.PassOperators.Select(o => new { companyId = o.Id, companyName = o.Name, companyLogoUrl = o.LogoUrl }).ToList())));

        app.MapGet("/api/seasonpass/get-location-listing", (HttpRequest request) => WithUser(request, state, user =>
            Api.Ok(state.PassLocations.Select(l => LocationData(state, l)).ToList())));

        app.MapPost("/api/purchase/check-user-group-id/{userGroupId}", (HttpRequest request, string userGroupId) => WithUser(request, state, user =>
        {
            var group = state.UserGroups.FirstOrDefault(g => string.Equals(g.DisplayId, userGroupId?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (group == null)
                return Api.Fail(ResultCode.NoRecordFound, "No such company");
            if (group.Status != 0)
                return Api.Fail((ResultCode)group.Status, "Company setting not open");
            return Api.Ok(CompanyData(state, group, user));
        }));

        app.MapPost("/api/purchase/join-company", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, user =>
            {
                var group = state.FindUserGroup(ToInt(fields.Field("userGroupId")));
                int lotId = ToInt(fields.Field("lotId"));
                if (group == null || state.FindPassLot(lotId) == null)
                    return Api.Fail(ResultCode.InvalidRequest, "Invalid company or lot");
                bool pending = state.PassApprovals.Any(a => a.UserId == user.Id && a.ApprovalType == 1 && a.UserGroupId == group.Id
                    && a.Status == SeasonPassRules.PendingApprove);
                if (group.MemberUserIds.Contains(user.Id) || pending)
                    return Api.Fail(ResultCode.RecordExist, "Already joined");

                var location = state.LocationOfLot(lotId);
                state.PassApprovals.Add(new PassApproval
                {
                    Id = NextApprovalId(state),
                    UserId = user.Id,
                    ApprovalType = 1,
                    Status = SeasonPassRules.PendingApprove,
                    UserGroupId = group.Id,
                    IsIndividual = true,
                    LocationId = location.LocationId,
                    BuildingId = location.BuildingId,
                    FloorId = ToInt(fields.Field("floorId")),
                    LotId = lotId,
                    Quantity = 1,
                    CreatedUtc = DateTime.UtcNow,
                    UpdatedUtc = DateTime.UtcNow
                });
                return Api.Ok();
            });
        });

        app.MapPost("/api/v2/purchase/get-purchase-invoice", async (HttpRequest request) =>
        {
            var body = await ReadJson(request);
            return WithUser(request, state, user =>
            {
                var order = Order.FromSelection(body);
                var refusal = Check(state, user, order, out var price);
                return refusal ?? Api.Ok(Summary(state, order, price));
            });
        });

        app.MapPost("/api/purchase/purchase-season-pass", async (HttpRequest request) =>
        {
            var body = await ReadJson(request);
            return WithUser(request, state, user =>
            {
                var order = Order.FromRequest(body);
                var refusal = Check(state, user, order, out var price);
                if (refusal != null)
                    return refusal;

                var approval = new PassApproval
                {
                    Id = NextApprovalId(state),
                    UserId = user.Id,
                    ApprovalType = order.UserGroupId != null && order.IsIndividual ? 3 : 2,
                    Status = SeasonPassRules.PendingPayment,
                    RateId = order.RateId,
                    UserGroupId = order.UserGroupId,
                    IsIndividual = order.IsIndividual,
                    LocationId = order.LocationId,
                    BuildingId = order.BuildingId,
                    FloorId = order.FloorId,
                    LotId = order.LotId,
                    Quantity = order.Quantity,
                    Cycles = order.Cycles,
                    Name = body?["name"]?.GetValue<string>(),
                    Address = body?["address"]?.GetValue<string>(),
                    Form = body?["form"]?.DeepClone(),
                    CreatedUtc = DateTime.UtcNow,
                    UpdatedUtc = DateTime.UtcNow,
                    UpdatedBy = user.FullName
                };
                var invoice = NewInvoice(state, user.Id, approval.Id, 0, price);
                approval.InvoiceId = invoice.Id;
                state.PassApprovals.Add(approval);
                if (invoice.Total == 0)
                    Paid(state, invoice);
                return Api.Ok(PaymentData(request, invoice));
            });
        });

        app.MapGet("/api/term-condition/{id:int}", (HttpRequest request, int id) => WithUser(request, state, user =>
        {
            var terms = state.TermConditions.FirstOrDefault(t => t.Id == id);
            if (terms == null)
                return Api.Fail(ResultCode.NoRecordFound, "No such terms");
            return Api.Ok(new
            {
                id = terms.Id,
                name = terms.Name,
                description = terms.Description,
                contents = terms.Contents.Select((c, i) => new { id = i + 1, tandCid = terms.Id, languageCode = c.Key, content = c.Value }).ToList()
            });
        }));

        app.MapGet("/api/application-form/{id:int}/configuration", (HttpRequest request, int id) => WithUser(request, state, user =>
        {
            var form = state.ApplicationForms.FirstOrDefault(f => f.Id == id);
            return form == null ? Api.Fail(ResultCode.NoRecordFound, "No such form") : Api.Ok(form.Fields);
        }));

        app.MapPost("/api/purchase/check-duplicate-vehicle", async (HttpRequest request) =>
        {
            var body = await ReadJson(request);
            return WithUser(request, state, user =>
            {
                var plates = body?["vehicleNos"]?.AsArray().Select(v => v?.GetValue<string>()).ToList() ?? new List<string>();
                if (IsPlateHeld(state, ToInt(body?["parkingLotId"]), plates, ToInt(body?["seasonPassId"])))
                    return Api.Fail(ResultCode.RecordExist, "A pass of the lot already holds the plate");
                return Api.Ok(true);
            });
        });

        app.MapGet("/api/seasonpass", (HttpRequest request) => WithUser(request, state, user =>
        {
            int status = int.TryParse(request.Query["status"], out int s) ? s : -99;
            var list = state.PassApprovals
                .Where(a => a.UserId == user.Id && (status == -99 || a.Status == status))
                .OrderByDescending(a => a.CreatedUtc)
                .Select(a => ApplicationData(state, a))
                .ToList();
            return Api.Ok(list);
        }));

        app.MapGet("/api/purchase/check-payment-status/{invoiceId:int}", (HttpRequest request, int invoiceId) => WithUser(request, state, user =>
        {
            var invoice = state.PassInvoices.FirstOrDefault(i => i.Id == invoiceId && i.UserId == user.Id);
            return invoice == null ? Api.Fail(ResultCode.NoRecordFound, "No such invoice") : Api.Ok(invoice.Status == SeasonPassRules.Paid);
        }));

        app.MapPut("/api/v2/purchase/update-purchase-payment/{invoiceId:int}", async (HttpRequest request, int invoiceId) =>
        {
            byte[] proof = null;
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                var file = form.Files["supportDocument"];
                if (file != null)
                {
                    using var stream = new MemoryStream();
                    await file.CopyToAsync(stream);
                    proof = stream.ToArray();
                }
            }
            return WithUser(request, state, user =>
            {
                var invoice = state.PassInvoices.FirstOrDefault(i => i.Id == invoiceId && i.UserId == user.Id);
                if (invoice == null || invoice.Status == SeasonPassRules.Cancelled)
                    return Api.Fail(ResultCode.NoRecordFound, "No such invoice");
                var approval = state.PassApprovals.First(a => a.Id == invoice.ApprovalId);

                if (invoice.Status == SeasonPassRules.Unpaid && proof != null)
                {
                    invoice.ProofKey = "parking-files/PaymentProof/" + invoice.Id + "/" + DateTime.UtcNow.Ticks;
                    state.StoredFiles[invoice.ProofKey] = proof;
                    invoice.Status = SeasonPassRules.PendingVerification;
                    if (invoice.InvoiceType == 0)
                        approval.Status = SeasonPassRules.PendingApprove;
                    approval.UpdatedUtc = DateTime.UtcNow;
                }
                bool isSuccess = invoice.Status == SeasonPassRules.Paid || invoice.Status == SeasonPassRules.PendingVerification;
                return Api.Ok(new { approvalStatus = approval.Status, isSuccess });
            });
        });

        app.MapPut("/api/seasonpass/cancel-panding-payment-pass/{approvalId:int}", (HttpRequest request, int approvalId) => WithUser(request, state, user =>
        {
            var approval = state.PassApprovals.FirstOrDefault(a => a.Id == approvalId && a.UserId == user.Id);
            if (approval == null)
                return Api.Fail(ResultCode.NoRecordFound, "No such application");
            var invoice = state.PassInvoices.FirstOrDefault(i => i.Id == approval.InvoiceId);
            if (approval.Status != SeasonPassRules.PendingPayment || invoice == null || invoice.Status != SeasonPassRules.Unpaid)
                return Api.Fail(ResultCode.InvalidRequest, "Only an unpaid application can be cancelled");
            approval.Status = SeasonPassRules.UserCancelled;
            approval.UpdatedUtc = DateTime.UtcNow;
            invoice.Status = SeasonPassRules.Cancelled;
            return Api.Ok();
        }));

        app.MapGet("/api/e-invoice/get-request-setting/{invoiceId:int}", (HttpRequest request, int invoiceId) => WithUser(request, state, user =>
        {
            var invoice = state.PassInvoices.FirstOrDefault(i => i.Id == invoiceId && i.UserId == user.Id);
            if (invoice == null)
                return Api.Fail(ResultCode.NoRecordFound, "No such invoice");
            var approval = state.PassApprovals.First(a => a.Id == invoice.ApprovalId);
            var rate = state.FindRate(approval.RateId);
            var operatorName = state.PassOperators.FirstOrDefault(o => o.Id == rate?.CompanyId)?.Name;
            return Api.Ok(new
            {
                isEInvoiceEnable = 1,
                module = 1,
                eInvoiceConsentDate = state.EInvoiceConsentDates.GetValueOrDefault(user.Id),
                operatorListing = operatorName == null ? new List<string>() : new List<string> { operatorName }
            });
        }));
    }

    /// <summary>
    /// Runs answer for the signed-in user with the state's Gate held, or refuses the call.
    /// </summary>
    internal static IResult WithUser(HttpRequest request, State state, Func<User, IResult> answer)
    {
        lock (state.Gate)
        {
            var session = Api.Authorize(request, state, out var refusal);
            if (session == null)
                return refusal;
            return answer(state.Users.First(u => u.Id == session.UserId));
        }
    }

    internal static async Task<JsonNode> ReadJson(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        string text = await reader.ReadToEndAsync();
        try
        {
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException)
        {
            return null;
        }
    }

    internal static int ToInt(JsonNode node) => node == null ? 0 : node.GetValueKind() == JsonValueKind.Number ? node.GetValue<int>() : ToInt(node.ToString());

    internal static int? ToIntOrNull(JsonNode node) => node == null || node.GetValueKind() == JsonValueKind.Null ? null : ToInt(node);

    internal static int ToInt(string text) => int.TryParse(text, out int value) ? value : 0;

    static int NextApprovalId(State state) => state.PassApprovals.Count == 0 ? 1 : state.PassApprovals.Max(a => a.Id) + 1;

    internal static PassInvoice NewInvoice(State state, int userId, int approvalId, int type, PassPrice price)
    {
        int id = state.PassInvoices.Count == 0 ? 1 : state.PassInvoices.Max(i => i.Id) + 1;
        var invoice = new PassInvoice
        {
            Id = id,
            UserId = userId,
            ApprovalId = approvalId,
            InvoiceType = type,
            InvoiceNo = "SP" + id.ToString("D6"),
            Price = price,
            CreatedUtc = DateTime.UtcNow
        };
        state.PassInvoices.Add(invoice);
        return invoice;
    }

    /// <summary>
    /// Marks an invoice paid and carries out what it paid for: a purchase issues its passes (a
    /// public pass is active at once, a company pass waits for the company's approval), a lost
    /// card's pass waits for its new card.
    /// </summary>
    public static void Paid(State state, PassInvoice invoice)
    {
        invoice.Status = SeasonPassRules.Paid;
        invoice.PaidUtc = DateTime.UtcNow;
        var approval = state.PassApprovals.First(a => a.Id == invoice.ApprovalId);
        approval.UpdatedUtc = DateTime.UtcNow;
        if (invoice.InvoiceType != 0)
            return;

        var rate = state.FindRate(approval.RateId);
        approval.Status = approval.UserGroupId == null ? SeasonPassRules.Active : SeasonPassRules.PendingApprove;
        var today = DateTime.UtcNow.Date;
        var holders = Holders(state, approval);
        for (int i = 0; i < approval.Quantity; i++)
        {
            var holder = i < holders.Count ? holders[i] : null;
            bool forBuyer = approval.Quantity == 1 || approval.IsIndividual;
            state.HeldPasses.Add(new HeldPass
            {
                Id = state.NextPassId(),
                ApprovalId = approval.Id,
                OwnerUserId = approval.UserId,
                UsedById = forBuyer ? approval.UserId : null,
                UsedByName = forBuyer ? approval.Name ?? state.Users.First(u => u.Id == approval.UserId).FullName : null,
                UsedByPhone = holder?.Phone ?? (forBuyer ? state.Users.First(u => u.Id == approval.UserId).Username : null),
                VehicleNos = holder?.Plates ?? new List<string>(),
                BuildingId = approval.BuildingId,
                LotId = approval.LotId,
                FloorId = approval.FloorId,
                Status = approval.UserGroupId == null ? 1 : 2,
                StartDate = today,
                EndDate = SeasonPassRules.ValidUntil(today, rate.ContractCycle, approval.Cycles)
            });
        }
    }

    class Holder
    {
        public string Phone;
        public List<string> Plates = new List<string>();
    }

    /// <summary>
    /// The pass holders' phone (field 1) and plates (fields of the plate kind) from the form sent
    /// with the purchase.
    /// </summary>
    static List<Holder> Holders(State state, PassApproval approval)
    {
        var holders = new List<Holder>();
        var sections = approval.Form?["holderSection"] as JsonArray;
        if (sections == null)
            return holders;
        var rate = state.FindRate(approval.RateId);
        var plateFieldIds = state.ApplicationForms.FirstOrDefault(f => f.Id == rate?.ApplicationFormId)?.Fields
            .Where(f => ToInt(f?["DataField"]?["fieldType"]) == 20001)
            .Select(f => ToInt(f["DataField"]["id"])).ToList() ?? new List<int>();
        foreach (var section in sections)
        {
            var holder = new Holder();
            foreach (var field in section?["fields"]?.AsArray() ?? new JsonArray())
            {
                int id = ToInt(field?["fieldId"]);
                string value = field?["value"]?.ToString();
                if (string.IsNullOrWhiteSpace(value))
                    continue;
                if (id == 1)
                    holder.Phone = value.Trim();
                else if (plateFieldIds.Contains(id))
                    holder.Plates.AddRange(value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            }
            holders.Add(holder);
        }
        return holders;
    }

    internal static object PaymentData(HttpRequest request, PassInvoice invoice)
    {
        string reference = invoice.InvoiceNo;
        return new
        {
            url = $"{request.Scheme}://{request.Host}/gateway/pay?ref={reference}",
            content = reference,
            invoiceId = invoice.Id
        };
    }

    /// <summary>
    /// A plate is held when a pass of the lot that still takes a bay (other than exceptPassId)
    /// carries it; case and spaces don't count.
    /// </summary>
    public static bool IsPlateHeld(State state, int lotId, IEnumerable<string> plates, int exceptPassId)
    {
        var wanted = plates.Where(p => !string.IsNullOrWhiteSpace(p)).Select(NormalPlate).ToHashSet();
        return state.HeldPasses.Any(p => p.LotId == lotId && p.Id != exceptPassId && p.HoldsBay
            && p.VehicleNos.Any(v => wanted.Contains(NormalPlate(v))));
    }

    static string NormalPlate(string plate) => new string(plate.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();

    /// <summary>
    /// What is bought: from the selection being priced, or from the priced request being confirmed.
    /// </summary>
    class Order
    {
        public bool IsIndividual;
        public int? UserGroupId;
        public int LocationId, BuildingId, FloorId, LotId, RateId, Quantity, Cycles;

        public static Order FromSelection(JsonNode body) => new Order
        {
            IsIndividual = body?["isIndividual"]?.GetValue<bool>() ?? false,
            UserGroupId = ToIntOrNull(body?["userGroupId"]),
            LocationId = ToInt(body?["locationId"]),
            BuildingId = ToInt(body?["buildingId"]),
            FloorId = ToInt(body?["floorId"]),
            LotId = ToInt(body?["lotId"]),
            RateId = ToInt(body?["parkingRateId"]),
            Quantity = ToInt(body?["Quantity"]),
            Cycles = Math.Max(1, ToInt(body?["AdvancedPaymentCycle"]))
        };

        public static Order FromRequest(JsonNode body) => new Order
        {
            IsIndividual = body?["seasonPassDetails"]?["isIndividual"]?.GetValue<bool>() ?? false,
            UserGroupId = ToIntOrNull(body?["parkingDetails"]?["userGroupId"]),
            LocationId = ToInt(body?["parkingDetails"]?["locationId"]),
            BuildingId = ToInt(body?["parkingDetails"]?["buildingId"]),
            FloorId = ToInt(body?["parkingDetails"]?["floorId"]),
            LotId = ToInt(body?["parkingDetails"]?["lotId"]),
            RateId = ToInt(body?["paymentDetails"]?["parkingRateId"]),
            Quantity = ToInt(body?["paymentDetails"]?["quantity"]),
            Cycles = Math.Max(1, ToInt(body?["userGroupSetting"]?["advancedPaymentCycle"]))
        };
    }

    /// <summary>
    /// Whether the user may buy the order, and its price. A company pass needs an open group
    /// setting (its status code otherwise, CodeSettingExpired past its expiry), group passes need
    /// the feature and no more than the group's available passes; an individual company pass is one
    /// pass for one cycle. A public pass needs the rate on sale at the lot and enough free bays.
    /// </summary>
    static IResult Check(State state, User user, Order order, out PassPrice price)
    {
        price = null;
        var rate = state.FindRate(order.RateId);
        var lot = state.FindPassLot(order.LotId);
        var floor = lot?.Floors.FirstOrDefault(f => f.Id == order.FloorId);
        if (rate == null || lot == null || floor == null)
            return Api.Fail(ResultCode.InvalidRequest, "Invalid pass, lot or floor");

        if (order.UserGroupId != null)
        {
            var group = state.FindUserGroup(order.UserGroupId.Value);
            if (group == null || !lot.CompanyRateIds.Contains(rate.Id) && !lot.PublicRateIds.Contains(rate.Id))
                return Api.Fail(ResultCode.InvalidRequest, "Invalid company");
            if (group.Status != 0)
                return Api.Fail((ResultCode)group.Status, "Company setting not open");
            if (group.SettingExpiry != null && group.SettingExpiry < DateTime.UtcNow)
                return Api.Fail((ResultCode)SeasonPassRules.CodeSettingExpired, "Company setting expired");
            if (order.IsIndividual)
            {
                if (state.PassApprovals.Any(a => a.UserId == user.Id && a.UserGroupId == group.Id && a.IsIndividual
                    && (a.Status == SeasonPassRules.Active || a.Status == SeasonPassRules.PendingApprove || a.Status == SeasonPassRules.PendingPayment)))
                    return Api.Fail(ResultCode.RecordExist, "Individual pass exists");
                order.Quantity = 1;
                order.Cycles = 1;
            }
            else
            {
                if (!group.IsGroupPassEnabled)
                    return Api.Fail((ResultCode)SeasonPassRules.CodeGroupPassUnavailable, "Group pass unavailable");
                if (order.Quantity > group.AvailablePass)
                    return Api.Fail((ResultCode)SeasonPassRules.CodeQuantityExceeded, "More passes than the company may buy");
                if (order.Cycles > group.MaxAdvancedPaymentCycle)
                    return Api.Fail(ResultCode.InvalidRequest, "Too many cycles");
            }
        }
        else if (!lot.PublicRateIds.Contains(rate.Id))
        {
            return Api.Fail(ResultCode.InvalidRequest, "Not a public pass");
        }
        else
        {
            order.Cycles = 1;
        }

        if (order.Quantity > state.LeftSpace(floor))
            return Api.Fail((ResultCode)SeasonPassRules.CodeQuantityExceeded, "Not enough bays");

        price = SeasonPassRules.Price(rate, order.Quantity, order.Cycles, out int code);
        return price == null ? Api.Fail((ResultCode)code, "Quantity outside the charge tiers") : null;
    }

    static object Summary(State state, Order order, PassPrice price)
    {
        var rate = state.FindRate(order.RateId);
        var location = state.LocationOfLot(order.LotId);
        var lot = state.FindPassLot(order.LotId);
        var group = order.UserGroupId == null ? null : state.FindUserGroup(order.UserGroupId.Value);
        return new
        {
            approvalDetails = new { effectiveDate = (string)null, lastUpdate = (string)null, parkingRateName = rate.Name, status = SeasonPassRules.PendingPayment },
            currencySymbol = state.CurrencySymbol,
            seasonPassDetails = PassDetails(rate, order.IsIndividual),
            parkingDetails = ParkingDetails(state, location, lot, order.FloorId, group),
            paymentDetails = PaymentDetails(rate, price),
            userGroupSetting = group == null ? null : GroupSetting(state, group, price.Cycles),
            isAllowExportInvoiceReceipt = true
        };
    }

    internal static object PassDetails(PassRate rate, bool isIndividual) => new
    {
        isIndividual,
        contractCycle = rate.ContractCycle,
        deposit = rate.Deposit,
        contractFee = rate.ContractFee,
        advancedContractFee = rate.ContractFee,
        adminFee = rate.AdminFee,
        tax = rate.TaxPercentage,
        seasonCardFee = rate.SeasonCardFee,
        lostPassCompound = rate.LostPassCompound,
        lostPassSettingId = rate.LostPassSettingId,
        effectiveOn = rate.EffectiveOn,
        isShow = true
    };

    internal static object ParkingDetails(State state, PassLocation location, PassLot lot, int floorId, UserGroup group) => new
    {
        companyId = location.CompanyId,
        userGroupId = group?.Id,
        userGroupName = group?.Name,
        locationId = location.LocationId,
        parkingLocation = location.LocationName,
        buildingId = location.BuildingId,
        parkingBuilding = location.BuildingName,
        timeZone = location.TimeZone,
        floorId,
        parkingFloors = lot.Floors.FirstOrDefault(f => f.Id == floorId)?.Name,
        lotId = lot.LotId,
        parkingLots = lot.LotName
    };

    internal static object PaymentDetails(PassRate rate, PassPrice price) => new
    {
        parkingRateId = rate.Id,
        quantity = price.Quantity,
        totalDeposit = price.Deposit,
        totalAdminFee = price.AdminFee,
        totalContractFee = price.ContractFee + price.AdvancedContractFee,
        totalTax = price.Tax,
        applyTax = rate.TaxPercentage > 0 ? 1 : 0,
        taxPercentage = rate.TaxPercentage,
        totalBeforeTax = price.TotalBeforeTax,
        totalAfterTax = price.TotalAfterTax,
        totalSeasonCardFee = price.SeasonCardFee,
        isShow = true
    };

    static object GroupSetting(State state, UserGroup group, int cycles) => new
    {
        id = group.Id,
        companyId = group.CompanyId,
        userGroupId = group.Id,
        advancedPaymentCycle = cycles,
        status = group.Status,
        expiryDate = group.SettingExpiry
    };

    static object LocationData(State state, PassLocation location)
    {
        var rateIds = location.Lots.SelectMany(l => l.PublicRateIds.Concat(l.CompanyRateIds)).Distinct();
        return new
        {
            locationId = location.LocationId,
            buildingId = location.BuildingId,
            buildingName = location.BuildingName,
            companyId = location.CompanyId,
            companyName = state.PassOperators.FirstOrDefault(o => o.Id == location.CompanyId)?.Name,
            gpsInfo = new { latitude = location.Latitude, longitude = location.Longitude },
            parkingSiteProfile = new { phone = location.Phone, email = location.Email },
            seasonPass = rateIds.Select(state.FindRate).Where(r => r != null).Select(rate => new
            {
                id = rate.Id,
                name = rate.Name,
                tAndCId = rate.TAndCId,
                applicationFormId = rate.ApplicationFormId,
                chargeTiers = Tiers(rate),
                settings = location.Lots.Where(l => l.PublicRateIds.Contains(rate.Id) || l.CompanyRateIds.Contains(rate.Id)).Select(l => new
                {
                    lotId = l.LotId,
                    lotName = l.LotName,
                    isPublic = l.PublicRateIds.Contains(rate.Id),
                    floorId = l.Floors.Count == 1 ? l.Floors[0].Id : (int?)null,
                    floors = Floors(state, l)
                }).ToList()
            }).ToList()
        };
    }

    static object Tiers(PassRate rate) =>
        rate.ChargeTiers.Select(t => new { quantityStart = t.QuantityStart, quantityEnd = t.QuantityEnd, price = t.Price }).ToList();

    static object Floors(State state, PassLot lot) =>
        lot.Floors.Select(f => new { id = f.Id, name = f.Name, leftSpace = state.LeftSpace(f) }).ToList();

    static object CompanyData(State state, UserGroup group, User user)
    {
        bool isAdmin = group.AdminUserIds.Contains(user.Id);
        return new
        {
            companyId = group.CompanyId,
            workingCompanyId = group.Id,
            workingCompanyName = group.Name,
            isAdmin,
            isDonePurchasedIndividual = state.PassApprovals.Any(a => a.UserId == user.Id && a.UserGroupId == group.Id && a.IsIndividual
                && (a.Status == SeasonPassRules.Active || a.Status == SeasonPassRules.PendingApprove || a.Status == SeasonPassRules.PendingPayment)),
            availablePass = group.AvailablePass,
            maxAdvancedPaymentCycle = group.MaxAdvancedPaymentCycle,
            advancedPaymentCycle = group.AdvancedPaymentCycle,
            locations = group.Locations.Count == 0 ? null : group.Locations.Select(l => new
            {
                id = l.Id,
                name = l.Name,
                buildings = l.Buildings.Select(b => new
                {
                    id = b.Id,
                    name = b.Name,
                    lots = b.LotIds.Select(state.FindPassLot).Where(x => x != null).Select(lot => new
                    {
                        id = lot.LotId,
                        name = lot.LotName,
                        rates = lot.CompanyRateIds.Select(state.FindRate).Where(r => r != null).Select(rate => new
                        {
                            id = rate.Id,
                            name = rate.Name,
                            tAndCId = rate.TAndCId,
                            applicationFormId = rate.ApplicationFormId,
                            chargeTiers = Tiers(rate),
                            floors = Floors(state, lot)
                        }).ToList()
                    }).ToList()
                }).ToList()
            }).ToList()
        };
    }

    /// <summary>
    /// One row of the user's applications, with the flags that decide its detail page's buttons.
    /// </summary>
    internal static object ApplicationData(State state, PassApproval approval)
    {
        var rate = state.FindRate(approval.RateId);
        var invoice = state.PassInvoices.FirstOrDefault(i => i.Id == approval.InvoiceId);
        var passes = state.HeldPasses.Where(p => p.ApprovalId == approval.Id).ToList();
        var location = state.LocationOfLot(approval.LotId);
        var lot = state.FindPassLot(approval.LotId);
        var group = approval.UserGroupId == null ? null : state.FindUserGroup(approval.UserGroupId.Value);
        var buttons = SeasonPassRules.Buttons(approval, rate, invoice, passes);
        var single = passes.Count == 1 ? passes[0] : null;
        return new
        {
            id = approval.Id,
            locationName = location?.LocationName,
            buildingName = location?.BuildingName,
            floorName = lot?.Floors.FirstOrDefault(f => f.Id == approval.FloorId)?.Name,
            parkingLotName = lot?.LotName,
            purchaseQuantity = approval.Quantity,
            approvalType = approval.ApprovalType,
            seasonPassName = rate?.Name,
            companyName = group?.Name,
            maxPurchaseCount = group?.AvailablePass ?? 0,
            approvalStatus = approval.Status,
            usedSeasonPassStatus = single?.Status ?? -1,
            invoiceId = approval.InvoiceId,
            isAdmin = group != null && group.AdminUserIds.Contains(approval.UserId) ? 1 : 0,
            useSeasonPassId = single?.Id ?? 0,
            activePassCount = passes.Count(p => p.Status == 1),
            pendingTerminateCount = passes.Count(p => p.Status == 5),
            accessCardNumber = single?.AccessCardNumber,
            isAllowReportLossCard = buttons.ReportLostCard,
            isAllowManageSeasonPass = buttons.Manage,
            isAllowTerminateLossCard = buttons.Terminate,
            isUseApprovalStatus = true,
            isShowManageButton = buttons.ShowManage,
            isShowInvoiceButton = buttons.ShowInvoice,
            isShowPayButton = buttons.ShowPay,
            isPublicPass = approval.UserGroupId == null,
            lastUpdate = Api.ServerTime(approval.UpdatedUtc),
            updateBy = approval.UpdatedBy,
            rejectReason = approval.RejectReason,
            responseDate = Api.ServerTime(approval.UpdatedUtc),
            responseBy = approval.UpdatedBy,
            isAllowOnlinePayment = true,
            parkingBayName = single?.ParkingBayName,
            seasonPassPaymentOption = rate?.PaymentOption ?? 1,
            isZeroFee = invoice != null && invoice.Total == 0
        };
    }
}
