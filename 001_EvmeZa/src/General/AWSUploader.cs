/*
 * Uploads local files to the S3 bucket named in TTHttp, either one at a time or as batches queued
 * on a single shared uploader. Each S3Uploads batch holds files and a callback. StartUploadQueue
 * takes the first batch and uploads its pending files one after another on a background task. When
 * a batch has no pending files left, its callback runs, the batch is removed, and the next batch
 * starts. The IsUploading flag is shared between the starting, stopping and uploading code, and
 * clearing it stops the chain before its next file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EvmeZa.Utils;
using Amazon.S3.Model;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeZa.General
{
    /// <summary>
    /// Describes one file to upload: its object name, key prefix and local path.
    /// </summary>
    public class S3File
    {
        public string FileName { get; set; }
        public string FolderPath { get; set; }
        public string AbsoluteLocalPath { get; set; }
        /// <summary>
        /// Set from the result of each queued upload, and the queue always picks the first file
        /// where this is still false.
        /// </summary>
        public bool IsUploaded = false;

        public S3File(string fileName, string folderName, string absolutePath)
        {
            FileName = fileName;
            FolderPath = folderName;
            AbsoluteLocalPath = absolutePath;
        }
    }

    public class S3Uploads
    {
        public List<S3File> s3Files { get; set; } = new List<S3File>();
        /// <summary>
        /// Called once a batch has no file left whose IsUploaded is false.
        /// </summary>
        public Action uploadedHandler { get; set; }
    }

    public class AWSUploader
    {
        private Amazon.S3.IAmazonS3 S3Client;
        private static AWSUploader _instance;
        private List<S3Uploads> S3Queues;
        private S3Uploads currentQueue;
        private Task initConnection;
        private Task uploadChain;

        private bool _IsUploading;

        /// <summary>
        /// The uploader is created on first access and reused afterwards.
        /// </summary>
        public static AWSUploader Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AWSUploader();

                return _instance;
            }
        }

        private AWSUploader()
        {
            // The constructor returns before the bucket check or creation has finished, and each
            // upload waits for it.
            initConnection = InitConnection();
            S3Client = AWSUtils.S3Client;
            S3Queues = new List<S3Uploads>();
        }

        private async Task InitConnection()
        {
            try
            {
                var isExist = await AWSUtils.BucketExist();
                if (!isExist) await AWSUtils.CreateBucket(null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }

        public bool IsUploading
        {
            get { return _IsUploading; }
        }

        public void AddToUploadQueue(S3Uploads newQueue)
        {
            S3Queues.Add(newQueue);
        }

        public void RemoveFromUploadQueue(S3Uploads newQueue)
        {
            if (S3Queues.Contains(newQueue)) S3Queues.Remove(newQueue);
        }

        public void StartUploadQueue()
        {
            // A call while uploading is already flagged, or while a stopped chain is still on its
            // file, does nothing, which keeps a second chain from running on the same batch.
            if (!_IsUploading && (uploadChain == null || uploadChain.IsCompleted))
            {
                if (S3Queues.Count > 0)
                {
                    _IsUploading = true;
                    currentQueue = S3Queues[0];
                    
                    // The upload chain runs on the thread pool, and the call returns at once
                    // without waiting for it. An error ends the chain and clears the flag.
                    uploadChain = Task.Run(async ()=>{
                        try
                        {
                            await UploadQueuedFile();
                        }
                        catch (Exception e)
                        {
                            _IsUploading = false;
                            Console.WriteLine(e.StackTrace);
                        }
                    });
                }
            }
        }

        public void StopUploadQueue()
        {
            _IsUploading = false;
        }

        /// <summary>
        /// Uploads outside the queue and does not change IsUploaded on the file.
        /// </summary>
        public async Task<bool> UploadFile(S3File file)
        {
            var uploadedResult = await UploadToS3(file);
            return uploadedResult;
        }

        private async Task UploadQueuedFile()
        {
            // Checked before every file, so StopUploadQueue takes effect before the next upload
            // starts.
            if (!_IsUploading)
                return;

            var s3File = currentQueue.s3Files.Where(x => !x.IsUploaded).FirstOrDefault();

            if (s3File != null)
            {
                var uploadedResult = await UploadToS3(s3File);
                // A failed upload leaves IsUploaded false and ends the chain, so the same file is
                // chosen again when the queue is next started.
                s3File.IsUploaded = uploadedResult;
                if (!uploadedResult)
                {
                    _IsUploading = false;
                    return;
                }
                await UploadQueuedFile(); //Recursively call
            }
            else
            {
                // The batch is removed only after its callback has run.
                currentQueue.uploadedHandler?.Invoke();
                S3Queues.Remove(currentQueue);

                if (S3Queues.Count > 0)
                {
                    currentQueue = S3Queues[0];
                    await UploadQueuedFile(); //Recursively call
                }
                else
                {
                    _IsUploading = false;
                }
            }
        }

        private async Task<bool> UploadToS3(S3File s3File)
        {
            try
            {
                await initConnection;
                // The key joins FolderPath and FileName with no separator, so the folder must end
                // in a slash, for example "photos/" and "a.jpg" give "photos/a.jpg". Objects get
                // the PublicRead canned ACL. Only AmazonS3Exception is caught and turned into
                // false, and any other exception propagates.
                var response = await S3Client.PutObjectAsync(new PutObjectRequest()
                {
                    BucketName = TTHttp.BUCKET_NAME,
                    FilePath = s3File.AbsoluteLocalPath,
                    Key = s3File.FolderPath + s3File.FileName,
                    CannedACL = Amazon.S3.S3CannedACL.PublicRead,
                });

                Console.WriteLine("File uploaded to " + TTHttp.DOMAIN_S3 + "/" + TTHttp.BUCKET_NAME + "/" + s3File.FolderPath + s3File.FileName);
                return true;
            }
            catch(Amazon.S3.AmazonS3Exception s3Exception)
            {
                Console.WriteLine("Failed uploading to S3 Bucket");
                Console.WriteLine(s3Exception.StackTrace);
                return false;
            }
        }
    }
}
