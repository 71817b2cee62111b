/*
 * The parking history list: records are appended page by page, shown with their times formatted,
 * and in edit mode the public (casual parking) records can be ticked for a receipt export.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Model
{
    public class ParkingHistoryModel : ObservableObject
    {
        public ObservableCollection<ParkingRecordsReturnValue> historyObjects { get; } = new ObservableCollection<ParkingRecordsReturnValue>();

        bool isEditMode;

        public void ClearData()
        {
            historyObjects.Clear();
        }

        /// <summary>
        /// Appends a page of records after filling their display times and icon; they join in the
        /// current edit mode.
        /// </summary>
        public void ProcessParkingRecords(List<ParkingRecordsReturnValue> records)
        {
            if (records == null)
                return;
            foreach (var record in records)
            {
                record.timeInDisplayStr = FormatTime(record.timeIn);
                record.timeOutDisplayStr = FormatTime(record.timeOut);
                record.historyIcon = record.isPublicRecord ? ImageExt.Icon_Grey_History : ImageExt.Icon_Orange_History;
                record.isEditMode = isEditMode;
                historyObjects.Add(record);
            }
        }

        /// <summary>
        /// Shows or hides every row's tick box; leaving edit mode clears the ticks.
        /// </summary>
        public void TriggerEditMode(bool isEdit)
        {
            isEditMode = isEdit;
            foreach (var record in historyObjects)
            {
                record.isEditMode = isEdit;
                if (!isEdit)
                    record.isChecked = false;
            }
        }

        public void SelectAllPublicRecords(bool isSelected)
        {
            foreach (var record in historyObjects.Where(x => x.isPublicRecord))
                record.isChecked = isSelected;
        }

        /// <summary>
        /// True when there is at least one public record and all of them are ticked.
        /// </summary>
        public bool IsAllPublicRecordSelected()
        {
            var publicRecords = historyObjects.Where(x => x.isPublicRecord).ToList();
            return publicRecords.Count > 0 && publicRecords.All(x => x.isChecked);
        }

        /// <summary>
        /// Whether the record with this id is a casual (public) parking, the only kind that can be
        /// ticked.
        /// </summary>
        public bool IsBasicEntryHistory(int id)
        {
            return historyObjects.Any(x => x.id == id && x.isPublicRecord);
        }

        public List<ParkingRecordsReturnValue> GetAllSelectedHistoryObjects()
        {
            return historyObjects.Where(x => x.isChecked).ToList();
        }

        static string FormatTime(string time)
        {
            if (string.IsNullOrEmpty(time))
                return "-";
            return TTDateTime.getFullDate(time, false) + " " + TTDateTime.getFullTime(time, false);
        }
    }
}
