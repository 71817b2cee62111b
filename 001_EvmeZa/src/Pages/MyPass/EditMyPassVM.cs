/*
 * Backs editing of a pass. setupData turns passData into the plate list, splits the stored phone
 * number into a country entry and a local number, and loads the user's vehicles. addPlateNo and
 * deletePlateNo change carPlateList, with each addition gated by CheckDuplicatePlateNumber, and
 * CheckDuplicateCardNo checks a new access card number with the server. UpdatePass then sends the
 * phone number, card number and remaining plates as one update request. passData must be set
 * before the setup, check and update methods run, since they dereference it directly, and
 * IsRefreshing is raised around the checks and the initial load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace EvmeZa.Pages.MyPass
{
    public class EditMyPassVM: ObservableObject
    {
        MyPassData _passData;
        public MyPassData passData { 
            get { return _passData; }
            set => SetProperty(ref _passData, value); 
        }

        /// <summary>
        /// Takes the value held by CommonService.countryData during setupPhoneNoCountryData and is
        /// read for its phone list and default entry.
        /// </summary>
        public CountryListObj countryData;
        /// <summary>
        /// Stays null until LoadIndividualPassCarPlate succeeds, and is replaced, not merged, on
        /// each successful load.
        /// </summary>
        public List<VehicleData> vehicleList;

        string _phoneNumber;
        public string phoneNumber { 
            get { return _phoneNumber; } 
            set => SetProperty(ref _phoneNumber, value); 
        }

        /// <summary>
        /// Starts empty, so when passData has no plates and editing is allowed, the view gets an
        /// empty list rather than null.
        /// </summary>
        ObservableRangeCollection<EditCarPlateModel> _carPlateList = new ObservableRangeCollection<EditCarPlateModel>();
        public ObservableRangeCollection<EditCarPlateModel> carPlateList
        {
            get { return _carPlateList; }
            set => SetProperty(ref _carPlateList, value);
        }


        bool _IsRefreshing;
        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set => SetProperty(ref _IsRefreshing, value);
        }

        /// <summary>
        /// Country entry whose code matched the stored phone number, or the default entry when the
        /// pass has no user; left unset when the country list is empty.
        /// </summary>
        public Item sCountry;

        /// <summary>
        /// Plates are built synchronously before IsRefreshing goes up, so the list is ready before
        /// the awaited country and vehicle loads; IsRefreshing drops only after both finish.
        /// </summary>
        public async Task setupData()
        {
            
            setupEditVehicleNoData();
            IsRefreshing = true;
            await setupPhoneNoCountryData();
            await LoadIndividualPassCarPlate();
            IsRefreshing = false;
        }

        async Task setupPhoneNoCountryData()
        {
            if (CommonService.countryData == null)
            {
                countryData = await CommonService.GetCountryObj();
            }
            countryData = CommonService.countryData;

            // With an empty phone list, neither phoneNumber nor sCountry is touched.
            if (countryData.CountryPhoneList.Count > 0)
            {
                if (passData.usedBy != null)
                {
                    var phoneNo = passData.usedBy?.phoneNumber;
                    if (!string.IsNullOrEmpty(phoneNo))
                    {
                        foreach (var item in CommonService.countryData.CountryPhoneList)
                        {
                            // Each key loses its first character before matching, and the loop
                            // does not break, so when several codes prefix the number, the last
                            // match in list order sets phoneNumber and sCountry; a key whose
                            // remainder is 66 matches any number that begins with 66.
                            var countryCode = item.itemKey.Substring(1);
                            if (phoneNo.StartsWith(countryCode))
                            {
                                var result = CommonService.ReplaceFirst(phoneNo, countryCode, "");
                                phoneNumber = result;
                                sCountry = item;
                            }
                        }
                    }
                }
                else
                {
                    sCountry = countryData.DefaultCountryPhone;
                }
            }
        }
        void setupEditVehicleNoData()
        {

            // Rows get ids 0, 1, 2 and so on in the order of passData.vehicleNos, and every row
            // shares the pass-level edit permission.
            if (passData.vehicleNos != null && passData.vehicleNos.Count > 0)
            {
                int index = 0;
                List<EditCarPlateModel> list = new List<EditCarPlateModel>();
                foreach (var item in passData.vehicleNos)
                {

                    EditCarPlateModel model = new EditCarPlateModel
                    {
                        id = index++,
                        plateNo = item,
                        DeletePlateNoCommand = new Command(deletePlateNo),
                        isAllowEdit = passData.isAllowUpdateSeasonPassInfo
                    };
                    list.Add(model);
                }
                carPlateList = new ObservableRangeCollection<EditCarPlateModel>(list);
            }
            else
            {
                // A read-only pass with no plates gets one placeholder row with the text "no data
                // -"; UpdatePass recognises that row by its text and by isAllowEdit being false,
                // and leaves it out of the request.
                if (!passData.isAllowUpdateSeasonPassInfo)
                {
                    ObservableRangeCollection<EditCarPlateModel> carPlates = new ObservableRangeCollection<EditCarPlateModel>();
                    carPlates.Add(new EditCarPlateModel
                    {
                        id = 0,
                        plateNo = "no data -",
                        DeletePlateNoCommand = new Command(deletePlateNo),
                        isAllowEdit = false
                    });
                    carPlateList = carPlates;
                }

            }
            
        }

        void deletePlateNo(object param)
        {

            // The command parameter is the row itself, and anything else is ignored; the ids of
            // the remaining rows are not renumbered.
            if (param is EditCarPlateModel model)
            {
                carPlateList.Remove(model);
            }
           
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. The row is added only after the
        /// duplicate check says yes, and its id is the list count at that moment, for example 3
        /// when three rows remain.
        /// </summary>
        public async void addPlateNo(string carPlate)
        {
            var checkDuplicateResult = await CheckDuplicatePlateNumber(carPlate);
            if (checkDuplicateResult)
            {
                carPlateList.Add(new EditCarPlateModel
                {
                    id = carPlateList.Count,
                    plateNo = carPlate,
                    DeletePlateNoCommand = new Command(deletePlateNo),
                    isAllowEdit = passData.isAllowUpdateSeasonPassInfo
                });
            }
   
        }

        public async Task LoadIndividualPassCarPlate()
        {
            // Only individual passes with a known user fetch vehicles; {id} in the URL template
            // becomes the user's id.
            if (passData.IsIndividualPass && passData.usedBy != null)
            {
                //get available vehicle No list for corresponding Season Pass User 
                string url = TTHttpURL.urlGetUserVehicle.Replace("{id}", $"{passData.usedBy.id}");
                var response = await TTHttp.Instance.GET(url, isNeedSetHeaderUserToken: true);
                // A failed response or a parse error leaves vehicleList as it was, and the
                // exception is only written to the console.
                if (response.IsSuccess && response.Code == 0)
                {
                    try
                    {
                        var data = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<VehicleData>>(response.JsonData.ToString());
                        vehicleList = new List<VehicleData>(data);

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }


        /// <summary>
        /// True means the card number may be used. Empty input and the pass's own current number,
        /// compared without regard to case, both pass without a server call.
        /// </summary>
        public async Task<bool> CheckDuplicateCardNo(string cardNo)
        {
            if (string.IsNullOrEmpty(cardNo))
                return true;

            if (passData.accessCardNumber != null && string.Compare(passData.accessCardNumber, cardNo, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                //edit the pass number is same as original pass number
                return true;
            }

            // Otherwise one entry with id 0 is sent for the pass's building and parking lot; only
            // a success with Code 0 returns true, and any other result returns false without a
            // message.
            IsRefreshing = true;
            CheckDuplicateCardNoRequestModel requestData = new CheckDuplicateCardNoRequestModel
            {
                buildingId = passData.buildingId,
                parkingLotId = passData.parkingLotId,
                seasonPassCardNos = new List<SeasonPassCardNo>()
                {
                    new SeasonPassCardNo
                    {
                        id = 0,
                        cardNo = cardNo
                    }
                }
            };

            var contentRequest = CommonService.SerializeDict(requestData);
            var response = await TTHttp.Instance.POST(TTHttpURL.urlCheckDuplicateCardNumber, true, contentRequest);
            IsRefreshing = false;
            if (response.IsSuccess && response.Code == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True means the plate may be added. A case-insensitive match already in carPlateList
        /// rejects it, while a match among the pass's original plates accepts it without a server
        /// call, so a deleted original plate can be added again.
        /// </summary>
        async Task<bool> CheckDuplicatePlateNumber(string vehicleNo)
        {
            if (carPlateList.Any(x => string.Compare(x.plateNo, vehicleNo, StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                //new edit vehicle have duplicate with new edit vehicle pass
                return false;
            }
            
            if (passData.vehicleNos != null && passData.vehicleNos.Any(x => string.Compare(x, vehicleNo, StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                //edit the vehicle is same as original vehicle
                return true;
            }

            // The request carries the single plate and the pass's parking lot, with seasonPassId
            // sent as 0.
            var requestObject = new CheckDuplicatePlateCarObj
            {
                vehicleNos = new List<string>() { vehicleNo },
                parkingLotId = passData.parkingLotId,
                seasonPassId = 0
            };
            IsRefreshing = true;

            var contentRequest = Newtonsoft.Json.JsonConvert.SerializeObject(requestObject);
            // ConfigureAwait(false) lets the code after this run off the UI thread, which is why
            // the alerts below are posted through BeginInvokeOnMainThread.
            var response = await TTHttp.Instance.POST(TTHttpURL.urlCheckDuplicateVehicle, true, contentRequest).ConfigureAwait(false);
            IsRefreshing = false;
            if (response != null)
            {
                // A boolean payload is returned as the verdict; any other payload, or a null
                // response, shows the duplicate plate alert and returns false.
                if (response.JsonData is bool) return (bool)response.JsonData;
                else
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("duplicate_car_plate"), TTAlertType.Alert);
                    });
                    return false;
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("duplicate_car_plate"), TTAlertType.Alert);
                });
                return false;
            }

        }


        /// <summary>
        /// A pass with an existing user keeps that user's id and name alongside the new phone
        /// number; without a user, only the phone number is sent.
        /// </summary>
        public async Task<bool> UpdatePass(string phoneNo, string accessCardNo)
        {
            UsedBy usedBy = null;
            var vehicleNoList = new List<string>();

            if (passData.usedBy != null)
            {
                usedBy = new UsedBy
                {
                    id = passData.usedBy.id,
                    name = passData.usedBy.name,
                    phoneNumber = phoneNo
                };
            }
            else
                usedBy = new UsedBy
                {
                    phoneNumber = phoneNo
                };
            
            // Plates go in list order, and rows removed through deletePlateNo are absent, so the
            // request carries only the rows still in carPlateList.
            if (carPlateList != null && carPlateList.Count > 0)
            {
                foreach (var item in carPlateList)
                {
                    if (!item.isAllowEdit && item.plateNo == "no data -")
                        continue;
                    vehicleNoList.Add(item.plateNo);
                }
            }

            var newValue = new MyPassNewValue
            {
                accessCardNumber = accessCardNo,
                usedBy = usedBy,
                vehicleNos = vehicleNoList
            };

            // The single update is wrapped in a list before it is serialized.
            var requestObject = new List<UpdatePassRequestModel>()
            {
                new UpdatePassRequestModel()
                {
                    id = passData.seasonPassId, //could be esspass or season pass id
                    floorId = passData.floorId,
                    userGroupId = passData.userGroupId,
                    newValues = newValue
                }
            };

            var contentRequest = Newtonsoft.Json.JsonConvert.SerializeObject(requestObject);
            var response = await TTHttp.Instance.POST(TTHttpURL.urlUpdateManagePass, true, contentRequest).ConfigureAwait(false);

            Console.WriteLine(response.JsonData);
            // Success needs both IsSuccess and Code 0; otherwise the server's message is shown on
            // the UI thread and false is returned.
            if (response.IsSuccess && response.Code == 0) return true;
            else 
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), response.Message, TTAlertType.Alert);
                });
                return false; 

            }
        }


    }

}
