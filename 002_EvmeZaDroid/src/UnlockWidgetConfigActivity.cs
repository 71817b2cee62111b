/*
 * Configures a home-screen app widget: the widget id comes from the launch intent, and the locally
 * stored season-pass lot and gate entries are filtered to those usable right now. If any remain,
 * they are listed, and tapping one saves its parking lot id and season pass id to Preferences
 * before the widget is confirmed. If none remain, or no data is stored, the widget is confirmed at
 * once with no list shown. Confirming broadcasts an update to every instance of
 * UnlockWidgetProvider, returns Ok with the widget id and closes. The activity also acts as the
 * inset listener for its own decor view.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using EvmeZa.Droid.Constant;
using Xamarin.Essentials;
using AndroidX.Core.View;
using EvmeZa.General;
using EvmeZa.Object;
using System.Collections.Generic;
using System.Linq;

namespace EvmeZa.Droid
{
    [Activity(Label = "WelbeRix Parking Widget", Name = "com.welberix.parking.UnlockWidgetConfigActivity", LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class UnlockWidgetConfigActivity : Activity, IOnApplyWindowInsetsListener
    {
        /// <summary>
        /// Holds the "appWidgetId" extra. It stays 0 when the extras or the key are missing, and
        /// OnCreate treats 0 as nothing to configure.
        /// </summary>
        private int appWidgetId;
        private ListView lvSeasonPass;
        private TextView lblDescription;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Forms is initialised only once per process, so launching the activity again does not
            // repeat it. Platform.Init is needed before the Preferences calls made later.
            if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.Init(this, null);
            }
            Platform.Init(this, savedInstanceState);
            var intent = this.Intent;
            var extras = intent.Extras;
            if (extras != null)
            {
                appWidgetId = extras.GetInt("appWidgetId", 0);
            }

            // Finishing here sets no result, so the host receives the Activity default of
            // canceled.
            if (appWidgetId == 0)
            {
                Finish();
                return;
            }
            try
            {
                // The string dictionary is refreshed before SetupWidgetView calls ToLocalize. An
                // exception in any of these three steps is shown in a toast and the activity
                // finishes without a result.
                StringConstant.UpdateDict();
                SetupUI();
                SetupWidgetView();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, ex.Message + ex.StackTrace, ToastLength.Long).Show();
                Finish();
            }
        }

        private void SetupUI()
        {
            // Sends inset changes on the decor view to OnApplyWindowInsets below.
            AndroidX.Core.View.ViewCompat.SetOnApplyWindowInsetsListener(this.Window.DecorView, this);
            this.Window.DecorView.SetBackgroundResource(Android.Resource.Color.Black);
            Android.Views.View androidContent = this.Window.DecorView.FindViewById(Android.Resource.Id.Content);
            if (androidContent != null)
            {
                androidContent.SetBackgroundResource(Android.Resource.Color.White);
            }
        }
        private void SetupWidgetView()
        {
            var spGateLot = TTParkingLotHelper.Instance.GetLocalSPGateParkingLotData();
            if (spGateLot != null)
            {
                DateTime currentTime = DateTime.Now;
                // A single captured timestamp is used, so every entry is judged at the same
                // instant. The two flags are passed as they stand.
                List<SPassLotGateData> ActiveSPLots = spGateLot.Where(x => { return TTParkingLotHelper.Instance.CheckSPGateUsable(x, currentTime, false, true); }).ToList();
                // An empty filtered list falls through to immediate confirmation, the same as a
                // null data set.
                if (ActiveSPLots.Count > 0)
                {
                    this.SetContentView(Resource.Layout.WidgetBuildingListLayout);
                    lvSeasonPass = FindViewById<ListView>(Resource.Id.btList);
                    lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);

                    lblDescription.Text = StringConstant.ToLocalize("msg_setup_unlock_widget");

                    //Setup Header
                    var lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
                    var lytTitle = FindViewById<LinearLayout>(Resource.Id.lytTitle);
                    lblTitle.Text = "WelbeRix Parking";
                    lytTitle.SetBackgroundResource(ResourceHelper.header_gradient);

                    // The adapter and the click handler share ActiveSPLots, so e.Position indexes
                    // the entry shown in the tapped row.
                    SPAdapter adapter = new SPAdapter(this, ActiveSPLots);
                    lvSeasonPass.Adapter = adapter;
                    lvSeasonPass.ItemClick += (sender, e) => {
                        // Both keys are written before ConfirmWidgetConfiguration sends the update
                        // broadcast.
                        Preferences.Set("WIDGET_SELECTED_PARKING_LOT_KEY", ActiveSPLots[e.Position].parkingLotId);
                        Preferences.Set("WIDGET_SELECTED_SEASONPASS_KEY", ActiveSPLots[e.Position].userSeasonPass.seasonPassId);
                        ConfirmWidgetConfiguration();
                    };
                }
                else
                    ConfirmWidgetConfiguration();
            }
            else
                ConfirmWidgetConfiguration();
        }
        private void ConfirmWidgetConfiguration()
        {
            AppWidgetManager manager = AppWidgetManager.GetInstance(this);
            // Looks up every placed instance of UnlockWidgetProvider, not only the one being
            // configured. The component is named by its Java class name.
            int[] ids = manager.GetAppWidgetIds(new ComponentName(PackageName, Java.Lang.Class.FromType(typeof(UnlockWidgetProvider)).Name));
            if (ids != null && ids.Length > 0)
            {
                // An explicit broadcast with the standard update action and "appWidgetIds" extra,
                // so the provider refreshes all found instances.
                Intent i = new Intent(this, typeof(UnlockWidgetProvider));
                i.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
                i.PutExtra("appWidgetIds", ids);
                SendBroadcast(i);
            }
            // Returning Ok with the same id tells the widget host that configuration succeeded.
            Intent resultValue = new Intent();
            resultValue.PutExtra("appWidgetId", appWidgetId);
            SetResult(Result.Ok, resultValue);
            Finish();
        }
        public WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets)
        {
            WindowInsetsCompat result;
            // On API 29 and above, stable left/right and system top insets are consumed and the
            // bottom is left untouched. On older versions, the system window insets are replaced
            // with stable left, right and bottom and a zero top.
            if ((int)Build.VERSION.SdkInt >= 29)
            {
                result = insets.Inset(insets.StableInsetLeft, insets.SystemWindowInsetTop, insets.StableInsetRight, 0);
            }
            else
            {
                result = insets.ReplaceSystemWindowInsets(insets.StableInsetLeft, 0, insets.StableInsetRight, insets.StableInsetBottom);
            }
            return result;
        }
        /// <summary>
        /// A read-only list adapter over the filtered entries. Position n maps to spLotGateList[n].
        /// </summary>
        private class SPAdapter : BaseAdapter<SPassLotGateData>
        {
            private Context context;
            private List<SPassLotGateData> spLotGateList;

            public SPAdapter(Context c, List<SPassLotGateData> spLot)
            {
                this.context = c;
                this.spLotGateList = spLot;
            }
            public override SPassLotGateData this[int position]
            {
                get { return spLotGateList[position]; }
            }
            public override int Count
            {
                get
                {
                    return spLotGateList.Count;
                }
            }
            /// <summary>
            /// The item id is the parking lot id, so two entries in the same lot report the same
            /// id.
            /// </summary>
            public override long GetItemId(int position)
            {
                return spLotGateList[position].parkingLotId;
            }
            public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
            {
                // Inflates a new cell each call. The first label shows the building name and the
                // second shows the parking lot name.
                Android.Views.LayoutInflater inflater = (Android.Views.LayoutInflater)context.ApplicationContext.GetSystemService("layout_inflater");
                Android.Views.View view = inflater.Inflate(Resource.Layout.SPSelectListCell, parent, false);

                TextView label1 = view.FindViewById<TextView>(Resource.Id.lblBuildingID);
                TextView label2 = view.FindViewById<TextView>(Resource.Id.lblBuildingName);
                label1.SetText(spLotGateList[position].building.buildingName, TextView.BufferType.Normal);
                label2.SetText(spLotGateList[position].parkingLotName, TextView.BufferType.Normal);

                return view;
            }
        }
    }
}
