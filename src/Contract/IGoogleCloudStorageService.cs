using Microsoft.AspNetCore.Http;
using System.Dynamic;

namespace Infrastructure.Services.Contract
{
    /// <summary>
    /// Results are ExpandoObject, so their members are known only at run time. isPrivate defaults
    /// to true, which matches UploadFileAsync. A file saved with UploadPublicFileAsync needs
    /// isPrivate set to false when it is deleted or signed.
    /// </summary>
    public interface IGoogleCloudStorageService
    {
        /// <param name="fileNameToDelete">Name of file using which it was saved to cloud</param>
        /// <param name="isPrivate">Set true is the file is marked private while upload</param>
        Task<ExpandoObject> DeleteFileAsync(string fileNameToDelete, bool isPrivate = true);

        /// <param name="fileNameToRead">Name of file using which it was saved to cloud</param>
        /// <param name="isPrivate">Set true is the file is marked private while upload</param>
        /// <param name="timeOutInMinutes">No of minutes before which link will gets expired</param>
        Task<string> GetSignedUrlAsync(string fileNameToRead, bool isPrivate = true, int timeOutInMinutes = 30);

        /// <summary>
        /// Has no isPrivate or contentType option, unlike the IFormFile uploads, so the
        /// implementation alone decides its visibility.
        /// </summary>
        Task<ExpandoObject> UploadBase64FileAsync(string base64String, string fileNameToSave);

        /// <summary>
        /// Copy a file and save it witha different name.
        /// </summary>
        /// <param name="sourceFileName">Source file name</param>
        /// <param name="destinationFileName">Destination File name</param>
        Task<ExpandoObject> DuplicateFileAsync(string sourceFileName, string destinationFileName);

        /// <summary>
        /// Uploads the provided file to google cloud storage
        /// </summary>
        /// <param name="fileToUpload">Object of type <see cref="IFormFile"/> for the file to upload</param>
        /// <param name="fileNameToSave">File name to save is optional. If it's null then existing name will be used. 
        /// It's allow to save with a different name.
        /// File name can also be provided with complete path</param>
        /// <param name="contentType">Optional. Although system will try to find out the content type but if need can set the content type explicitly.</param>
        /// <remarks>Uploaded file will be marked as a private. Use <see cref="UploadPublicFileAsync"/> to make it public.
        ///Use <see cref="GetSignedUrlAsync"/> to get a secure url
        ///</remarks>
        Task<ExpandoObject> UploadFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null);

        /// <param name="fileToUpload">Object of type <see cref="IFormFile"/> for the file to upload</param>
        /// <param name="fileNameToSave">File name to save is optional. If it's null then existing name will be used. 
        /// It's allow to save with a different name.
        /// File name can also be provided with complete path</param>
        /// <param name="contentType">Optional. Although system will try to find out the content type but if need can set the content type explicitly.</param>
        /// <remarks>Uploaded file will be marked as a public.</remarks>
        Task<ExpandoObject> UploadPublicFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null);
    }
}
