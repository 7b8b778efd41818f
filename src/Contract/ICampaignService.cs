/*
 * Contract for campaign categories and campaigns within a tenant. It covers paged listing shaped
 * by a caller-supplied timezone and date format, dropdown lookups, add, update, bulk delete by id
 * arrays, activation toggling and status changes. Category ids are int and campaign ids are long.
 */
using Models;
using Models.Db.Campaigns;
using Models.Dto;
using Models.Dto.Campaigns;
using Models.VM;
using Shared.Constant;

namespace Infrastructure.Services.Contract
{
    public interface ICampaignService
    {
        /// <summary>
        /// Returns void, so a duplicate name can reach the caller only as an exception; the
        /// optional id defaults to null.
        /// </summary>
        void CheckDuplicateCategory(Guid tenantId, long workspaceId, string name, int? id = null);
        Task<List<LookupDto>> GetAllCategoryDDL(Guid tenantId, long workspaceId);
        Task<SearchPage> GetAllCategory(Guid tenantId, long workspaceId, SearchPage search, string timezone, string dateTimeFormat);
        /// <summary>
        /// Takes only the id, without the tenant or workspace that the other category methods take.
        /// </summary>
        Task<CampaignsCategory> GetCampaignsCategoryById(int Id);
        Task<long> AddCategory(Guid tenantId, long workspaceId, CampaignCategoryVM name, string createdById);
        Task<bool> UpdateCategory(Guid tenantId, long workspaceId, int id, CampaignCategoryVM name);
        Task<bool> DeleteCategory(Guid tenantId, long workspaceId, int[] id);
        Task<bool> MakeActiveCategory(Guid tenantId, long workspaceId, int id, bool active);
        Task<CampaignSearchPage> GetAllCampaign(Guid tenantId, long workspaceId, CampaignSearchPage search, string timezone, string dateTimeFormat);
        /// <summary>
        /// Like the category lookup, this is keyed by id alone, with no tenant or workspace.
        /// </summary>
        Task<CampaignDetailDto> GetCampaignById(long Id);
        Task<long> AddCampaign(Guid tenantId, string createdById, CampaignVM vm);
        /// <summary>
        /// Takes tenant and id but no workspace, unlike DeleteCampaign and MarkActive.
        /// </summary>
        Task<bool> UpdateCampaign(Guid tenantId, long id, CampaignVM vm);
        Task<bool> DeleteCampaign(Guid tenantId, long workspaceId, long[] ids);
        Task<bool> MarkActive(Guid tenantId, long workspaceId, long id, bool isActive);
        /// <summary>
        /// The status type is written fully qualified as Shared.Constant.Enums.CampaignStatus.
        /// </summary>
        Task<bool> ChangeStatus(Guid tenantId, long id, Shared.Constant.Enums.CampaignStatus status);
    }
}
