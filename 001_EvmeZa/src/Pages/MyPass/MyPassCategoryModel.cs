/*
 * Holds one category of parking passes: its name, an optional group id, a header entry built once
 * from both, and a list whose passes' edit icons can be switched together.
 */
using System.Collections.Generic;
using EvmeZa.Object;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Pages.MyPass
{
    public class MyPassCategoryModel : ObservableObject
    {

        public int? userGroupId { get; private set; }
        public string DisplayName { get; private set; }

        public const int IndividualUserGroupId = -111;
        public const int PublicUserGroupId = -222;

        public List<MyPassData> MyPassList = new List<MyPassData>();

        public MyPassData HeaderData { get; private set; }

        /// <summary>
        /// If userGroupId is omitted it becomes -1; an explicit null is stored as null.
        /// </summary>
        public MyPassCategoryModel(string displayName, int? userGroupId = -1)
        {
            this.DisplayName = displayName;
            this.userGroupId = userGroupId;

            HeaderData = new MyPassData()
            {
                userGroupId = userGroupId,
                userGroupName = displayName,
                isHeader = true
            };
        }

        /// <summary>
        /// Only passes already in MyPassList are updated; passes added later keep their own
        /// showEditIcon value.
        /// </summary>
        public void ToggleEditMode(bool isEnableEdit)
        {
            foreach (MyPassData data in MyPassList)
            {
                data.showEditIcon = isEnableEdit;
            }
        }
    }
}
