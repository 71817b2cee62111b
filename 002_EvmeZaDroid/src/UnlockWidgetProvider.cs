/*
 * Runs a home-screen widget that lists the gates of a season-pass parking lot chosen elsewhere in
 * the app, and opens a gate over Bluetooth when one is tapped. Update broadcasts, Bluetooth on/off
 * changes, the first widget being added and the refresh button all lead to SetupAppWidget.
 * SetupAppWidget reads the selected lot and pass ids from Preferences, loads the gate data, checks
 * Bluetooth permission and the adapter, and draws one of several views for each widget id. Tapped
 * list items broadcast WIDGET_TAPPED_ACTION back to OnReceive, which unlocks the gate and records
 * an entry or exit transaction with retries. A static busy flag keeps taps from overlapping, and
 * DisplayMsgAndRefresh shows a result for two seconds before redrawing every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Bluetooth;

using Xamarin.Essentials;

using EvmeZa.Droid.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using Android.Net;
using Android.App.Job;
using Android.Util;
using Java.Util;
using Android.Webkit;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace EvmeZa.Droid
{
    /// <summary>
    /// Registers the receiver, not exported, for widget update broadcasts and Bluetooth adapter
    /// state changes, and points Android to the widget's provider XML through the metadata entry.
    /// </summary>
    [BroadcastReceiver(Label = "WelbeRix ParkingUnlock Widget", Name ="com.welberix.parking.UnlockWidgetProvider", Exported = false)]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE", "android.bluetooth.adapter.action.STATE_CHANGED" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/unlockwidget_provider")]
    public class UnlockWidgetProvider : AppWidgetProvider
    {
        // Action set on the list's PendingIntent template, so every gate tap comes back to
        // OnReceive with this action.
        public const string WIDGET_TAPPED_ACTION = "com.welberix.parking.WIDGET_TAPPED_ACTION";
        // Extra key for the tapped gate's int array, read in OnReceive as [entranceExitId,
        // channelId, appWidgetId].
        public const string WIDGET_TAPPED_GATEINFO = "com.welberix.parking.WIDGET_TAPPED_GATEINFO";
        // Preferences key under which the Success view stores the JSON of the current gate list.
        public const string WIDGET_DATA_KEY = "WIDGET_DATA_KEY";

        // Static so it holds across receiver instances, which Android may create anew for each
        // broadcast. It is set just before a Bluetooth unlock starts and cleared in the unlock
        // callback; while it is true, tap broadcasts are skipped.
        private static bool IsBusy;

        #region Overrided Methods

        // Redraws each widget id the system asks to update, one at a time, with the same logic
        // used everywhere else.
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            foreach (var widgetId in appWidgetIds)
            {
                SetupAppWidget(context, widgetId, appWidgetManager);
            }
        }

        // When the first instance is placed, looks up every id bound to this provider and draws
        // each; a null or empty lookup draws nothing.
        public override void OnEnabled(Context context)
        {
            AppWidgetManager widgetManager = AppWidgetManager.GetInstance(context);
            int[] appWidgetIds = widgetManager.GetAppWidgetIds(
                new ComponentName(context.PackageName, Java.Lang.Class.FromType(typeof(UnlockWidgetProvider)).Name));
            if (appWidgetIds != null && appWidgetIds.Length > 0)
            {
                foreach (int appWidgetId in appWidgetIds)
                {
                    SetupAppWidget(context, appWidgetId, widgetManager);
                }
            }

            base.OnEnabled(context);
        }

        public override void OnDisabled(Context context)
        {
            base.OnDisabled(context);
        }

        // Clears the saved lot and pass selection only when the id lookup finds no instances left,
        // so a later widget starts from the default of 0 in both keys.
        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            AppWidgetManager widgetManager = AppWidgetManager.GetInstance(context);
            int[] existingWidgetIds = widgetManager.GetAppWidgetIds(
                new ComponentName(context.PackageName, Java.Lang.Class.FromType(typeof(UnlockWidgetProvider)).Name));
            if (existingWidgetIds == null || existingWidgetIds.Length == 0)
            {
                Preferences.Remove("WIDGET_SELECTED_PARKING_LOT_KEY");
                Preferences.Remove("WIDGET_SELECTED_SEASONPASS_KEY");
            }

            base.OnDeleted(context, appWidgetIds);
        }
        #endregion

        #region Private Methods

        // Builds the whole RemoteViews for one widget id and pushes it. The status from the data
        // helper picks the view, unless Bluetooth checks replace it; any exception falls back to a
        // message view with a refresh button.
        private static void SetupAppWidget(Context context, int appWidgetId, AppWidgetManager appWidgetManager)
        {
            try
            {
                // The receiver can run in a process where no activity has set up Xamarin.Forms, so
                // it is set up here before the Forms-based calls below.
                if (!Xamarin.Forms.Forms.IsInitialized)
                {
                    Xamarin.Forms.Forms.Init(context, null);
                }

                // Called before any ToLocalize below so the message strings come from the
                // refreshed dictionary.
                StringConstant.UpdateDict();
                UnlockWidgetErrorStatus errorStatus = UnlockWidgetErrorStatus.Success;

                // Both ids default to 0 when the widget has not been configured; the data helper
                // gets them as-is and reports its status through the out value.
                int selectedParkingLotId = Preferences.Get("WIDGET_SELECTED_PARKING_LOT_KEY", 0);
                int selectedSPassId = Preferences.Get("WIDGET_SELECTED_SEASONPASS_KEY", 0);

                // Get Data from local storage
                WidgetSPGateObj gateObj = TTParkingLotHelper.Instance.GetUnlockWidgetData(selectedParkingLotId, selectedSPassId, out errorStatus);

                // Check bluetooth status
                if (errorStatus != UnlockWidgetErrorStatus.UserNotLogin)
                {
                    // The Bluetooth checks run for every status except UserNotLogin and override
                    // it. For example, a NoSeasonpass status becomes NoBLEPermission when a
                    // permission is denied, or BluetoothDisabled when the adapter is off.
                    if (!IsBLEPermissionGrant(context))
                    {
                        errorStatus = UnlockWidgetErrorStatus.NoBLEPermission;
                    }
                    else
                    {
                        // A null default adapter means the device has no Bluetooth, which is shown
                        // the same way as Bluetooth being turned off.
                        BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
                        if (bluetoothAdapter == null || !bluetoothAdapter.IsEnabled)
                        {
                            errorStatus = UnlockWidgetErrorStatus.BluetoothDisabled;
                        }
                    }
                }

                // A fresh RemoteViews replaces the whole widget view, so any view not set below
                // takes its default from the layout.
                RemoteViews view = new RemoteViews(context.PackageName, Resource.Layout.unlockwidget_layout);
                view.SetImageViewResource(Resource.Id.widgetIconImg, ResourceHelper.ic_launcher);
                view.SetTextViewText(Resource.Id.widgetTitleTextView, "WelbeRix Parking");

                // The setup button depends only on the gate object, not on the status. Because
                // every widget uses request code 0 for the same activity, UpdateCurrent rewrites
                // the appWidgetId extra of that one shared PendingIntent with this widget's id.
                if (gateObj != null && gateObj.IsShowSetupButton)
                {
                    Intent setupIntent = new Intent(context, typeof(UnlockWidgetConfigActivity));
                    var bundle = new Bundle();
                    bundle.PutInt("appWidgetId", appWidgetId);
                    setupIntent.PutExtras(bundle);
                    var setupPendingIntent = PendingIntent.GetActivity(context, 0, setupIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                    view.SetOnClickPendingIntent(Resource.Id.widgetSetupBtn, setupPendingIntent);
                    view.SetViewVisibility(Resource.Id.widgetSetupBtn, ViewStates.Visible);
                }
                else
                {
                    view.SetViewVisibility(Resource.Id.widgetSetupBtn, ViewStates.Invisible);
                }

                // Every case except NoNetwork and the default pushes a view. Success shows the
                // gate list; the others hide the list and show a message, some with the building
                // title and some with a refresh button.
                switch (errorStatus)
                {
                    case UnlockWidgetErrorStatus.Success:
                        {
                            // This branch reads gateObj without a null check, so the data helper
                            // must return an object whenever it reports Success.
                            string spGateObjStr = JsonConvert.SerializeObject(gateObj.spGate);
                            Preferences.Set(WIDGET_DATA_KEY, spGateObjStr);
                            // The title reads "building - lot", for example "Tower A - B1".
                            view.SetCharSequence(Resource.Id.widgetTitleBuildingTextView, "setText", gateObj.buildingName + " - " + gateObj.parkingLotName);
                            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Visible);

                            // Set up the collection
                            Intent intent = new Intent(context, typeof(UnlockWidgetService));
                            intent.PutExtra("appWidgetId", appWidgetId);
                            // When intents are compared, the extras are ignored, so we need to embed the extras
                            // into the data so that the extras will not be ignored.
                            intent.SetData(Android.Net.Uri.Parse(intent.ToUri(Android.Content.IntentUriType.Scheme)));

                            // Template for the list's click broadcasts; each list row fills in the
                            // tapped gate's info under WIDGET_TAPPED_GATEINFO.
                            Android.Content.Intent gateActivityIntent = new Android.Content.Intent(context, typeof(UnlockWidgetProvider));
                            gateActivityIntent.SetAction(WIDGET_TAPPED_ACTION);

                            // Must be Mutable: the fill-in intent from a tapped row has to merge
                            // its extras into this template, which an immutable PendingIntent
                            // would not allow.
                            PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, 0, gateActivityIntent, PendingIntentFlags.Mutable);

                            // The list is shown and the message, loading and refresh views are
                            // hidden, so this view replaces any earlier error or loading state.
                            view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Gone);
                            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);

                            // Binds the list to the service intent built above, which supplies the
                            // rows for this widget id.
                            view.SetRemoteAdapter(Resource.Id.widgetSPGateListView, intent);

                            // The empty view is displayed when the collection has no items. It should be a sibling
                            // of the collection view.
                            view.SetCharSequence(Resource.Id.widgetEmptyViewTextView, "setText", StringConstant.msg_empty_seasonpass.ToLocalize());
                            view.SetEmptyView(Resource.Id.widgetSPGateListView, Resource.Id.widgetEmptyView);

                            view.SetPendingIntentTemplate(Resource.Id.widgetSPGateListView, pendingIntent);

                            // Tell the AppWidgetManager to perform an update on the current widget.
                            appWidgetManager.UpdateAppWidget(appWidgetId, view);
                            // Forces the row factory to reload; the adapter intent is the same on
                            // each redraw, so without this the list could keep its old rows.
                            appWidgetManager.NotifyAppWidgetViewDataChanged(appWidgetId, Resource.Id.widgetSPGateListView);
                        }
                        break;

                    // No view is pushed, so the widget keeps whatever it last showed.
                    case UnlockWidgetErrorStatus.NoNetwork:
                        break;

                    // The user is not logged in: only the message is shown, with no building title
                    // and no refresh button.
                    case UnlockWidgetErrorStatus.UserNotLogin:
                        {
                            view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", StringConstant.msg_widget_login_required.ToLocalize());
                            view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Gone);
                            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Gone);

                            appWidgetManager.UpdateAppWidget(appWidgetId, view);
                        }
                        break;

                    // No season pass is available: shows the empty-pass message without a title.
                    case UnlockWidgetErrorStatus.NoSeasonpass:
                        {
                            view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", StringConstant.msg_empty_seasonpass.ToLocalize());
                            view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Gone);
                            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Gone);

                            appWidgetManager.UpdateAppWidget(appWidgetId, view);
                        }
                        break;

                    // Keeps the building title visible, so gateObj must be non-null whenever the
                    // helper reports this status.
                    case UnlockWidgetErrorStatus.SeasonPassInactive:
                        {
                            view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", StringConstant.season_pass_inactive.ToLocalize());
                            view.SetCharSequence(Resource.Id.widgetTitleBuildingTextView, "setText", gateObj.buildingName + " - " + gateObj.parkingLotName);
                            view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Gone);
                            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);

                            appWidgetManager.UpdateAppWidget(appWidgetId, view);
                        }
                        break;

                    // The saved lot does not match the data: shows a message and hides the title.
                    case UnlockWidgetErrorStatus.WrongParkingLot:
                        {
                            view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", StringConstant.msg_widget_wrong_parkinglot.ToLocalize());
                            view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Gone);
                            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Gone);

                            appWidgetManager.UpdateAppWidget(appWidgetId, view);
                        }
                        break;

                    // The refresh button sends an update broadcast carrying this single widget id,
                    // which OnReceive sends back to SetupAppWidget, so turning Bluetooth on and
                    // tapping refresh redraws the widget.
                    case UnlockWidgetErrorStatus.BluetoothDisabled:
                        {
                            Intent refreshIntent = new Intent(context, typeof(UnlockWidgetProvider));
                            refreshIntent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
                            refreshIntent.PutExtra(AppWidgetManager.ExtraAppwidgetId, appWidgetId);
                            PendingIntent refreshPendingIntent = PendingIntent.GetBroadcast(context, 0, refreshIntent, PendingIntentFlags.Immutable);

                            view.SetOnClickPendingIntent(Resource.Id.widgetRefreshBtn, refreshPendingIntent);
                            
                            view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Visible);
                            view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", StringConstant.msg_turnon_bluetooth.ToLocalize());
                            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Gone);

                            appWidgetManager.UpdateAppWidget(appWidgetId, view);
                        }
                        break;

                    // The lot has no gates: shows a message under the building title, which also
                    // needs gateObj to be non-null.
                    case UnlockWidgetErrorStatus.NoGate:
                        {
                            view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", StringConstant.msg_empty_gate.ToLocalize());
                            view.SetCharSequence(Resource.Id.widgetTitleBuildingTextView, "setText", gateObj.buildingName + " - " + gateObj.parkingLotName);
                            view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Gone);
                            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);

                            appWidgetManager.UpdateAppWidget(appWidgetId, view);
                        }
                        break;

                    // The refresh button only runs the permission check again; nothing here asks
                    // for the permission.
                    case UnlockWidgetErrorStatus.NoBLEPermission:
                        {
                            Intent refreshIntent = new Intent(context, typeof(UnlockWidgetProvider));
                            refreshIntent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
                            refreshIntent.PutExtra(AppWidgetManager.ExtraAppwidgetId, appWidgetId);
                            PendingIntent refreshPendingIntent = PendingIntent.GetBroadcast(context, 0, refreshIntent, PendingIntentFlags.Immutable);

                            view.SetOnClickPendingIntent(Resource.Id.widgetRefreshBtn, refreshPendingIntent);

                            view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Visible);
                            view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", StringConstant.bluetooth_permission_desc.ToLocalize());

                            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Gone);

                            appWidgetManager.UpdateAppWidget(appWidgetId, view);
                        }
                        break;

                    // Unknown uses the same text as the empty-season-pass case.
                    case UnlockWidgetErrorStatus.Unknown:
                        {
                            view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", StringConstant.msg_empty_seasonpass.ToLocalize());
                            view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Gone);
                            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
                            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);
                            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Gone);

                            appWidgetManager.UpdateAppWidget(appWidgetId, view);
                        }
                        break;

                    // Any other status pushes no view.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while building the view ends here and is only written to
                // the console. A plain fallback view with a refresh button is then pushed, so the
                // widget can retry.
                Console.WriteLine(ex);
                Intent refreshIntent = new Intent(context, typeof(UnlockWidgetProvider));
                refreshIntent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
                refreshIntent.PutExtra(AppWidgetManager.ExtraAppwidgetId, appWidgetId);
                PendingIntent refreshPendingIntent = PendingIntent.GetBroadcast(context, 0, refreshIntent, PendingIntentFlags.Immutable);

                RemoteViews view = new RemoteViews(context.PackageName, Resource.Layout.unlockwidget_layout);
                view.SetOnClickPendingIntent(Resource.Id.widgetRefreshBtn, refreshPendingIntent);

                view.SetViewVisibility(Resource.Id.widgetRefreshBtn, ViewStates.Visible);
                view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", StringConstant.msg_empty_seasonpass.ToLocalize());
                view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
                view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
                view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Invisible);
                view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Gone);

                appWidgetManager.UpdateAppWidget(appWidgetId, view);
            }

        }

        // Handles three broadcasts in order: gate taps when not busy, single-id refresh updates,
        // and Bluetooth state changes. Every broadcast is then passed to the base class as well.
        public override void OnReceive(Context context, Intent intent)
        {
            // Defaults to 0 when the extra is missing; the tap path ignores this value and takes
            // its widget id from the gate info array.
            int widgetId = intent.GetIntExtra(AppWidgetManager.ExtraAppwidgetId, 0);
            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);

            // A tap that arrives while an unlock is in progress matches none of the branches and
            // is dropped.
            if (WIDGET_TAPPED_ACTION.Equals(intent.Action) && !IsBusy)
            {
                try
                {
                    // Parking Lot ID is set in Configuration activity
                    BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
                    // With Bluetooth unavailable, no unlock is tried; all instances are redrawn so
                    // they show the Bluetooth-disabled view.
                    if (bluetoothAdapter == null || !bluetoothAdapter.IsEnabled)
                    {
                        int[] refreshWidgetIds = appWidgetManager.GetAppWidgetIds(new ComponentName(context.PackageName, Java.Lang.Class.FromType(typeof(UnlockWidgetProvider)).Name));
                        if (refreshWidgetIds != null && refreshWidgetIds.Length > 0)
                        {
                            foreach (var id in refreshWidgetIds)
                            {
                                SetupAppWidget(context, id, appWidgetManager);
                            }
                        }

                        return;
                    }

                    if (!Xamarin.Forms.Forms.IsInitialized)
                    {
                        Xamarin.Forms.Forms.Init(context, null);
                    }

                    // Reads fixed positions 0, 1 and 2; a missing or shorter array throws, and the
                    // catch below only logs it.
                    int[] actionKeys = intent.GetIntArrayExtra(WIDGET_TAPPED_GATEINFO);
                    int entranceExitId = actionKeys[0];
                    int channelId = actionKeys[1];
                    int appWidgetId = actionKeys[2];

                    int parkingLotId = Preferences.Get("WIDGET_SELECTED_PARKING_LOT_KEY", 0);
                    int seasonPassId = Preferences.Get("WIDGET_SELECTED_SEASONPASS_KEY", 0);

                    // Both selections must be positive, meaning the widget was configured;
                    // otherwise the empty-season-pass message is shown and the widget redraws
                    // after two seconds.
                    if (parkingLotId > 0 && seasonPassId > 0)
                    {
                        // Refreshes strings, transaction state and settings before the pass is
                        // checked, so the checks below use current data.
                        StringConstant.UpdateDict();
                        TransactionHelper.Instance.RefreshData(false);
                        SettingInfo.Refresh();

                        SPassLotGateList data = TTParkingLotHelper.Instance.GetLocalSPGateParkingLotData();
                        // The entry must match both the saved lot and the saved season pass.
                        SPassLotGateData sParkingLot = data.FirstOrDefault(x => x.parkingLotId == parkingLotId && x.userSeasonPass.seasonPassId == seasonPassId);
                        // Checks the pass against the current time; if it is not usable, an
                        // inactive message is shown and no unlock is tried.
                        bool isUsable = TTParkingLotHelper.Instance.CheckSPGateUsable(sParkingLot, DateTime.Now, true, true);
                        if (!isUsable)
                        {
                            DisplayMsgAndRefresh(context, appWidgetId, StringConstant.season_pass_inactive.ToLocalize());
                            return;
                        }

                        // The channel and gate are found by the ids carried in the tapped row.
                        ChannelObj sChannel = sParkingLot.channels.FirstOrDefault(x => x.channelId == channelId);
                        EntranceExitObj sGate = sChannel.entranceExit.FirstOrDefault(x => x.entranceExitId == entranceExitId);

                        // A null current parking detail leads to the entry path (level 1 entry);
                        // otherwise the session already in progress leads to an exit or a level 2
                        // move.
                        UserParkingDataObj parkingData = TransactionHelper.Instance.CurrentParkingDetail;
                        if (parkingData == null)
                        {
                            // Gathers the building, pass, channels and chosen channel that the
                            // level 1 entry transaction needs.
                            SelectedParkingData newParkingLotData = new SelectedParkingData()
                            {
                                ParkingBuilding = sParkingLot.building,
                                UserSeasonPass = sParkingLot.userSeasonPass,
                                AllNestedChannel = sParkingLot.channels,
                                sChannel = sChannel
                            };
                            // Sets the building's current lot to the lot being entered before its
                            // nested parking list is read.
                            sParkingLot.building.currentParkingLot = sParkingLot.building.parkingLot.FirstOrDefault(x => x.parkingLotId == sParkingLot.parkingLotId);

                            // For a lot with nested parking, the nested entry on the tapped
                            // channel is added; it stays null if no channel matches.
                            if (sParkingLot.building.currentParkingLot.nestedParking != null)
                            {
                                NsParkingObj nestedSelectedChannel = sParkingLot.building.currentParkingLot.nestedParking.FirstOrDefault(x => x.channelId == channelId);
                                newParkingLotData.NestedParking = nestedSelectedChannel;
                            }

                            // The busy flag is set before the loading view and the unlock call,
                            // and cleared only inside the callback, so a second tap during the
                            // unlock is dropped.
                            IsBusy = true;
                            WidgetSetLoadingMode(context, appWidgetId);
                            // The callback handles both results. On failure it shows the
                            // unlock-failed message; on success it records the entry, then shows
                            // the success message with the device name. Both then redraw after two
                            // seconds.
                            TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.GlobalSiTek, sGate.device.macAddress, async (isUnlocked, connectStatus) =>
                            {
                                if (!isUnlocked)
                                {
                                    DisplayMsgAndRefresh(context, appWidgetId, StringConstant.msg_unlock_failed.ToLocalize());
                                }
                                else
                                {
                                    // Three attempts at most. The counter goes 3→2 and sends; on
                                    // failure 2→1 and sends again; then 1→0 and sends; then 0→-1
                                    // and stops. The success message is shown whether or not any
                                    // send worked.
                                    await SendSPEntryLevel1(newParkingLotData, sGate, 3);

                                    DisplayMsgAndRefresh(context, appWidgetId, string.Format(StringConstant.msg_unlocked_successful.ToLocalize(), sGate.device.name));
                                }
                                IsBusy = false;
                            }, true);
                        }
                        else
                        {
                            // A parking session already exists, so the tap ends with an exit or a
                            // level 2 transaction once the unlock succeeds.
                            IsBusy = true;
                            WidgetSetLoadingMode(context, appWidgetId);
                            TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.GlobalSiTek, sGate.device.macAddress, async (isUnlocked, connectStatus) =>
                            {
                                if (!isUnlocked)
                                {
                                    DisplayMsgAndRefresh(context, appWidgetId, StringConstant.msg_unlock_failed.ToLocalize());
                                }
                                else
                                {
                                    // For nested parking: an open level 2 entry (entered, not
                                    // exited) sends a level 2 exit; otherwise an entry gate (type
                                    // 1) sends a level 2 entry, and any other gate sends a level 1
                                    // exit.
                                    bool hasLevel2EntryRecord = TransactionHelper.Instance.HasLevel2EntryRecord();
                                    bool hasLevel2ExitRecord = TransactionHelper.Instance.HasLevel2ExitRecord();
                                    if (TransactionHelper.Instance.IsCurrentNestedParking())
                                    {
                                        if (hasLevel2EntryRecord && !hasLevel2ExitRecord)
                                        {
                                            // exit L2 - if it is a nest parking and the entrance is level 2
                                            await SendSPExitLevel2(parkingData, sGate, 3);
                                        }
                                        else if (sGate.type == 1)
                                        {
                                            // entry, send L2 - if it is a nest parking and the is an entry gate
                                            await SendSPEntryLevel2(parkingData, sGate, 3);
                                        }
                                        else
                                        {
                                            // exit, send L1 - if it is a nest parking and the is an exit gate
                                            await SendSPExitLevel1(sGate, 3);
                                        }
                                    }
                                    else
                                    {
                                        // exit, send L1 - if it is not a nest parking or the user has only entry L1
                                        await SendSPExitLevel1(sGate, 3);
                                    }

                                    DisplayMsgAndRefresh(context, appWidgetId, string.Format(StringConstant.msg_unlocked_successful.ToLocalize(), sGate.device.name));
                                }
                                IsBusy = false;
                            }, true);
                        }
                    }
                    else
                    {
                        DisplayMsgAndRefresh(context, appWidgetId, StringConstant.msg_empty_seasonpass.ToLocalize());
                    }
                }
                catch (Exception ex)
                {
                    // Errors in the tap path are only logged; no message view is pushed from here.
                    Console.WriteLine(ex);
                }
            }
            else if (AppWidgetManager.ActionAppwidgetUpdate.Equals(intent.Action)
                && widgetId > 0)
            {
                // Only refresh intents from this class carry a single positive widget id. System
                // update broadcasts carry the id array instead, which base.OnReceive below passes
                // to OnUpdate.
                SetupAppWidget(context, widgetId, appWidgetManager);
            }
            else if (intent.Action.Equals("android.bluetooth.adapter.action.STATE_CHANGED"))
            {
                // Defaults to -1 when the state extra is missing, which matches neither On nor
                // Off.
                int state = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
                // The in-between TurningOn and TurningOff states are skipped, so each switch
                // redraws the widgets once it has finished.
                if (state == (int)Android.Bluetooth.State.On || state == (int)Android.Bluetooth.State.Off)
                {
                    int[] refreshWidgetIds = appWidgetManager.GetAppWidgetIds(new ComponentName(context.PackageName, Java.Lang.Class.FromType(typeof(UnlockWidgetProvider)).Name));
                    if (refreshWidgetIds != null && refreshWidgetIds.Length > 0)
                    {
                        foreach (var id in refreshWidgetIds)
                        {
                            SetupAppWidget(context, id, appWidgetManager);
                        }
                    }
                }
            }

            // The base class passes the standard widget broadcasts (update with an id array,
            // enabled, disabled, deleted) to the overrides above; for other actions it does
            // nothing shown here.
            base.OnReceive(context, intent);
        }

        // Sends the level 1 entry, recursing on failure. The counter is lowered before each try,
        // so the default 3 allows exactly three sends, and a success stops the recursion.
        private async Task SendSPEntryLevel1(SelectedParkingData newParkingLotData, EntranceExitObj sEntranceExit, int attemptCounter = 3)
        {
            attemptCounter--;
            if (attemptCounter >= 0)
            {
                bool sent = await TransactionHelper.Instance.SendTxEntryLevel1(newParkingLotData, sEntranceExit.entranceExitId);
                if (!sent)
                {
                    await SendSPEntryLevel1(newParkingLotData, sEntranceExit, attemptCounter);
                }
            }
        }

        // Same retry scheme for the level 2 entry, passing the gate's own channel id;
        // ConfigureAwait(false) lets the rest run without the captured context.
        private async Task SendSPEntryLevel2(UserParkingDataObj parkingDetail, EntranceExitObj sEntranceExit, int attemptCounter = 3)
        {
            attemptCounter--;
            if (attemptCounter >= 0)
            {
                bool sent = await TransactionHelper.Instance.SendTxEntryLevel2(parkingDetail, sEntranceExit.entranceExitId, sEntranceExit.sChannelId).ConfigureAwait(false);
                if (!sent)
                {
                    await SendSPEntryLevel2(parkingDetail, sEntranceExit, attemptCounter);
                }
            }
        }

        // Same three-try scheme for the level 2 exit, using the gate's entrance/exit id and
        // channel id.
        private async Task SendSPExitLevel2(UserParkingDataObj parkingDetail, EntranceExitObj sEntranceExit, int attemptCounter = 3)
        {
            attemptCounter--;
            if (attemptCounter >= 0)
            {
                bool sent = await TransactionHelper.Instance.SendTxExitLevel2(parkingDetail, sEntranceExit.entranceExitId, sEntranceExit.sChannelId).ConfigureAwait(false);
                if (!sent)
                {
                    await SendSPExitLevel2(parkingDetail, sEntranceExit, attemptCounter);
                }
            }
        }

        // Sends the level 1 exit with the dwell time in seconds and retries like the others; the
        // transaction helper is reset only after a send that worked.
        private async Task SendSPExitLevel1(EntranceExitObj sEntranceExit, int attemptCounter = 3)
        {
            attemptCounter--;
            if (attemptCounter >= 0)
            {
                UserParkingDataObj parkingDetail = TransactionHelper.Instance.CurrentParkingDetail;
                // Dwell time is now minus timeIn, in seconds; for example, a timeIn ten minutes
                // ago gives 600. An empty timeIn uses 30, and timeIn is parsed with the current
                // culture.
                double dwellTime = string.IsNullOrEmpty(parkingDetail.timeIn) ? 30 : (DateTime.Now - Convert.ToDateTime(parkingDetail.timeIn)).TotalSeconds;
                bool sent = await TransactionHelper.Instance.SendTxExitLvl1(sEntranceExit.entranceExitId, true, Convert.ToInt32(dwellTime)).ConfigureAwait(false);
                if (sent)
                {
                    TransactionHelper.Instance.Reset();
                }
                else
                {
                    await SendSPExitLevel1(sEntranceExit, attemptCounter);
                }
            }
        }

        // Replaces the widget's view with the "unlocking" loading layout, hiding the list, message
        // and title while the Bluetooth unlock runs.
        private void WidgetSetLoadingMode(Context context, int appWidgetId)
        {
            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);
            RemoteViews view = new RemoteViews(context.PackageName, Resource.Layout.unlockwidget_layout);
            view.SetCharSequence(Resource.Id.widgetLoadingTextView, "setText", StringConstant.unlocking.ToLocalize());
            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Gone);
            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Gone);
            view.SetViewVisibility(Resource.Id.widgetLoadingLayout, ViewStates.Visible);
            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Gone);
            appWidgetManager.UpdateAppWidget(appWidgetId, view);
        }

        // Asks each instance's list to reload its rows without rebuilding the rest of the widget
        // view.
        private void UpdateWidgetViewData(Context context)
        {
            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);
            int[] refreshWidgetIds = appWidgetManager.GetAppWidgetIds(new ComponentName(context.PackageName, Java.Lang.Class.FromType(typeof(UnlockWidgetProvider)).Name));
            if (refreshWidgetIds != null && refreshWidgetIds.Length > 0)
            {
                foreach (var id in refreshWidgetIds)
                {
                    appWidgetManager.NotifyAppWidgetViewDataChanged(id, Resource.Id.widgetSPGateListView);
                }
            }
        }

        // async void, so callers go on at once. It shows the message on one widget, waits two
        // seconds, then redraws every instance with SetupAppWidget, which replaces the message.
        private async void DisplayMsgAndRefresh(Context context, int appWidgetId, string msg)
        {
            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);
            RemoteViews view = new RemoteViews(context.PackageName, Resource.Layout.unlockwidget_layout);
            view.SetCharSequence(Resource.Id.widgetMessageTextView, "setText", msg);

            // The loading layout is not set here, so the fresh RemoteViews leaves it at its layout
            // default.
            view.SetViewVisibility(Resource.Id.widgetSPGateListView, ViewStates.Invisible);
            view.SetViewVisibility(Resource.Id.widgetMessageLayout, ViewStates.Visible);
            view.SetViewVisibility(Resource.Id.widgetTitleBuildingLayout, ViewStates.Gone);
            appWidgetManager.UpdateAppWidget(appWidgetId, view);

            await Task.Delay(2000);

            int[] refreshWidgetIds = appWidgetManager.GetAppWidgetIds(new ComponentName(context.PackageName, Java.Lang.Class.FromType(typeof(UnlockWidgetProvider)).Name));
            if (refreshWidgetIds != null && refreshWidgetIds.Length > 0)
            {
                foreach (var id in refreshWidgetIds)
                {
                    SetupAppWidget(context, id, appWidgetManager);
                }
            }
        }

        // Returns false on the first permission in the BLE list that is denied; an empty list
        // returns true.
        private static bool IsBLEPermissionGrant(Context context)
        {
            string[] permissionRequiredList = DroidPermission.GetManifestList(AppPermission.BLE);
            foreach (string permission in permissionRequiredList)
            {
                var result = context.CheckSelfPermission(permission);
                if (result == Android.Content.PM.Permission.Denied)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
