/*
 * Backs the vehicle editing page. It copies the profile's vehicles into a bound list that ends
 * with an "ADD_ROW" entry, adds new rows just before that entry, removes rows by id, and records
 * which saved vehicles were deleted. New rows get negative ids (-1, -2, ...) so they never clash
 * with saved ids, which are positive. ValidateEditedData then marks empty fields and builds
 * EditedVehicleData for posting, with new rows sent as id 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using EvmeZa.Object;
using Xamarin.Forms;

namespace EvmeZa.Model.Profile
{
    public class VehicleInfoPageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void _OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        RangeObservableCollection<UserVehicleInfo> _VehicleData = new RangeObservableCollection<UserVehicleInfo>();
        public RangeObservableCollection<UserVehicleInfo> VehicleData
        {
            get
            {
                return _VehicleData;
            }
            set
            {
                _VehicleData = value;
                _OnPropertyChanged(nameof(VehicleData));
            }
        }
                
        public List<UserVehicleInfoPOSTObj> EditedVehicleData = new List<UserVehicleInfoPOSTObj>();
        /// <summary>
        /// Collects the ids of removed saved vehicles, added after the initial 0 entry.
        /// </summary>
        public List<int> DeletedRowID = new List<int>{0};

        /// <summary>
        /// Holds the id for the next added row and is lowered after each add.
        /// </summary>
        int idCounter = -1; 

        public VehicleInfoPageModel() { SetupVehicleData(); }

        private void SetupVehicleData()
        {
            // If the profile has no vehicle list, the collection stays empty, without even the add
            // row.
            if(UserProfileModel.Instance.userProfileObj.vehicleInfo == null) return;
            var l = UserProfileModel.Instance.userProfileObj.vehicleInfo;
            var VehicleList = new List<UserVehicleInfo>();
            foreach (var v in l)
            {
                // A missing type defaults to "1". Each row's command removes by the int id it
                // receives.
                var data = new UserVehicleInfo
                {
                    id = v.id,
                    description = v.description,
                    registrationNumber = v.registrationNumber,
                    type = string.IsNullOrEmpty(v.type)?"1":v.type,
                    Action = new Command<int>(RemoveVehicleData)
                };
                VehicleList.Add(data);
            }
            // The add row has id 0, which no removable row uses, and its command takes no
            // parameter.
            var addData = new UserVehicleInfo{
                id = 0,
                displayType = "ADD_ROW",
                Action = new Command(AddVehicleData)
            };
            VehicleList.Add(addData);
            VehicleData.AddRange(VehicleList, NotifyCollectionChangedAction.Add);
        }
        public void AddVehicleData(){
            
            // Count - 1 places the new row just before the add row, so the add row stays last.
            VehicleData.Insert(VehicleData.Count - 1, new UserVehicleInfo{
                id = idCounter,
                type="1",
                Action = new Command<int>(RemoveVehicleData)
            });
            idCounter--;
            Console.WriteLine("add new row");
        }

        public void RemoveVehicleData(int id){
            
          // An unknown id does nothing. Only positive ids go into DeletedRowID, since rows with
          // negative ids were never saved.
          var data = VehicleData.FirstOrDefault((x)=>x.id == id);
          if(data != null){
              VehicleData.Remove(data);
                if (id > 0){ DeletedRowID.Add(id); }
                
                Console.WriteLine("removed row id " + id);
          }
        }

        /// <summary>
        /// Checks every row without stopping early, so all invalid fields are marked at once.
        /// Returns false if any description or registration number is null or empty.
        /// EditedVehicleData is rebuilt on every call, even when validation fails.
        /// </summary>
        public  bool ValidateEditedData()
        {
            bool validated = true;
            EditedVehicleData.Clear();
            foreach(var data in VehicleData)
            {
                if(data.displayType!=null && data.displayType.Equals("ADD_ROW"))
                { 
                    continue;
                }

                if (String.IsNullOrEmpty(data.description)){
                    data.isInvalidDesc = true;
                    validated = false;
                }else{
                    data.isInvalidDesc = false;
                }

                if (String.IsNullOrEmpty(data.registrationNumber)){
                    data.isInvalidRegNo = true;
                    validated = false;
                }else{
                    data.isInvalidRegNo = false;
                }

                // New rows with negative ids are sent as 0. Saved rows keep their own id.
                EditedVehicleData.Add(new UserVehicleInfoPOSTObj{
                    id = data.id > 0 ? data.id : 0,
                    description = data.description,
                    registrationNumber = data.registrationNumber,
                    type = data.type
                });
            }
            return validated;
        }
        /// <summary>
        /// Reports true when any row has isEdited set. Removing a row does not set that flag here.
        /// </summary>
        public bool isUserEdited(){
            var e = VehicleData.FirstOrDefault((x)=>x.isEdited);            
            if(e != null){
                return true;
            }
            return false;
        }
    }
}
