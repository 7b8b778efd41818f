/*
 * Checks GoogleCloudStorageService without reaching Google. Each instance writes a service-account
 * key file holding a newly generated RSA key. Service builds a web host whose AppSettingsDto
 * points the bucket config at a given key file, registers MimeTypeResolver, and resolves the
 * service, so construction happens at resolution time. Signed URLs are produced from the local key
 * alone. The other calls are checked only for their failure results: status objects read through
 * dynamic, or a thrown Exception. Dispose deletes the key file.
 */
using System.Security.Cryptography;
using Infrastructure.Services.Contract;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Newtonsoft.Json;
using Shared.Helper;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Google's storage host is out of reach here: signing runs locally, and every call that must
    /// reach Google ends in its own failure result.
    /// </summary>
    public sealed class GoogleCloudStorageServiceTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which the constructor overwrites with the key
        /// JSON.
        /// </summary>
        private readonly string keyFile = Path.GetTempFileName();

        public GoogleCloudStorageServiceTests()
        {
            using var rsa = RSA.Create(2048);
            // A key file in service-account JSON shape. The private key is the new RSA key as
            // PKCS#8 PEM, so signing works locally.
            File.WriteAllText(keyFile, JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["type"] = "service_account", ["project_id"] = "shop", ["private_key_id"] = "k1", ["private_key"] = rsa.ExportPkcs8PrivateKeyPem(),
                ["client_email"] = "files@shop.iam.gserviceaccount.com", ["client_id"] = "1", ["token_uri"] = "https://oauth2.googleapis.com/token"
            }));
        }

        private static GoogleCloudStorageService Service(string authFile)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Services.Configure<AppSettingsDto>(x => x.GCPBucketConfig = new GCPBucketConfigDto
            {
                GCPStorageAuthFile = authFile, GoogleCloudStorageBucketName = "shop-private", GoogleCloudStoragePublicBucketName = "shop-public"
            });
            // Transient, so each resolution builds the service, and reads the key file, anew.
            builder.Services.AddSingleton<MimeTypeResolver>().AddTransient<GoogleCloudStorageService>();
            return builder.Build().Services.GetRequiredService<GoogleCloudStorageService>();
        }

        private static IFormFile File1()
        {
            // Headers must be set first, because FormFile's ContentType setter writes into
            // Headers, which is null by default.
            return new FormFile(new MemoryStream([1, 2, 3]), 0, 3, "file", "a.pdf") { Headers = new HeaderDictionary(), ContentType = "application/pdf" };
        }

        [Fact]
        public async Task GetSignedUrl_SignsLocallyForEitherBucket()
        {
            var service = Service(keyFile);

            var url = await service.GetSignedUrlAsync("reports/a.pdf");
            var publicUrl = await service.GetSignedUrlAsync("reports/a.pdf", false, 5);

            // By default the private bucket is used, with an expiry of 1800 seconds.
            Assert.Contains("/shop-private/reports/a.pdf?", url);
            Assert.Contains("X-Goog-Expires=1800", url);
            Assert.Contains("X-Goog-Signature=", url);
            Assert.Contains("/shop-public/reports/a.pdf?", publicUrl);
            // Passing false picks the public bucket, and 5 gives 300 seconds, so that argument is
            // read as minutes.
            Assert.Contains("X-Goog-Expires=300", publicUrl);
        }

        [Fact]
        public async Task CallsThatNeedGoogle_EndInTheirFailureResults()
        {
            var service = Service(keyFile);

            // Delete, duplicate and public upload report 500 in their result objects instead of
            // throwing.
            Assert.Equal(500, ((dynamic)await service.DeleteFileAsync("a.pdf")).Status);
            dynamic copy = await service.DuplicateFileAsync("a.pdf", "b.pdf");
            Assert.Equal(500, copy.Status);
            Assert.StartsWith("Error occurred while duplicating file a.pdf", (string)copy.Message);
            dynamic upload = await service.UploadPublicFileAsync(File1(), "a.pdf");
            Assert.Equal(500, upload.Status);
            Assert.Contains("uploading file a.pdf", (string)upload.Message);
            dynamic base64 = await service.UploadBase64FileAsync(Convert.ToBase64String([1, 2, 3]), "a.pdf");
            // A base64 upload reports 400 with a message, both for valid data and for text that is
            // not base64.
            Assert.Equal(400, base64.Status);
            Assert.NotNull(base64.Message);
            Assert.Equal(400, ((dynamic)await service.UploadBase64FileAsync("not base64!", "a.pdf")).Status);
            // Unlike the other uploads, UploadFileAsync throws rather than returning a status.
            var error = await Assert.ThrowsAsync<Exception>(() => service.UploadFileAsync(File1(), "a.pdf"));
            Assert.StartsWith("Error while uploading file a.pdf", error.Message);
        }

        [Fact]
        public void MissingAuthFile_StopsTheConstructor()
        {
            // The key file is read while the service is constructed, so a missing path fails at
            // resolution.
            Assert.ThrowsAny<Exception>(() => Service(keyFile + ".missing"));
        }

        public void Dispose()
        {
            File.Delete(keyFile);
        }
    }
}
