/*
 * Adds an optional active filter and category and type id lists to SearchPage.
 */
namespace Models.Dto.Campaigns
{
    public class CampaignSearchPage : SearchPage
    {
        public bool? Active { get; set; }
        public List<int> CampaignsCategoryId { get; set; } = new();
        public List<int> CampaignTypeId { get; set; } = new();
    }
}
