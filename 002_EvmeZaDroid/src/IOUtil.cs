using System.IO;
using Android.Content;
using Android.Provider;

namespace EvmeZa.Droid
{
    /// <summary>
    /// Reads a file the phone handed back by its URI.
    /// </summary>
    public static class IOUtil
    {
        public static byte[] readFile(Context context, Android.Net.Uri uri)
        {
            using (Stream input = context.ContentResolver.OpenInputStream(uri))
            using (var buffer = new MemoryStream())
            {
                input.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// The display name the content provider gives, else the last part of the URI's path.
        /// </summary>
        public static string GetFileName(Context context, Android.Net.Uri uri)
        {
            var cursor = context.ContentResolver.Query(uri, null, null, null, null);
            if (cursor != null && cursor.MoveToFirst())
            {
                int index = cursor.GetColumnIndex(IOpenableColumns.DisplayName);
                if (index >= 0)
                {
                    return cursor.GetString(index);
                }
            }
            return Path.GetFileName(uri.Path);
        }
    }
}
