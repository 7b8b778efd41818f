using Models.Dto;

namespace Shared.Constant
{
    public static class GlobalConstant
    {
        /// <summary>
        /// The AI prompts a campaign can name by AIPromptId; none are defined yet.
        /// </summary>
        public static readonly List<LookupDto> AIPrompts = new();

        /// <summary>
        /// AES-256 key of EncryptionHelper, which encrypts the campaign feedback links' token.
        /// </summary>
        public const string EncryptionKey = "c4mpa1gn-f33dback-t0ken-k3y-2024";
    }
}
