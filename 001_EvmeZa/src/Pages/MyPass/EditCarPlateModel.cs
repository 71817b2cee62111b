/*
 * Holds one car plate row for editing a pass. plateNo and validationString raise change
 * notifications through SetProperty, while id, isAllowEdit and the delete command are plain
 * settable values.
 */
using Xamarin.Forms;
using Xamarin.CommunityToolkit.ObjectModel;


namespace EvmeZa.Pages.MyPass
{
    public class EditCarPlateModel : ObservableObject
    {
              
        public int id { get; set; }
        public bool isAllowEdit { get; set; }

        string _plateNo;
        public string plateNo
        {
            get { return _plateNo; } 
            set => SetProperty(ref _plateNo, value); 
        }

        string _validationString;
        public string validationString
        {
            get { return _validationString; }
            set => SetProperty(ref _validationString, value);
        }

        public Command DeletePlateNoCommand { get; set; }
    }
}
