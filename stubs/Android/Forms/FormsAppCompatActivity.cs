// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity (only in the MonoAndroid build
// of the package): the activity that hosts the Forms application on the headless platform.
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        private Application application;
        private bool started;

        /// <summary>Makes the application current and shows its main page.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application;
            Platform.LoadApplication(this, application);
        }

        /// <summary>The pages get the back key first (a modal page, then the main page's navigation).</summary>
        public override void OnBackPressed()
        {
            if (!Platform.SendBackPressed())
                base.OnBackPressed();
        }

        protected internal override void OnPause()
        {
            application?.SendSleep();
            base.OnPause();
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            if (application == null)
                return;
            if (started)
            {
                application.SendResume();
            }
            else
            {
                started = true;
                application.SendStart();
            }
        }
    }
}
