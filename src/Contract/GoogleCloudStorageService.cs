using Google;
using Google.Cloud.Storage.V1;
using Google.Apis.Auth.OAuth2;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Models;
using System;
using System.Dynamic;
using System.IO;
using System.Threading.Tasks;
using Google.Apis.Storage.v1.Data;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Hosting;
using Google.Apis.Storage.v1;
using Shared.Helper;

namespace Infrastructure.Services.Contract
{
    /// <summary>
    /// Wraps Google Cloud Storage access for a private and a public bucket named in the app
    /// settings. Most methods return an ExpandoObject with Status, Message and sometimes Url, but
    /// the private upload and the signed link throw on failure.
    /// </summary>
    public class GoogleCloudStorageService : IGoogleCloudStorageService
    {

        private readonly AppSettingsDto _options;
        private readonly IHostingEnvironment hostingEnvironment;
        private readonly ILogger<GoogleCloudStorageService> _logger;
        private readonly MimeTypeResolver mimeTypeResolver;
        private readonly GoogleCredential _googleCredential;


        /// <summary>
        /// The credential is loaded once here from the configured key file and shared by every
        /// call; a missing or unreadable file is logged and rethrown, so the service cannot be
        /// constructed without it.
        /// </summary>
        public GoogleCloudStorageService(IOptions<AppSettingsDto> options, IHostingEnvironment hostingEnvironment, ILogger<GoogleCloudStorageService> logger, MimeTypeResolver mimeTypeResolver)
        {
            _options = options.Value;
            this.hostingEnvironment = hostingEnvironment;
            this._logger = logger;
            this.mimeTypeResolver = mimeTypeResolver;

            // Initialize Google Cloud Storage credentials
            try
            {
                if (Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") == this.hostingEnvironment.EnvironmentName)
                {
                    _googleCredential = GoogleCredential.FromFile(_options.GCPBucketConfig.GCPStorageAuthFile);
                }
                else
                {
                    //use a service account key for local development
                    _googleCredential = GoogleCredential.FromFile(_options.GCPBucketConfig.GCPStorageAuthFile);
                }

            }
            catch (Exception e)
            {
                // The message is logged before rethrowing so a start-up failure leaves a trace
                // even if the exception is swallowed further up.
                _logger.LogError(e.Message ?? "");
                throw;
            }

        }

        /// <summary>
        /// Removes one object from the private bucket by default, or from the public bucket when
        /// isPrivate is false. Errors are never thrown; they come back as Status 500 with no
        /// Message set.
        /// </summary>
        public async Task<ExpandoObject> DeleteFileAsync(string fileNameToDelete, bool isPrivate = true)
        {
            dynamic response = new ExpandoObject();
            try
            {
                // Each operation creates and disposes its own client from the shared credential.
                using (var storageClient = StorageClient.Create(_googleCredential))
                {
                    // If the file is private use the private bucket, otherwise use the public bucket
                    if (isPrivate)
                        await storageClient.DeleteObjectAsync(_options.GCPBucketConfig.GoogleCloudStorageBucketName, fileNameToDelete);
                    else
                        await storageClient.DeleteObjectAsync(_options.GCPBucketConfig.GoogleCloudStoragePublicBucketName, fileNameToDelete);
                }

                //Log
                _logger.LogInformation("File " + fileNameToDelete + " deleted");

                response.Status = 200;
                response.Message = "File " + fileNameToDelete + " deleted.";
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error occurred while deleting file {fileNameToDelete}: {ex.Message}");
                response.Status = 500;
            }
            return response;
        }

        /// <summary>
        /// Obtains a singed url to securely access the private files the GCP private storage bucket.
        /// </summary>
        /// <param name="fileNameToRead">The name of the file in the google cloud storages</param>
        /// <returns>A temporal url that can be used to access the file, if the operarion fails an exception will be thrown</returns>
        public async Task<string> GetSignedUrlAsync(string fileNameToRead, bool isPrivate = true, int timeOutInMinutes = 30)
        {
            try
            {
                // Signing needs a service account key; if the loaded credential wraps any other
                // kind, the cast yields null and the failure ends up in the catch below, so
                // callers see an exception rather than a status object.
                var urlSigner = UrlSigner.FromServiceAccountCredential(_googleCredential.UnderlyingCredential as ServiceAccountCredential);

                // The same bucket choice as DeleteFileAsync: private unless isPrivate is false.
                var bucketName = isPrivate ? _options.GCPBucketConfig.GoogleCloudStorageBucketName : _options.GCPBucketConfig.GoogleCloudStoragePublicBucketName;
                var url = await urlSigner.SignAsync(bucketName, fileNameToRead, TimeSpan.FromMinutes(timeOutInMinutes));

                //Log
                _logger.LogInformation("Signed url obtained for file " + fileNameToRead);

                return url.ToString();
            }
            catch (Exception ex)
            {
                //Log
                _logger.LogError($"Error occured while obtaining signed url for file {fileNameToRead}: {ex.Message}");
                // Unlike the delete, copy and public upload methods, a failure here is rethrown as
                // an exception instead of being reported through a status field, so callers must
                // catch it.
                throw new Exception($"Error occured while obtaining signed url for file {fileNameToRead}: {ex.Message}");
            }
        }

        /// <summary>
        /// Duplicates a private-bucket object under a new name. Failures come back as Status 500
        /// with the error text in Message.
        /// </summary>
        public async Task<ExpandoObject> DuplicateFileAsync(string sourceFileName, string destinationFileName)
        {
            dynamic response = new ExpandoObject();
            try
            {
                using (var storageClient = StorageClient.Create(_googleCredential))
                {
                    // Source and destination are both in the private bucket; an existing object
                    // named destinationFileName is replaced by the copy.
                    var duplicatedObject = await storageClient.CopyObjectAsync(_options.GCPBucketConfig.GoogleCloudStorageBucketName, sourceFileName, _options.GCPBucketConfig.GoogleCloudStorageBucketName, destinationFileName);

                    //Log
                    _logger.LogInformation("File " + sourceFileName + " duplicated to " + destinationFileName);

                    response.Status = 200;
                    response.Message = $"File {sourceFileName} duplicated to {destinationFileName}.";
                    // MediaLink is the API download endpoint for the copy, and reading it still
                    // depends on the bucket's access rules.
                    response.Url = duplicatedObject.MediaLink; // Public URL to access the file
                }
            }
            catch (Exception e)
            {
                //Log
                _logger.LogError($"Error occurred while duplicating file {sourceFileName}: {e.Message}");

                response.Status = 500;
                response.Message = $"Error occurred while duplicating file {sourceFileName}: {e.Message}";
            }

            return response;
        }

        /// <summary>
        /// Uploads a file to GCP private storage bucket.
        /// </summary>
        /// <param name="fileToUpload">File to upload to GCS</param>
        /// <param name="fileNameToSave">The name of the file as it will be saved in the storage</param>
        /// <param name="contentType">the content type of the file, if null will use the one in the source file</param>
        /// <returns>An object with the operation result</returns>
        public async Task<ExpandoObject> UploadFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null)
        {
            dynamic response = new ExpandoObject();
            try
            {
                //Log
                this._logger.LogInformation("Uploading: file " + fileNameToSave + " to storage " + _options.GCPBucketConfig.GoogleCloudStorageBucketName);

                using (var memoryStream = new MemoryStream())
                {
                    await fileToUpload.CopyToAsync(memoryStream);
                    // CopyToAsync leaves the position at the end; without the rewind the upload
                    // would read zero bytes and store an empty object.
                    memoryStream.Position = 0;

                    using (var storageClient = StorageClient.Create(_googleCredential))
                    {

                        dynamic uploadResult;

                        // An explicit content type overrides whatever the client sent with the
                        // form file; when null, the form file's own type is stored.
                        if (contentType != null)
                        {
                            uploadResult = await storageClient.UploadObjectAsync(_options.GCPBucketConfig.GoogleCloudStorageBucketName, fileNameToSave, contentType, memoryStream);
                        }
                        else
                        {
                            uploadResult = await storageClient.UploadObjectAsync(_options.GCPBucketConfig.GoogleCloudStorageBucketName, fileNameToSave, fileToUpload.ContentType, memoryStream);
                        }

                        //Log
                        this._logger.LogInformation("Uploaded: file " + fileNameToSave + " to storage " + _options.GCPBucketConfig.GoogleCloudStorageBucketName);

                        response.Status = 200;
                        response.Message = $"File uploaded successfully.";
                        response.Url = uploadResult.MediaLink; // Public URL to access the file
                    }
                }
            }
            catch (Exception ex)
            {
                //Log
                this._logger.LogError($"Error while uploading file {fileNameToSave}: {ex.Message}");
                // A failure here is rethrown rather than reported as Status 500, so callers of the
                // private upload must handle exceptions, unlike callers of UploadPublicFileAsync.
                throw new Exception($"Error while uploading file {fileNameToSave}: {ex.Message}");
            }

            return response;
        }

        /// <summary>
        /// Uploads a file to GCP public storage bucket.
        /// </summary>
        /// <param name="fileToUpload">File to upload to GCS</param>
        /// <param name="fileNameToSave">The name of the file as it will be saved in the storage</param>
        /// <param name="contentType">the content type of the file, if null will use the one in the source file</param>
        /// <returns>An object with the operation result</returns>
        public async Task<ExpandoObject> UploadPublicFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null)
        {
            dynamic response = new ExpandoObject();
            try
            {
                // Log
                this._logger.LogInformation("Uploading: file " + fileNameToSave + " to storage " + _options.GCPBucketConfig.GoogleCloudStoragePublicBucketName);

                using (var memoryStream = new MemoryStream())
                {
                    await fileToUpload.CopyToAsync(memoryStream);
                    memoryStream.Position = 0; // Reset position to the beginning of the stream

                    using var storageClient = StorageClient.Create(_googleCredential);
                    await storageClient.UploadObjectAsync(
                         new Google.Apis.Storage.v1.Data.Object
                         {
                             Bucket = _options.GCPBucketConfig.GoogleCloudStoragePublicBucketName,
                             Name = fileNameToSave,
                             ContentType = contentType ?? fileToUpload.ContentType // Use the provided content type or default to the file's content type
                         }, memoryStream);


                    // Log
                    this._logger.LogInformation("Uploaded: file " + fileNameToSave + " to storage " + _options.GCPBucketConfig.GoogleCloudStoragePublicBucketName);

                    response.Status = 200;
                    response.Message = $"File uploaded successfully.";
                    response.Url = "https://storage.googleapis.com/" + _options.GCPBucketConfig.GoogleCloudStoragePublicBucketName + "/" + fileNameToSave; // Return the public URL of the uploaded file

                }
            }
            catch (GoogleApiException e)
            {
                // Log
                this._logger.LogError("Google API Error while uploading file " + fileNameToSave + ": " + e.Message);
                response.Status = 500;
                response.Message = $"Google API Error while uploading file {fileNameToSave}: {e.Message}";
            }
            catch (Exception ex)
            {
                // Log
                this._logger.LogError($"Error while uploading file {fileNameToSave}: {ex.Message}");
                response.Status = 500;
                response.Message = $"Error while uploading file {fileNameToSave}: {ex.Message}";
            }
            return response;
        }

        /// <summary>
        /// Uploads a file in base64 to GCP private storage bucket.
        /// </summary>
        /// <param name="base64String">The file stored in a base64 string</param>
        /// <param name="fileNameToSave">The name of the file as it will be saved in the storage</param>
        public async Task<ExpandoObject> UploadBase64FileAsync(string base64String, string fileNameToSave)
        {
            dynamic response = new ExpandoObject();
            try
            {
                // Malformed base64 throws FormatException here, which the catch reports as Status
                // 400, as it does for every other failure in this method, including storage
                // errors.
                var fileBytes = Convert.FromBase64String(base64String);

                // The stream wraps the decoded array directly and starts at position 0, so no
                // rewind is needed before uploading.
                using (var memoryStream = new MemoryStream(fileBytes))
                {
                    //Resolve file mime type
                    string contentType = mimeTypeResolver.GetMimeType(Path.GetExtension(fileNameToSave));

                    using (var storageClient = StorageClient.Create(_googleCredential))
                    {
                        var uploadResult = await storageClient.UploadObjectAsync(_options.GCPBucketConfig.GoogleCloudStorageBucketName, fileNameToSave, contentType, memoryStream);

                        //Log
                        this._logger.LogInformation("Uploaded: file " + fileNameToSave + " to storage " + _options.GCPBucketConfig.GoogleCloudStorageBucketName);

                        response.Status = 200;
                        response.Message = $"File uploaded successfully.";
                        response.Url = uploadResult.MediaLink; // Public URL to access the file
                    }
                }
            }
            catch (Exception ex)
            {
                //Log
                this._logger.LogError($"Error while uploading file {fileNameToSave}: {ex.Message}");
                response.Status = 400;
                response.Message = $"Error while uploading file {fileNameToSave}: {ex.Message}";
            }
            return response;
        }
    }
}
