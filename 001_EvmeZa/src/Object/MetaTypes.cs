/*
 * Value types for pop-up pickers and date and time choosers. EventItem pairs a chosen Item with
 * its index, and the two arg classes pair a picked value with its display string. Item is the
 * shared list entry, keyed by a string or an int depending on the constructor used.
 */
using System;
using System.Collections.Concurrent;

using EvmeZa.Constant;
using EvmeZa.SystemService;

using Xamarin.Forms;

namespace EvmeZa.Object
{
    //FOR POP UP SELECTION
    public class EventItem
    {
        public int Index;
        public Item SelectedItem;

        public EventItem(int index, Item item)
        {
            Index = index;
            SelectedItem = item;
        }
    }

    public class DateEventArg
    {
        public DateTime DateSelected;
        public string DateString;

        public DateEventArg(DateTime date, string str)
        {
            DateSelected = date;
            DateString = str;
        }
    }

    public class TimeEventArg
    {
        public TimeSpan TimeSelected;
        public string TimeString;

        public TimeEventArg(TimeSpan date, string str)
        {
            TimeSelected = date;
            TimeString = str;
        }
    }


    /// <summary>
    /// The key not given to a constructor keeps its default. The string-key form leaves intKey at
    /// 0, the int-key form leaves itemKey null, and the one-argument form sets only name. Look
    /// items up by the key they were built with.
    /// </summary>
    public class Item
    {

        public string imageSource { get; set; }
        public string name { get; set; }

        public Color bgColor { get; set; } = Color.White;
        public FontAttributes fontAttributes { get; set; }
        public bool isItemClickable { get; set; } = true; //NOTE: for manually handle out of bound tapping if needed
        public double fontSize { get; set; } = 14;

        public string itemKey { get; set; }
        public int intKey { get; set; }

        public Item(string item)
        {
            name = item;
        }

        public Item(string itemKey, string item, string imageSource = null)
        {
            this.imageSource = imageSource;
            this.itemKey = itemKey;
            this.name = item;
        }

        public Item(int itemKey, string item, string imageSource = null)
        {
            this.imageSource = imageSource;
            this.intKey = itemKey;
            this.name = item;
        }
    }
}
