/*
 * Carries the name of a new campaign category, as AddCategory takes it.
 */
namespace Models.VM
{
    public class CampaignCategoryVM
    {
        public string Name { get; set; } = string.Empty;
    }
}
