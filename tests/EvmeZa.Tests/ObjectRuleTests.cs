/*
 * Checks the display and rule logic of plain model objects without any server. Covered are pass
 * status text and colour, placeholders for empty pass fields, exit grace time, Bluetooth gate
 * detection, card masking and type names, vehicle edit tracking, range notifications of the
 * observable collection, history edit mode and penalty formatting. Each test builds its objects in
 * memory and, where a derived value is asserted, calls the method that fills it in first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using Xunit;

namespace EvmeZa.Tests
{
    public class ObjectRuleTests
    {
        [Fact]
        public void Pass_status_gives_its_text_and_colour()
        {
            // Each row pairs a status code with the text and colour ProcessStatus must give it.
            // Rejected and expired share the rejected colour.
            var expected = new (int status, string text, Xamarin.Forms.Color color)[]
            {
                (1, "Active", ColorExt.AppApprovedColor),
                (2, "Pending Approval", ColorExt.AlertButton_Orange),
                (3, "Rejected", ColorExt.AppRejectedColor),
                (6, "Expired", ColorExt.AppRejectedColor),
                (0, "Inactive", ColorExt.AlertButton_Gray),
            };
            foreach (var (status, text, color) in expected)
            {
                var pass = new MyPassData { status = status };
                // ProcessStatus has to run before the status text and colour are read, since it is
                // what fills them in.
                pass.ProcessStatus();
                Assert.Equal(text, pass.statusText);
                Assert.Equal(color, pass.statusColor);
            }
        }

        [Fact]
        public void Pass_without_values_shows_dashes_or_nothing()
        {
            // Empty values split into two groups. Some display fields become null so their rows
            // can be hidden; the others show "-".
            var pass = new MyPassData { status = 1, userGroupName = "", vehicleNos = new List<string>() };
            pass.ProcessStatus();
            Assert.Equal("Public Pass", pass.displayType);
            Assert.Null(pass.displayUserGroupName);
            Assert.Null(pass.displayParkingBayName);
            Assert.Null(pass.displayUsedBy);
            Assert.Null(pass.displayToleranceDate);
            Assert.Equal("-", pass.displayIssueDate);
            Assert.Equal("-", pass.displayExpiryDate);
            Assert.Equal("-", pass.displayCardNumber);
            Assert.Equal("-", pass.displayMobileNo);
            Assert.Equal("-", pass.displayVehicleNos);

            // No status is set here, so it stays at its default of 0. An individual pass displays
            // as such regardless of user group.
            var full = new MyPassData
            {
                userGroupId = 3, IsIndividualPass = true, accessCardNumber = "0042",
                usedBy = new UsedBy { name = "Aina", phoneNumber = "60123456789" },
                vehicleNos = new List<string> { "WXY1234", "VBN3344" },
            };
            full.ProcessStatus();
            Assert.Equal("Individual Pass", full.displayType);
            Assert.Equal("0042", full.displayCardNumber);
            // The mobile number is shown with a "+" before it, and the vehicle numbers are joined
            // with a comma and a space.
            Assert.Equal("+60123456789", full.displayMobileNo);
            Assert.Equal("WXY1234, VBN3344", full.displayVehicleNos);
        }

        [Fact]
        public void Edit_prohibition_reason_is_the_servers_or_else_the_status()
        {
            // A reason from the server wins over the status. Without one, the status text is used,
            // so status 6 gives "Expired".
            Assert.Equal("Card lost", new MyPassData { status = 1, editProhibitionReason = "Card lost" }.getEditProhibitionReasonString());
            Assert.Equal("Expired", new MyPassData { status = 6 }.getEditProhibitionReasonString());
        }

        [Fact]
        public void Exit_time_out_is_the_grace_after_payment_15_minutes_by_default()
        {
            var parking = new UserParkingDataObj();
            // With no payment date there is no exit deadline, so the result is null.
            Assert.Null(parking.ExitTimeOutOn());

            parking.paymentDate = "2026-12-18T10:00:00";
            // With no grace period set, 15 minutes are added: 10:00 becomes 10:15. Setting 30
            // gives 10:30.
            Assert.Equal(new DateTime(2026, 12, 18, 10, 15, 0), parking.ExitTimeOutOn());
            parking.exitGracePeriod = 30;
            Assert.Equal(new DateTime(2026, 12, 18, 10, 30, 0), parking.ExitTimeOutOn());
        }

        [Fact]
        public void Bluetooth_gate_is_found_in_the_channel_or_a_nested_one()
        {
            // Builds a channel with one entrance or exit whose device has the given type. Type 0
            // counts as a Bluetooth gate and type 1 does not.
            ChannelObj Channel(int deviceType) => new ChannelObj
            {
                entranceExit = new List<EntranceExitObj> { new EntranceExitObj { device = new DeviceObj { deviceType = deviceType } } }
            };

            // With no channel there is no gate to find.
            Assert.False(new UserParkingDataObj().HasBLEGate);
            Assert.True(new UserParkingDataObj { channel = Channel(0) }.HasBLEGate);
            Assert.False(new UserParkingDataObj { channel = Channel(1) }.HasBLEGate);
            // The main channel has no Bluetooth gate, but the second nested channel does, so every
            // nested channel is searched.
            Assert.True(new UserParkingDataObj
            {
                channel = Channel(1),
                nestedParkingDetails = new NsParkingDetail { channel = new List<ChannelObj> { Channel(1), Channel(0) } }
            }.HasBLEGate);
        }

        [Fact]
        public void Season_pass_parking_is_rate_type_2()
        {
            Assert.True(new UserParkingDataObj { parkingRateType = 2 }.IsSeasonPassParking());
            Assert.False(new UserParkingDataObj { parkingRateType = 1 }.IsSeasonPassParking());
        }

        [Fact]
        public void Card_number_keeps_its_first_6_and_last_4_digits()
        {
            // A 16-digit number keeps 6 digits at the start and 4 at the end, so 6 stars fill the
            // middle.
            Assert.Equal("411111******1111", PaymentCard.MaskDigits("4111111111111111"));
            // A 10-digit number is returned unchanged, since the first 6 and last 4 digits already
            // cover it. Null stays null.
            Assert.Equal("1234567890", PaymentCard.MaskDigits("1234567890"));
            Assert.Null(PaymentCard.MaskDigits(null));
        }

        [Fact]
        public void Card_and_vehicle_types_have_names_and_unknown_gives_a_dash()
        {
            Assert.Equal("TnG", PaymentCard.GetCardType(1));
            Assert.Equal("Mastercard", PaymentCard.GetCardType(3));
            Assert.Equal("MyDEBIT", PaymentCard.GetCardType(4));
            // A type code with no name gives "-" for both cards and vehicles.
            Assert.Equal("-", PaymentCard.GetCardType(9));
            Assert.Equal("SUV", Vehicles.GetVehicleType(4));
            Assert.Equal("-", Vehicles.GetVehicleType(0));
        }

        [Fact]
        public void Vehicle_row_is_edited_when_a_set_field_changes_or_a_new_row_is_filled()
        {
            var loaded = new UserVehicleInfo { id = 5, registrationNumber = "WXY1234" };
            // Setting values in the initialiser does not count as an edit.
            Assert.False(loaded.isEdited);
            loaded.registrationNumber = "WXY1234";
            // Assigning the same value is not an edit; a different value is.
            Assert.False(loaded.isEdited);
            loaded.registrationNumber = "WXY1235";
            Assert.True(loaded.isEdited);

            // Id -1 marks a new row, and setting any field on it marks it edited.
            var added = new UserVehicleInfo { id = -1 };
            added.description = "Family car";
            Assert.True(added.isEdited);
        }

        [Fact]
        public void Range_calls_raise_one_change_notice_each()
        {
            var list = new RangeObservableCollection<int>();
            var notices = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => notices.Add(e.Action);

            // AddRange raises one Add notice for all four items. RemoveRange and ClearAndAddRange
            // each raise one Reset rather than one notice per item.
            list.AddRange(new[] { 1, 2, 3, 4 });
            list.RemoveRange(new[] { 1, 3 });
            list.ClearAndAddRange(new[] { 7, 8 });

            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset }, notices);
            Assert.Equal(new[] { 7, 8 }, list);
        }

        [Fact]
        public void Leaving_history_edit_mode_clears_the_ticks()
        {
            var model = new ParkingHistoryModel();
            model.ProcessParkingRecords(new List<ParkingRecordsReturnValue>
            {
                new ParkingRecordsReturnValue { id = 1, parkingRateType = 1 },
                new ParkingRecordsReturnValue { id = 2, parkingRateType = 1 },
            });
            model.TriggerEditMode(true);
            // Both records have rate type 1, so selecting all public records ticks both of them.
            model.SelectAllPublicRecords(true);
            Assert.True(model.IsAllPublicRecordSelected());

            // Turning edit mode off clears both the tick and the edit flag on every row.
            model.TriggerEditMode(false);
            Assert.All(model.historyObjects, x => Assert.False(x.isChecked || x.isEditMode));
        }

        [Fact]
        public void Penalty_shows_its_currency_and_two_decimals()
        {
            // The amount always has two decimals after the currency symbol and a space, so 12.5
            // shows as "RM 12.50".
            Assert.Equal("RM 12.50", new PenaltyUnpaidObj { currencySymbol = "RM", amount = 12.5 }.DisplayPenalty);
        }
    }
}
