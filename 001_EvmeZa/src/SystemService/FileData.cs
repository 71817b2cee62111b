/*
 * Wraps one picked or uploaded file, giving it a per-user upload name under an attachments folder
 * and, for JPG, JPEG and PNG files, a second resized copy held in memory. The content is not
 * stored here: every read calls the supplied stream factory, and DataArray copies the whole stream
 * into the byte array that the resizer, fetched through DependencyService, consumes. UpdateFile or
 * RenameAndResizeFile must run before FileName, FileNameFormatted or ResizedFile hold upload
 * values. After Dispose, the properties and GetStream throw ObjectDisposedException, and the
 * optional constructor callback runs once.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using EvmeZa.General;
using static EvmeZa.Constant.Constants;

namespace EvmeZa.SystemService
{
    public class FileData : IDisposable
    {
        private double _fileSize;
        private bool _isDisposed;
        private string _fileNameInDevice = "";
        private string _fileName = "";
        private string _fileExtension = "";
        private string _fileNameFormatted = "";
        private readonly Action<bool> _dispose;
        /// <summary>
        /// Called on every GetStream, so each read gets a fresh stream; it must be set before
        /// GetStream or DataArray is used, which the parameterless constructor alone does not do.
        /// </summary>
        private Func<Stream> _streamGetter;

        /// <summary>
        /// The smaller copy built by a rename call; null when the extension is not an image type or
        /// renameOnly was passed.
        /// </summary>
        private FileData _resizedFile;

        /// <summary>
        /// Binary megabyte (1024 × 1024 bytes), used by fileSizeToMB when not on iOS.
        /// </summary>
        private static readonly long MiB = 1048576;

        public FileData()
        {
        }

        /// <summary>
        /// fileExtension is expected without a leading dot, since the rename methods insert the "."
        /// themselves. The dispose callback, if any, receives true from Dispose and false from the
        /// finalizer.
        /// </summary>
        public FileData(string fileNameInDevice, string fileExtension, double fileSize,  Func<Stream> streamGetter, Action<bool> dispose = null)
        {         
            _fileNameInDevice = fileNameInDevice;
            _fileExtension = fileExtension;
            _fileSize = fileSize;
            _dispose = dispose;
            _streamGetter = streamGetter;
        }

        public async Task<FileData> UpdateFile(string uid)
        {
            // Example with the default format and uid "42": the name becomes
            // "{User_ID}-42-{hash}.jpg", and FileNameFormatted prefixes it with ATTACHMENT_FOLDER
            // and "/".
            _fileName = renameFile(uid) + "." + FileExtension;
            _fileNameFormatted = ATTACHMENT_FOLDER + "/" + FileName;

            // The test ignores case, so "JPG" and "Png" also qualify; any other type clears
            // ResizedFile so a copy from an earlier call does not linger.
            if(string.Equals(_fileExtension, "jpg", StringComparison.CurrentCultureIgnoreCase) || string.Equals(_fileExtension, "jpeg", StringComparison.CurrentCultureIgnoreCase) || string.Equals(_fileExtension, "png", StringComparison.CurrentCultureIgnoreCase))
            {
                // DataArray reads the whole original into memory first; 1080 is passed as the size
                // argument, the same default RenameAndResizeFile uses.
                byte[] resizedByte = await DependencyService.Get<IImageResizer>().ResizeImage(null, DataArray, 1080);

                // The copy's stream factory wraps the same captured byte array in a new
                // MemoryStream per call, so it can be read repeatedly; it gets no dispose
                // callback, device name or extension.
                this._resizedFile = new FileData()
                {
                    FileSize = resizedByte.Length,
                    _streamGetter = () =>
                    {
                        return new System.IO.MemoryStream(resizedByte);
                    },
                    _fileName = renameFile(uid, NameFormat.Default, true) + "." + FileExtension
                };

                this._resizedFile._fileNameFormatted = ATTACHMENT_FOLDER + "/" + _resizedFile._fileName;
            }
            else
            {
                _resizedFile = null;
            }

            return this;
        }

        /// <summary>
        /// Leaves the current instance untouched and returns an independent copy carrying the
        /// device name and extension; the copy's FileNameFormatted and ResizedFile stay at their
        /// defaults.
        /// </summary>
        public async Task<FileData> GenerateResizeFile(int fileSize)
        {

            byte[] resizedByte = await DependencyService.Get<IImageResizer>().ResizeImage(null, DataArray, fileSize);

            var FileData =  new FileData()
            {
                _fileNameInDevice = this._fileNameInDevice,
                _fileExtension = this._fileExtension,
                FileSize = resizedByte.Length,
                _streamGetter = () =>
                {
                    return new System.IO.MemoryStream(resizedByte);
                },
                _fileName = this._fileName
            };

            return FileData;
        }

        /// <summary>
        /// Called with only uid, this matches UpdateFile. An altResize of -1 selects 1080;
        /// renameOnly skips reading the content entirely and clears ResizedFile.
        /// </summary>
        public async Task<FileData> RenameAndResizeFile(string uid, int altResize = -1, string customDirectory = "", NameFormat nameFormat = NameFormat.Default, bool renameOnly = false)
        {
            _fileName = renameFile(uid, nameFormat) + "." + FileExtension;
            // A non-empty customDirectory is prepended verbatim, so it must end with its own
            // separator; only the default path adds "/".
            _fileNameFormatted = (customDirectory != "" ? customDirectory : ATTACHMENT_FOLDER + "/" )+ FileName;

            if (!renameOnly)
            {
                if (string.Equals(_fileExtension, "jpg", StringComparison.CurrentCultureIgnoreCase) || string.Equals(_fileExtension, "jpeg", StringComparison.CurrentCultureIgnoreCase) || string.Equals(_fileExtension, "png", StringComparison.CurrentCultureIgnoreCase))
                {
                    byte[] resizedByte = await DependencyService.Get<IImageResizer>().ResizeImage(null, DataArray, altResize != -1 ? altResize : 1080);

                    this._resizedFile = new FileData()
                    {
                        FileSize = resizedByte.Length,
                        _streamGetter = () =>
                        {
                            return new System.IO.MemoryStream(resizedByte);
                        },
                        _fileName = renameFile(uid, nameFormat, true) + "." + FileExtension
                    };

                    this._resizedFile._fileNameFormatted = (customDirectory != "" ? customDirectory : ATTACHMENT_FOLDER + "/") + _resizedFile._fileName;
                }
                else
                {
                    _resizedFile = null;
                }
            }
            else
            {
                _resizedFile = null;
            }

            return this;
        }

        /// <summary>
        /// Builds both original and resized names; isResized tells them apart only for Image
        /// ("_Ori" marks the original) and Default (attachment_resize marks the copy). GUID,
        /// ProfilePhoto and Attachment ignore it.
        /// </summary>
        private string renameFile(string uid, NameFormat nameFormat = NameFormat.Default, bool isResized = false)
        {
            switch (nameFormat)
            {
                case NameFormat.Image:
                    {
                        string uidRename = SettingInfo.User_ID + "-" + uid;

                        // Keeps only the first 10 characters of the hash; the name depends solely
                        // on User_ID and uid, so the same uid always yields the same name.
                        return uidRename + "-" + CommonService.MD5Hash(uidRename).Substring(0, 10) + (isResized ? string.Empty : "_Ori");
                    }
                case NameFormat.GUID:
                    {
                        // A new GUID per call, so an original and its resized copy get unrelated
                        // names under this format.
                        return Guid.NewGuid().ToString();
                    }
                case NameFormat.ProfilePhoto:
                    {
                        // The hash input includes the current UTC time, so calls made at different
                        // seconds give different names.
                        string uidRename = SettingInfo.User_ID + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

                        return SettingInfo.User_ID + "-" + CommonService.MD5Hash(uidRename);
                    }
                case NameFormat.Attachment:
                    {
                        string uidRename = SettingInfo.User_ID + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                        // A device name longer than 15 characters is cut, so
                        // "receipt_from_parking.pdf" becomes "receipt_from_pa_"; a null device
                        // name adds nothing.
                        var NameInDevice = _fileNameInDevice != null ? (FileNameInDevice.Length > 15 ? _fileNameInDevice.Substring(0, 15) : _fileNameInDevice) + "_" : "";

                        return NameInDevice + "Attachment_" + CommonService.MD5Hash(uidRename);
                    }
                default:
                    {
                        string uidRename = SettingInfo.User_ID + "-" + uid;
                        // The hash covers User_ID and the current UTC time rather than uid; uid
                        // appears only in the readable prefix.
                        string filename = SettingInfo.User_ID + "-" + DateTime.UtcNow.ToString("yyyy-mm-dd HH:mm:ss");

                        return uidRename + "-" + CommonService.MD5Hash(filename) + (isResized ? attachment_resize : string.Empty);
                    }
            }
        }

        /// <summary>
        /// Copies from the stream's current position to its end; the caller keeps ownership of
        /// input and must dispose it.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }        

        /// <summary>
        /// Each access opens a fresh stream, copies it whole and disposes it, so repeated reads
        /// repeat the full copy.
        /// </summary>
        public byte[] DataArray {
            get {
                using(var stream = GetStream())
                    return ReadFully(stream);               
            }
        }

        /// <summary>
        /// This and the following properties share one guard: once disposed, both reading and
        /// writing throw ObjectDisposedException.
        /// </summary>
        public string FileNameInDevice {
            get {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                return _fileNameInDevice;
            }

            set {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                _fileNameInDevice = value;
            }
        }

        public string FileNameFormatted {
            get {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                return _fileNameFormatted;
            }

            set {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                _fileNameFormatted = value;
            }
        }

        public string FileName {
            get {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                return _fileName;
            }

            set {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                _fileName = value;
            }
        }

        public string FileExtension {
            get {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                return _fileExtension;
            }

            set {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                _fileExtension = value;
            }
        }

        public double FileSize {
            get {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                return _fileSize;
            }

            set {
                if (_isDisposed) {
                    throw new ObjectDisposedException(null);
                }
                _fileSize = value;
            }
        }

        public FileData ResizedFile
        {
            get
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(null);
                }

                return _resizedFile;
            }

            set
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(null);
                }
                _resizedFile = value;
            }
        }

        public Stream GetStream() {
            if (_isDisposed) {
                throw new ObjectDisposedException(null);
            }
            return _streamGetter.Invoke();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is set before the callback runs, so a second Dispose or a later finalizer never
        /// invokes the callback again.
        /// </summary>
        private void Dispose(bool disposing) {
            if (_isDisposed) {
                return;
            }
            _isDisposed = true;
            _dispose?.Invoke(disposing);
        }

        ~FileData() {
            Dispose(false);
        }

        /// <summary>
        /// Divides by 1,048,576 when not on iOS and by 1,000,000 on iOS: 2,097,152 bytes gives 2.0
        /// elsewhere and 2.097152 on iOS.
        /// </summary>
        public static double fileSizeToMB(long file)
        {
            double fileSize = double.Parse(file.ToString());

            return CommonService.IsIOS ? (fileSize / 1000000): (fileSize / MiB);
        }        
    }
}
