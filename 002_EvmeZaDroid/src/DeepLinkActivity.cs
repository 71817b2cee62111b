/*
 * Receives VIEW intents with the evmeza scheme, points the same intent and its URI at
 * MainActivity, starts it, and finishes itself.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;

namespace EvmeZa.Droid
{
    [Activity(Label = "DeepLinkActivity", Exported = true)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "evmeza")]
    public class DeepLinkActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Android.Net.Uri uri = Intent.Data;

            if (uri != null)
            {
                // When this activity is the root of its task, NewTask is added along with
                // ReorderToFront; when it was launched inside an existing task, ReorderToFront
                // alone brings a running MainActivity to the front.
                if (IsTaskRoot)
                {
                    Intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ReorderToFront);

                    Intent.SetClass(this, typeof(MainActivity));
                    StartActivity(Intent);
                    this.Finish();
                }
                else
                {
                    Intent.AddFlags(ActivityFlags.ReorderToFront);

                    Intent.SetClass(this, typeof(MainActivity));
                    StartActivity(Intent);
                    this.Finish();
                }
            }
        }
    }
}
