/*
 * Pairs an integer index with a list of S3File items.
 */
using System.Collections.Generic;
using EvmeZa.General;

namespace EvmeZa.Pages
{
    public class HolderS3File
    {
        public int index { get; set; }

        /// <summary>
        /// Starts empty rather than null, so items can be added directly.
        /// </summary>
        public List<S3File> s3Files { get; set; } = new List<S3File>();
    }
}
