/*
 * Mapped both ways with TemplateFeedbackResponse by name; the tenant and template ids are not
 * carried.
 */
namespace Models.Dto.Templates
{
    public class TemplateFeedbackResponseDto
    {
        public long Id { get; set; }
        public string Label { get; set; } = string.Empty;
        public int ReplyType { get; set; }
        public bool Active { get; set; }
    }
}
