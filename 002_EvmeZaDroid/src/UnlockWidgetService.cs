/*
 * Fills the rows of a home-screen widget list from a gate list stored as JSON under the
 * "WIDGET_DATA_KEY" preference. The service gives each widget-host request a factory. The factory
 * loads the list when it is built and again whenever the host reports a data change, and turns
 * each gate into a row showing its device name. Tapping a row sends a fill-in intent carrying an
 * int array of gate id, channel id and widget id, which Android merges into the collection's
 * pending-intent template.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using EvmeZa.Object;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Android.App;
using static Android.Content.ClipData;
using AndroidX.AppCompat.App;

namespace EvmeZa.Droid
{
    [Service(Permission = "android.permission.BIND_REMOTEVIEWS", Exported = true)]
    public class UnlockWidgetService : RemoteViewsService
    {
        public override IRemoteViewsFactory OnGetViewFactory(Intent intent)
        {
            return new GateButtonWidgetFactory(ApplicationContext, intent);
        }

        class GateButtonWidgetFactory : Java.Lang.Object, IRemoteViewsFactory
        {
            Context context;
            /// <summary>
            /// The list starts empty, so Count is 0 and the widget shows no rows when the
            /// preference is missing, empty or fails to parse on first load.
            /// </summary>
            List<EntranceExitObj> gateList = new List<EntranceExitObj>();
            int AppWidgetId;

            public int Count => gateList.Count;

            /// <summary>
            /// Row ids come from entranceExitId in GetItemId, so they stay stable only while each
            /// gate's id is unique in the list.
            /// </summary>
            public bool HasStableIds => true;

            public RemoteViews LoadingView => null;

            public int ViewTypeCount => 1;

            public GateButtonWidgetFactory(Context c, Intent intent)
            {
                context = c;
                // A missing extra gives 0, and that value is then put into every row's tap
                // payload.
                AppWidgetId = intent.GetIntExtra("appWidgetId", 0);

                try
                {
                    var jsonStr = Preferences.Get("WIDGET_DATA_KEY", null);
                    // A missing or empty entry keeps the current list; a parse failure is caught
                    // below and also keeps it.
                    if (!string.IsNullOrEmpty(jsonStr))
                        gateList = JsonConvert.DeserializeObject<List<EntranceExitObj>>(jsonStr);
                }

                catch (Exception e)
                {
                    Console.WriteLine(e);

                }
            }


            public long GetItemId(int position)
            {
                return gateList[position].entranceExitId;
            }


            public RemoteViews GetViewAt(int position)
            {
                RemoteViews gateWidgetView = new RemoteViews(context.PackageName, Resource.Layout.widget_gate_button);
                gateWidgetView.SetTextViewText(Resource.Id.gateName, gateList[position].device.name);

                var fillInIntent = new Intent();
                // The array order is gate id, channel id, widget id, and whoever reads this extra
                // must index it in that order.
                fillInIntent.PutExtra("com.welberix.parking.WIDGET_TAPPED_GATEINFO", new int[] { gateList[position].entranceExitId,
                                                                                                gateList[position].sChannelId,
                                                                                                AppWidgetId});
                gateWidgetView.SetOnClickFillInIntent(Resource.Id.widgetLayout, fillInIntent);

                return gateWidgetView;
            }

            public void OnCreate()
            {

                Console.WriteLine("On Create");
            }


            /// <summary>
            /// Called by the host after a data-change notification. It re-reads the preference, but
            /// an empty entry keeps the old rows rather than clearing them.
            /// </summary>
            public void OnDataSetChanged()
            {
                Console.WriteLine("onDataSetChange");
                try
                {
                    var jsonStr = Preferences.Get("WIDGET_DATA_KEY", null);
                    if (!string.IsNullOrEmpty(jsonStr))
                        gateList = JsonConvert.DeserializeObject<List<EntranceExitObj>>(jsonStr);
                }

                catch (Exception e)
                {
                    Console.WriteLine(e);

                }
            }


            public void OnDestroy()
            {
            }

        }

    }

}
