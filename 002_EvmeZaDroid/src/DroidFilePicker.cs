using Android.Content;

namespace EvmeZa.Droid
{
    /// <summary>
    /// Builds the intent that asks the phone for a file, and names the file a camera shot is saved
    /// to; MainActivity.OnActivityResult reads what comes back.
    /// </summary>
    public static class DroidFilePicker
    {
        const string ActionGetContent = "android.intent.action.GET_CONTENT";
        const string CategoryOpenable = "android.intent.category.OPENABLE";

        public static Java.IO.File GetTempFile(Context context)
        {
            return new Java.IO.File(context.GetExternalFilesDir(null), "picked_photo.jpg");
        }

        /// <summary>
        /// Pictures only, except for the selections that also take documents.
        /// </summary>
        public static Intent GetPickImageIntent(Context context, EnumFileSelection type)
        {
            var pick = new Intent(ActionGetContent);
            pick.AddCategory(CategoryOpenable);
            pick.SetType(type == EnumFileSelection.ImageandPDF || type == EnumFileSelection.Mix ? "*/*" : "image/*");
            return Intent.CreateChooser(pick, null);
        }
    }
}
