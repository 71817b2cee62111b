/*
 * Highlights the weekdays a season pass is valid on by colouring the matching day frame's border,
 * and can label whether holidays are included. Callers construct the view, then call
 * InitEffectiveDateView with day codes.
 */
using System.Collections.Generic;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.Forms;

namespace EvmeZa.Pages.SeasonPass
{
    public partial class EffectiveDateView : Grid
    {
        public EffectiveDateView()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Codes 0 to 6 map Sunday through Saturday, 7 marks holidays, and other values are
        /// ignored. Borders are only set, never reset, so repeated calls accumulate highlights.
        /// </summary>
        public void InitEffectiveDateView(List<int> effectiveDays, bool IsShowHoliday = true)
        {

            // Null is treated as empty, so no frame is highlighted and the "excluding_holiday"
            // text is chosen.
            if (effectiveDays == null)
            {
                effectiveDays = new List<int>();
            }

            foreach (var day in effectiveDays)
            {

                if (day == 0)
                {
                    frSunday.BorderColor = ColorExt.HeaderStartColor;

                }
                else if (day == 1)
                {
                    frMonday.BorderColor = ColorExt.HeaderStartColor;

                }
                else if (day == 2)
                {
                    frTuesday.BorderColor = ColorExt.HeaderStartColor;

                }
                else if (day == 3)
                {
                    frWednesday.BorderColor = ColorExt.HeaderStartColor;

                }
                else if (day == 4)
                {
                    frThursday.BorderColor = ColorExt.HeaderStartColor;

                }
                else if (day == 5)
                {
                    frFriday.BorderColor = ColorExt.HeaderStartColor;

                }
                else if (day == 6)
                {
                    frSaturday.BorderColor = ColorExt.HeaderStartColor;

                }
            }

            // For example, [1, 5, 7] highlights Monday and Friday and picks "including_holiday".
            // When false, the label keeps its current text.
            if (IsShowHoliday)
            {
                lblHoliday.Text = effectiveDays.Contains(7) ? ResourceLoader.Instance.GetString("including_holiday") : ResourceLoader.Instance.GetString("excluding_holiday");
            }

        }

    }
}
