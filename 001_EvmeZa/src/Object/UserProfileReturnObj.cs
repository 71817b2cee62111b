/*
 * The user's profile as the server returns it: personal details, account, vehicles and saved
 * payment cards, plus the bodies that save the vehicle list. A new profile object comes with empty
 * personal and account parts, so a page can fill them in field by field.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Object
{
    public class UserProfileReturnObj
    {
        public UserPersonalInfo personalInfo { get; set; } = new UserPersonalInfo();
        public UserAccountInfo accountInfo { get; set; } = new UserAccountInfo();
        public List<UserVehicleInfo> vehicleInfo { get; set; }
        public List<UserCardInfo> cardInfo { get; set; }
    }

    /// <summary>
    /// Dates are strings as the server sends them; photoFile is the stored photo's name.
    /// </summary>
    public class UserPersonalInfo
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string gender { get; set; }
        public string dob { get; set; }
        public string createdSince { get; set; }
        public string photoFile { get; set; }
    }

    public class UserAccountInfo
    {
        /// <summary>
        /// The mobile number the user signs in with.
        /// </summary>
        public string username { get; set; }
        public string password { get; set; }
        public string email { get; set; }
    }

    /// <summary>
    /// A saved card. A 10-digit cardNo is a Touch 'n Go card, shown unmasked; type is a CardType
    /// value, 0 or missing when unknown.
    /// </summary>
    public class UserCardInfo
    {
        public string cardNo { get; set; }
        public int? type { get; set; }
    }

    /// <summary>
    /// A vehicle of the profile, and a row of the vehicle editor. The editor rows are bound both
    /// ways, so every field notifies. A row counts as edited once a field that already had a value
    /// changes, or once any field of a new row (negative id, not saved yet) is set. The editor's
    /// last row is the "add" row, marked by displayType "ADD_ROW".
    /// </summary>
    public class UserVehicleInfo : ObservableObject
    {
        public int id { get; set; }

        string _description;
        public string description
        {
            get => _description;
            set => SetField(ref _description, value);
        }

        string _registrationNumber;
        public string registrationNumber
        {
            get => _registrationNumber;
            set => SetField(ref _registrationNumber, value);
        }

        /// <summary>
        /// A VehicleType value as a string, "1" to "7".
        /// </summary>
        string _type;
        public string type
        {
            get => _type;
            set => SetField(ref _type, value);
        }

        //only use in local
        public string displayType { get; set; }
        public ICommand Action { get; set; }
        public bool isEdited { get; private set; }

        bool _isInvalidDesc;
        public bool isInvalidDesc
        {
            get => _isInvalidDesc;
            set => SetProperty(ref _isInvalidDesc, value);
        }

        bool _isInvalidRegNo;
        public bool isInvalidRegNo
        {
            get => _isInvalidRegNo;
            set => SetProperty(ref _isInvalidRegNo, value);
        }

        void SetField(ref string field, string value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            bool hadValue = field != null;
            if (SetProperty(ref field, value, propertyName) && (hadValue || id < 0))
                isEdited = true;
        }
    }

    public class UserVehicleInfoPOSTObj
    {
        /// <summary>
        /// 0 for a vehicle not saved yet.
        /// </summary>
        public int id { get; set; }
        public string description { get; set; }
        public string registrationNumber { get; set; }
        public string type { get; set; }
    }

    public class VehicleListPOSTObj
    {
        public List<UserVehicleInfoPOSTObj> vehicleInfo { get; set; }
        public List<int> deletedVehicleIds { get; set; }
    }

    public class VehiclePOSTObj
    {
        public VehicleListPOSTObj vehicleInfo { get; set; }
    }
}
