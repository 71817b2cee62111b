// Stand-in for the FFImageLoading.Forms package (not served here): the platform set-up call. No
// platform renderer is needed off a phone, so there is nothing to register.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
