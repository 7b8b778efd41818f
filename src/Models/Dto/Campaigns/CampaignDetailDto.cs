/*
 * Campaign details for output: most members mirror Campaign, with CreatedAt as text and extra
 * category name, AI prompt name and reservation total. It carries both CampaignsCategoryId and
 * CategoryId, has no tenant, workspace, status or soft-delete members, and MappingProfile
 * registers no map for it.
 */
using Shared.Constant.Enums;

namespace Models.Dto.Campaigns
{
    public class CampaignDetailDto
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public int CampaignTypeId { get; set; }
        public int CampaignsCategoryId { get; set; }
        public int CategoryId { get; set; }
        public string? Category { get; set; }
        public long? EmailConfigId { get; set; }
        public long? SMSConfigId { get; set; }
        public long? EmailTemplateId { get; set; }
        public long? SMSTemplateId { get; set; }
        public long? WorkFlowId { get; set; }
        public long? AIPromptId { get; set; }
        public string? AiPromptName { get; set; }
        public int PlatFormType { get; set; }
        public string? InitialNotes { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public bool IsActive { get; set; }
        public AudienceType AudienceType { get; set; }
        public string? CreatedAt { get; set; }
        public int TotalReservation { get; set; }
    }
}
