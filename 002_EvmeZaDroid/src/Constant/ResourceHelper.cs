/*
 * Exposes the Android resource IDs for the launcher icon, a push color and two drawables as static
 * properties, so shared code can read them through one class instead of the generated Resource
 * class.
 */
namespace EvmeZa.Droid.Constant
{
    public static class ResourceHelper
    {
        public static int ic_launcher
        {
            get
            {
                return Resource.Mipmap.ic_launcher;
            }
        }

        public static int push_color
        {
            get
            {
                return Resource.Color.push_color;
            }
        }

        public static int icn_fcm
        {
            get
            {
                return Resource.Drawable.icn_fcm;
            }
        }

        public static int header_gradient
        {
            get
            {
                return Resource.Drawable.header_gradient;
            }
        }
    }
}
