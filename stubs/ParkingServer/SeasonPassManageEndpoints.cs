// Stand-in for the app's backend: held season passes. An application's detail, its payment data
// (the gateway stand-in's page), reporting a lost card (a fee invoice; the pass waits for a new
// card), terminating passes (valid to the end of their current cycle), the users of a group's
// passes, the user's own passes, their vehicles, the card and plate checks and pass updates, and
// the invoice as a PDF made from the invoice's data.
using System.Globalization;
using System.Text.Json.Nodes;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ParkingServer;

public static class SeasonPassManageEndpoints
{
    public static void Map(WebApplication app, State state)
    {
        app.MapGet("/api/seasonpass/get-manage-season-pass-info/{approvalId:int}", (HttpRequest request, int approvalId) => SeasonPassEndpoints.WithUser(request, state, user =>
        {
            var approval = state.PassApprovals.FirstOrDefault(a => a.Id == approvalId && a.UserId == user.Id);
            return approval == null ? Api.Fail(ResultCode.NoRecordFound, "No such application") : Api.Ok(Detail(state, approval));
        }));

        app.MapPost("/api/purchase/get-invoice-payment-data/{invoiceId:int}", (HttpRequest request, int invoiceId) => SeasonPassEndpoints.WithUser(request, state, user =>
        {
            var invoice = state.PassInvoices.FirstOrDefault(i => i.Id == invoiceId && i.UserId == user.Id);
            if (invoice == null)
                return Api.Fail(ResultCode.NoRecordFound, "No such invoice");
            if (invoice.Status != SeasonPassRules.Unpaid)
                return Api.Fail(ResultCode.InvalidRequest, "Invoice is not awaiting payment");
            return Api.Ok(SeasonPassEndpoints.PaymentData(request, invoice));
        }));

        app.MapPost("/api/season-pass-manage/lost-card-penalty", async (HttpRequest request) =>
        {
            var body = await SeasonPassEndpoints.ReadJson(request);
            return SeasonPassEndpoints.WithUser(request, state, user =>
            {
                // The pass page names the application; My Pass names only the pass.
                var pass = state.HeldPasses.FirstOrDefault(p => p.Id == SeasonPassEndpoints.ToInt(body?["seasonPassId"]) && (p.OwnerUserId == user.Id || p.UsedById == user.Id));
                var approval = pass == null ? null : state.PassApprovals.First(a => a.Id == pass.ApprovalId);
                int approvalId = SeasonPassEndpoints.ToInt(body?["approvalId"]);
                if (approvalId != 0 && approval?.Id != approvalId)
                    pass = null;
                var rate = approval == null ? null : state.FindRate(approval.RateId);
                if (pass == null || pass.Status != 1 || rate.LostPassSettingId == 0)
                    return Api.Fail(ResultCode.InvalidRequest, "The pass can't be reported lost");

                var fee = new PassPrice { Quantity = 1, Cycles = 1, UnitPrice = rate.LostPassCompound, ContractFee = rate.LostPassCompound,
                    TotalBeforeTax = rate.LostPassCompound, TotalAfterTax = rate.LostPassCompound };
                var invoice = SeasonPassEndpoints.NewInvoice(state, user.Id, approval.Id, 2, fee);
                invoice.SeasonPassId = pass.Id;
                pass.Status = SeasonPassRules.PendingChangeCard;
                if (invoice.Total == 0)
                    SeasonPassEndpoints.Paid(state, invoice);
                return Api.Ok(SeasonPassEndpoints.PaymentData(request, invoice));
            });
        });

        app.MapPut("/api/v2/seasonpass/request-terminate-pass", async (HttpRequest request) =>
        {
            var body = await SeasonPassEndpoints.ReadJson(request);
            return SeasonPassEndpoints.WithUser(request, state, user =>
            {
                var ids = (body?["ids"] as JsonArray)?.Select(SeasonPassEndpoints.ToInt).ToList() ?? new List<int>();
                var passes = state.HeldPasses.Where(p => ids.Contains(p.Id) && p.OwnerUserId == user.Id).ToList();
                if (passes.Count == 0 || passes.Count != ids.Distinct().Count() || passes.Any(p => p.Status != 1))
                    return Api.Fail(ResultCode.InvalidRequest, "Only active passes of yours can be terminated");

                var today = DateTime.UtcNow.Date;
                foreach (var pass in passes)
                {
                    var approval = state.PassApprovals.First(a => a.Id == pass.ApprovalId);
                    pass.Status = SeasonPassRules.PendingTerminate;
                    pass.EndDate = SeasonPassRules.TerminationExpiry(pass, state.FindRate(approval.RateId).ContractCycle, today);
                    pass.TerminateReasonOption = SeasonPassEndpoints.ToInt(body?["terminateReasonOption"]);
                    pass.TerminateReason = body?["terminateReason"]?.ToString();
                }
                foreach (var approval in state.PassApprovals.Where(a => passes.Any(p => p.ApprovalId == a.Id)))
                {
                    bool all = state.HeldPasses.Where(p => p.ApprovalId == approval.Id).All(p => p.Status == SeasonPassRules.PendingTerminate || p.Status == 0);
                    approval.Status = all ? SeasonPassRules.PendingTerminate : SeasonPassRules.PartialTerminated;
                    approval.UpdatedUtc = DateTime.UtcNow;
                }
                return Api.Ok(passes.Select(p => new { id = p.Id, expiryDate = Api.ServerTime(p.EndDate) }).ToList());
            });
        });

        app.MapGet("/api/seasonpass/manage-pass/{approvalId:int}", (HttpRequest request, int approvalId) => SeasonPassEndpoints.WithUser(request, state, user =>
        {
            var approval = state.PassApprovals.FirstOrDefault(a => a.Id == approvalId && a.UserId == user.Id);
            return approval == null ? Api.Fail(ResultCode.NoRecordFound, "No such application") : Api.Ok(GroupPass(state, approval));
        }));

        app.MapPut("/api/seasonpass/manage-pass/{approvalId:int}", async (HttpRequest request, int approvalId) =>
        {
            var body = await SeasonPassEndpoints.ReadJson(request);
            return SeasonPassEndpoints.WithUser(request, state, user =>
            {
                var approval = state.PassApprovals.FirstOrDefault(a => a.Id == approvalId && a.UserId == user.Id);
                if (approval == null)
                    return Api.Fail(ResultCode.NoRecordFound, "No such application");
                foreach (var sent in body?["seasonPasses"]?.AsArray() ?? new JsonArray())
                {
                    var pass = state.HeldPasses.FirstOrDefault(p => p.Id == SeasonPassEndpoints.ToInt(sent?["seasonPassId"]) && p.ApprovalId == approval.Id);
                    if (pass == null)
                        continue;
                    string phone = sent["usedByPhone"]?.ToString();
                    AssignUser(state, pass, string.IsNullOrWhiteSpace(phone) ? null : phone.Trim().TrimStart('+'), sent["usedByName"]?.ToString());
                }
                approval.UpdatedUtc = DateTime.UtcNow;
                return Api.Ok();
            });
        });

        app.MapGet("/api/season-pass-manage/listing", (HttpRequest request) => SeasonPassEndpoints.WithUser(request, state, user =>
        {
            var passes = state.HeldPasses
                .Where(p => (p.OwnerUserId == user.Id || p.UsedById == user.Id) && p.Status != 0 && p.Status != SeasonPassRules.Rejected)
                .Select(p => (Pass: p, Approval: state.PassApprovals.First(a => a.Id == p.ApprovalId)))
                .OrderBy(x => x.Approval.UserGroupId ?? 0).ThenBy(x => x.Pass.Id)
                .Select(x => MyPass(state, x.Pass, x.Approval, user))
                .ToList();
            return passes.Count == 0 ? Api.Fail(ResultCode.NoRecordFound, "No passes") : Api.Ok(passes);
        }));

        app.MapGet("/api/season-pass-manage/get-user-vehicles/{id:int}", (HttpRequest request, int id) => SeasonPassEndpoints.WithUser(request, state, user =>
        {
            bool related = id == user.Id || state.HeldPasses.Any(p => p.UsedById == id && p.OwnerUserId == user.Id);
            var holder = state.Users.FirstOrDefault(u => u.Id == id);
            if (!related || holder == null)
                return Api.Fail(ResultCode.NoRecordFound, "No such user");
            return Api.Ok(holder.Vehicles.Select(v => new { id = v.Id, description = v.Description, registrationNumber = v.RegistrationNumber, type = v.Type }).ToList());
        }));

        app.MapPost("/api/season-pass-manage/check-duplicate-card-number", async (HttpRequest request) =>
        {
            var body = await SeasonPassEndpoints.ReadJson(request);
            return SeasonPassEndpoints.WithUser(request, state, user =>
            {
                int buildingId = SeasonPassEndpoints.ToInt(body?["buildingId"]);
                foreach (var card in body?["seasonPassCardNos"]?.AsArray() ?? new JsonArray())
                {
                    string number = card?["cardNo"]?.ToString()?.Trim();
                    int passId = SeasonPassEndpoints.ToInt(card?["id"]);
                    if (IsCardHeld(state, buildingId, number, passId))
                        return Api.Fail(ResultCode.RecordExist, "Card number in use");
                }
                return Api.Ok(true);
            });
        });

        app.MapPost("/api/season-pass-manage/update", async (HttpRequest request) =>
        {
            var body = await SeasonPassEndpoints.ReadJson(request);
            return SeasonPassEndpoints.WithUser(request, state, user =>
            {
                var updates = body as JsonArray ?? new JsonArray();
                foreach (var update in updates)
                {
                    var pass = state.HeldPasses.FirstOrDefault(p => p.Id == SeasonPassEndpoints.ToInt(update?["id"]));
                    if (pass == null || pass.OwnerUserId != user.Id && pass.UsedById != user.Id)
                        return Api.Fail(ResultCode.NoRecordFound, "No such pass");
                    var values = update["newValues"];
                    string card = values?["accessCardNumber"]?.ToString()?.Trim();
                    var plates = values?["vehicleNos"]?.AsArray().Select(v => v?.ToString()).Where(v => !string.IsNullOrWhiteSpace(v)).ToList() ?? new List<string>();
                    if (!string.IsNullOrEmpty(card) && IsCardHeld(state, pass.BuildingId, card, pass.Id))
                        return Api.Fail(ResultCode.RecordExist, "Card number in use");
                    if (SeasonPassEndpoints.IsPlateHeld(state, pass.LotId, plates, pass.Id))
                        return Api.Fail(ResultCode.RecordExist, "Car plate held by another pass");

                    pass.AccessCardNumber = string.IsNullOrEmpty(card) ? pass.AccessCardNumber : card;
                    pass.VehicleNos = plates;
                    string phone = values?["usedBy"]?["phoneNumber"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(phone))
                        AssignUser(state, pass, phone.Trim().TrimStart('+'), values["usedBy"]?["name"]?.ToString());
                }
                return Api.Ok(true);
            });
        });
    }

    /// <summary>
    /// A card number is held when a pass of the building that still takes a bay (other than
    /// exceptPassId) carries it.
    /// </summary>
    static bool IsCardHeld(State state, int buildingId, string number, int exceptPassId) =>
        !string.IsNullOrEmpty(number) && state.HeldPasses.Any(p => p.BuildingId == buildingId && p.Id != exceptPassId && p.HoldsBay
            && string.Equals(p.AccessCardNumber, number, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Gives a pass to the user with this phone number (or, with none, frees it). The holder's name
    /// is the registered user's; a number no user has keeps the sent name only while it is the
    /// pass's number already.
    /// </summary>
    static void AssignUser(State state, HeldPass pass, string phone, string name)
    {
        var holder = phone == null ? null : state.Users.FirstOrDefault(u => u.Username == phone);
        pass.UsedByName = phone == null ? null : holder?.FullName ?? (phone == pass.UsedByPhone ? name : null);
        pass.UsedByPhone = phone;
        pass.UsedById = holder?.Id;
    }

    static object Detail(State state, PassApproval approval)
    {
        var rate = state.FindRate(approval.RateId);
        var invoice = state.PassInvoices.FirstOrDefault(i => i.Id == approval.InvoiceId);
        var location = state.LocationOfLot(approval.LotId);
        var lot = state.FindPassLot(approval.LotId);
        var group = approval.UserGroupId == null ? null : state.FindUserGroup(approval.UserGroupId.Value);
        var passes = state.HeldPasses.Where(p => p.ApprovalId == approval.Id).ToList();
        var first = passes.FirstOrDefault(p => p.Status == SeasonPassRules.PendingTerminate) ?? passes.FirstOrDefault(p => p.Status == 1);
        DateTime? expiry = first == null ? null
            : first.Status == SeasonPassRules.PendingTerminate ? first.EndDate
            : SeasonPassRules.TerminationExpiry(first, rate.ContractCycle, DateTime.UtcNow.Date);
        var price = invoice?.Price ?? new PassPrice { Quantity = approval.Quantity, Cycles = approval.Cycles };
        return new
        {
            approvalDetails = new
            {
                effectiveDate = passes.Count == 0 ? null : Api.ServerTime(passes.Min(p => p.StartDate)),
                lastUpdate = Api.ServerTime(approval.UpdatedUtc),
                parkingRateName = rate?.Name,
                status = approval.Status
            },
            currencySymbol = state.CurrencySymbol,
            seasonPassDetails = new
            {
                isIndividual = approval.IsIndividual,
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
                expiryDate = expiry,
                issueDate = passes.Count == 0 ? (DateTime?)null : passes.Min(p => p.StartDate),
                isShow = true
            },
            parkingDetails = SeasonPassEndpoints.ParkingDetails(state, location, lot, approval.FloorId, group),
            paymentDetails = SeasonPassEndpoints.PaymentDetails(rate, price),
            userGroupSetting = group == null ? null : new
            {
                id = group.Id,
                companyId = group.CompanyId,
                userGroupId = group.Id,
                advancedPaymentCycle = approval.Cycles,
                status = group.Status,
                expiryDate = group.SettingExpiry
            },
            isAllowExportInvoiceReceipt = invoice != null
        };
    }

    static object GroupPass(State state, PassApproval approval)
    {
        var location = state.LocationOfLot(approval.LotId);
        return new
        {
            approvalId = approval.Id,
            companyId = location.CompanyId,
            userGroupId = approval.UserGroupId ?? 0,
            locationId = location.LocationId,
            buildingId = location.BuildingId,
            floorId = approval.FloorId,
            lotId = approval.LotId,
            seasonPasses = state.HeldPasses.Where(p => p.ApprovalId == approval.Id).OrderBy(p => p.Id).Select(p => new
            {
                seasonPassId = p.Id,
                startDate = Api.ServerTime(p.StartDate),
                endDate = Api.ServerTime(p.EndDate),
                status = p.Status,
                usedBy = p.UsedById,
                usedByApprovalId = p.UsedById == null ? (int?)null : approval.Id,
                usedByName = p.UsedByName,
                usedByPhone = p.UsedByPhone,
                parkingBayName = p.ParkingBayName,
                accessCardNumber = p.AccessCardNumber
            }).ToList()
        };
    }

    /// <summary>
    /// One of the user's passes. The owner of a group's passes may edit every field; the user a
    /// pass is given to may edit its card and plates but not who holds it.
    /// </summary>
    static object MyPass(State state, HeldPass pass, PassApproval approval, User user)
    {
        var rate = state.FindRate(approval.RateId);
        var location = state.LocationOfLot(pass.LotId);
        var group = approval.UserGroupId == null ? null : state.FindUserGroup(approval.UserGroupId.Value);
        bool editable = pass.Status == 1;
        bool isOwner = pass.OwnerUserId == user.Id;
        return new
        {
            seasonPassId = pass.Id,
            userGroupId = approval.UserGroupId,
            userGroupName = group?.Name,
            buildingId = pass.BuildingId,
            buildingName = location?.BuildingName,
            parkingLotId = pass.LotId,
            floorId = pass.FloorId,
            parkingRateName = rate?.Name,
            parkingBayName = pass.ParkingBayName,
            accessCardNumber = pass.AccessCardNumber,
            vehicleNos = pass.VehicleNos,
            usedBy = pass.UsedByPhone == null ? null : new { id = pass.UsedById, name = pass.UsedByName, phoneNumber = pass.UsedByPhone },
            status = pass.Status,
            issueDate = Api.ServerTime(pass.StartDate),
            expiryDate = Api.ServerTime(pass.EndDate),
            toleranceDate = Api.ServerTime(pass.EndDate.AddDays(7)),
            isAllowEdit = editable,
            isAllowUpdatePhoneNumber = editable && isOwner && approval.UserGroupId != null && !approval.IsIndividual,
            isAllowUpdateSeasonPassInfo = editable,
            isAllowReportLossCard = editable && rate != null && rate.LostPassSettingId != 0,
            editProhibitionReason = editable ? null : "The pass is not active",
            IsIndividualPass = approval.IsIndividual || approval.UserGroupId == null
        };
    }

    /// <summary>
    /// The invoices as one PDF, a page each: the operator, the buyer, the pass and its charges.
    /// </summary>
    internal static byte[] InvoicePdf(State state, List<PassInvoice> invoices)
    {
        using var output = new MemoryStream();
        var document = new Document(PageSize.A4, 48, 48, 48, 48);
        PdfWriter.GetInstance(document, output);
        document.Open();
        var title = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16);
        var text = FontFactory.GetFont(FontFactory.HELVETICA, 11);
        bool firstPage = true;
        foreach (var invoice in invoices)
        {
            if (!firstPage)
                document.NewPage();
            firstPage = false;
            var approval = state.PassApprovals.First(a => a.Id == invoice.ApprovalId);
            var rate = state.FindRate(approval.RateId);
            var location = state.LocationOfLot(approval.LotId);
            var buyer = state.Users.First(u => u.Id == invoice.UserId);
            string status = invoice.Status switch { 1 => "Paid", 2 => "Payment pending verification", 3 => "Cancelled", _ => "Unpaid" };

            document.Add(new Paragraph("Invoice " + invoice.InvoiceNo, title));
            document.Add(new Paragraph(state.PassOperators.FirstOrDefault(o => o.Id == rate.CompanyId)?.Name, text));
            document.Add(new Paragraph("Date: " + invoice.CreatedUtc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "    Status: " + status, text));
            document.Add(new Paragraph("Bill to: " + (approval.Name ?? buyer.FullName) + (string.IsNullOrEmpty(approval.Address) ? "" : ", " + approval.Address), text));
            document.Add(new Paragraph(" ", text));
            document.Add(new Paragraph((invoice.InvoiceType == 2 ? "Lost pass fee - " : "") + rate.Name + " at " + location.BuildingName, text));

            var table = new PdfPTable(2) { WidthPercentage = 100 };
            var p = invoice.Price;
            void Row(string label, double amount)
            {
                table.AddCell(new Phrase(label, text));
                table.AddCell(new PdfPCell(new Phrase(state.CurrencySymbol + " " + amount.ToString("0.00", CultureInfo.InvariantCulture), text)) { HorizontalAlignment = Element.ALIGN_RIGHT });
            }
            Row("Contract fee (" + p.Quantity + " x " + p.UnitPrice.ToString("0.00", CultureInfo.InvariantCulture) + ")", p.ContractFee);
            if (p.AdvancedContractFee > 0)
                Row("Advance contract fee (" + (p.Cycles - 1) + " cycles)", p.AdvancedContractFee);
            if (p.SeasonCardFee > 0)
                Row("Season card fee", p.SeasonCardFee);
            if (p.AdminFee > 0)
                Row("Admin fee", p.AdminFee);
            if (p.Deposit > 0)
                Row("Deposit", p.Deposit);
            Row("Tax", p.Tax);
            Row("Total", p.TotalAfterTax);
            document.Add(table);
        }
        document.Close();
        return output.ToArray();
    }
}
