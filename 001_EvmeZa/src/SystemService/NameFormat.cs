/*
 * File naming styles, from default through image, profile photo and attachment to GUID.
 */
using System.IO.Compression;

namespace EvmeZa.SystemService
{
    public enum NameFormat
    {
        Default,
        Image,
        ProfilePhoto,
        Attachment,
        GUID
    }
}
