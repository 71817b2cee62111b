/*
 * Reads a whole file the device picked (an offline payment proof) so it can be sent as a form part.
 */
using System.IO;
using System.Threading.Tasks;

namespace EvmeZa.General
{
    public static class FileOps
    {
        public static async Task<byte[]> ReadFully(string path)
        {
            using (var file = File.OpenRead(path))
            using (var memory = new MemoryStream())
            {
                await file.CopyToAsync(memory).ConfigureAwait(false);
                return memory.ToArray();
            }
        }
    }
}
