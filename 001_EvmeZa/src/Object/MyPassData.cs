/*
 * One pass of the My Pass list, as the server sends it, plus what the list shows: a header row is
 * a MyPassData too (isHeader, with only the group id and name set). ProcessStatus fills the
 * display strings and colour from the raw fields once a pass is loaded; the expand and edit-icon
 * flags change while the row is on screen, so they notify.
 */
using System.Collections.Generic;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.SystemService;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace EvmeZa.Object
{
    public class MyPassData : ObservableObject
    {
        public int seasonPassId { get; set; }
        public int? userGroupId { get; set; }
        public string userGroupName { get; set; }
        public int buildingId { get; set; }
        public string buildingName { get; set; }
        public int parkingLotId { get; set; }
        public int floorId { get; set; }
        public string parkingRateName { get; set; }
        public string parkingBayName { get; set; }
        public string accessCardNumber { get; set; }
        public List<string> vehicleNos { get; set; }
        public UsedBy usedBy { get; set; }
        /// <summary>
        /// A UsedSeasonPassStatus value (0 terminated, 1 active, 2-5 pending or rejected, 6 expired).
        /// </summary>
        public int status { get; set; }
        public string issueDate { get; set; }
        public string expiryDate { get; set; }
        public string toleranceDate { get; set; }
        public bool isAllowEdit { get; set; }
        public bool isAllowUpdatePhoneNumber { get; set; }
        public bool isAllowUpdateSeasonPassInfo { get; set; }
        public bool isAllowReportLossCard { get; set; }
        /// <summary>
        /// Why the pass can't be edited, when the server gives a reason.
        /// </summary>
        public string editProhibitionReason { get; set; }
        public bool IsIndividualPass { get; set; }

        //UI
        public bool isHeader { get; set; }

        bool _IsExpanded = true;
        public bool IsExpanded
        {
            get => _IsExpanded;
            set => SetProperty(ref _IsExpanded, value, onChanged: () => OnPropertyChanged(nameof(ExpandedImageSrc)));
        }
        public string ExpandedImageSrc => IsExpanded ? ImageExt.Icon_Grey_ArwUp : ImageExt.Icon_Grey_ArwDown;

        bool _showEditIcon;
        public bool showEditIcon
        {
            get => _showEditIcon;
            set => SetProperty(ref _showEditIcon, value);
        }

        public Color statusColor { get; set; }
        public string statusText { get; set; }
        public string titleText { get; set; }
        public string displayType { get; set; }
        public string displayUserGroupName { get; set; }
        public string displayParkingBayName { get; set; }
        public string displayUsedBy { get; set; }
        public string displayIssueDate { get; set; }
        public string displayExpiryDate { get; set; }
        public string displayToleranceDate { get; set; }
        public string displayCardNumber { get; set; }
        public string displayMobileNo { get; set; }
        public string displayVehicleNos { get; set; }

        /// <summary>
        /// Fills the display members from the raw ones. Empty values become null, which the pages
        /// show as "-"; the card, mobile and vehicle lines show "-" themselves.
        /// </summary>
        public void ProcessStatus()
        {
            switch ((UsedSeasonPassStatus)status)
            {
                case UsedSeasonPassStatus.Active:
                    statusText = ResourceLoader.Instance.GetString("active");
                    statusColor = ColorExt.AppApprovedColor;
                    break;
                case UsedSeasonPassStatus.PendingApprove:
                    statusText = ResourceLoader.Instance.GetString("pending_approve");
                    statusColor = ColorExt.AlertButton_Orange;
                    break;
                case UsedSeasonPassStatus.PendingChangeCard:
                    statusText = ResourceLoader.Instance.GetString("pending_change_card");
                    statusColor = ColorExt.AlertButton_Orange;
                    break;
                case UsedSeasonPassStatus.PendingTerminate:
                    statusText = ResourceLoader.Instance.GetString("pending_terminate");
                    statusColor = ColorExt.AlertButton_Orange;
                    break;
                case UsedSeasonPassStatus.Rejected:
                    statusText = ResourceLoader.Instance.GetString("rejected");
                    statusColor = ColorExt.AppRejectedColor;
                    break;
                case UsedSeasonPassStatus.Expired:
                    statusText = ResourceLoader.Instance.GetString("expired");
                    statusColor = ColorExt.AppRejectedColor;
                    break;
                default:
                    statusText = ResourceLoader.Instance.GetString("inactive");
                    statusColor = ColorExt.AlertButton_Gray;
                    break;
            }

            titleText = buildingName;
            if (userGroupId == null)
                displayType = ResourceLoader.Instance.GetString("public_pass");
            else if (IsIndividualPass)
                displayType = ResourceLoader.Instance.GetString("individual_pass");
            else
                displayType = ResourceLoader.Instance.GetString("group_pass");

            displayUserGroupName = NullIfEmpty(userGroupName);
            displayParkingBayName = NullIfEmpty(parkingBayName);
            displayUsedBy = NullIfEmpty(usedBy?.name);
            displayIssueDate = FormatDate(issueDate) ?? "-";
            displayExpiryDate = FormatDate(expiryDate) ?? "-";
            displayToleranceDate = FormatDate(toleranceDate);
            displayCardNumber = string.IsNullOrEmpty(accessCardNumber) ? "-" : accessCardNumber;
            displayMobileNo = string.IsNullOrEmpty(usedBy?.phoneNumber) ? "-" : "+" + usedBy.phoneNumber;
            displayVehicleNos = vehicleNos == null || vehicleNos.Count == 0 ? "-" : string.Join(", ", vehicleNos);
        }

        /// <summary>
        /// The server's reason when it gave one, otherwise the pass status.
        /// </summary>
        public string getEditProhibitionReasonString()
        {
            if (!string.IsNullOrEmpty(editProhibitionReason))
                return editProhibitionReason;
            if (statusText == null)
                ProcessStatus();
            return statusText;
        }

        static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

        static string FormatDate(string value) => string.IsNullOrEmpty(value) ? null : TTDateTime.getFullDate(value, false);
    }
}
