using Microsoft.AspNetCore.StaticFiles;

namespace Shared.Helper
{
    public class MimeTypeResolver
    {
        private readonly FileExtensionContentTypeProvider provider = new();

        /// <summary>
        /// Takes an extension such as ".pdf"; an unknown one gives application/octet-stream.
        /// </summary>
        public string GetMimeType(string extension)
        {
            return provider.TryGetContentType("file" + extension, out var contentType) ? contentType : "application/octet-stream";
        }
    }
}
