/*
 * Image resizing contract that takes a URL, raw bytes and a maximum size, plus a call to cancel a
 * download.
 */
using System.Threading.Tasks;

namespace EvmeZa.SystemService
{
    public interface IImageResizer
    {
        Task<byte[]> ResizeImage(string url, byte[] fileBytes, int maxSize);
        void cancelDownload();
    }
}
