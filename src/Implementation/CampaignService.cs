/*
 * Manages campaign categories and campaigns for one tenant and workspace through the repositories
 * on the inherited UnitOfWork. Category methods list categories as lookups or as a filtered, paged
 * search with usage counts, and they add, rename, soft-delete, toggle and check for duplicate
 * names. Campaign methods page through filtered campaigns with claimed counts, create or update a
 * campaign together with its audience and reminder rows, soft-delete campaigns while removing
 * their child rows, and change the active flag or status. Changes are staged on UnitOfWork and are
 * only written by SaveChangesAsync. AddCampaign saves twice because child rows need the generated
 * campaign Id.
 */
using AutoMapper;
using DataAccess;
using Infrastructure.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Models;
using Models.Db.Campaigns;
using Models.Dto;
using Models.Dto.Campaigns;
using Models.Dto.Campaign;
using Models.VM;
using Newtonsoft.Json;
using Shared.Constant;
using Shared.Constant.Enums;
using Shared.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Infrastructure.Services.Implementation
{
    public class CampaignService : BaseService, ICampaignService
    {
        private readonly AppSettingsDto options;
        /// <summary>
        /// Reads IOptions.Value once, so the instance keeps that settings object for its lifetime.
        /// </summary>
        public CampaignService(IOptions<AppSettingsDto> options)
        {
            this.options = options.Value;
        }
        /// <summary>
        /// Projects Id and Name inside the query, so only those columns are read. Every category in
        /// the workspace is returned, active or not, without paging.
        /// </summary>
        public async Task<List<LookupDto>> GetAllCategoryDDL(Guid tenantId,long workspaceId)
        {
            return await UnitOfWork.CampaignsCategory.GetQueryable(x=> x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId).Select(x => new LookupDto
            {
                Id = x.Id,
                Name = x.Name
            }).ToListAsync();
        }

        public async Task<SearchPage> GetAllCategory(Guid tenantId, long workspaceId, SearchPage search, string timezone, string dateTimeFormat)
        {
            var query = UnitOfWork.CampaignsCategory.GetQueryable(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId);

            // A Status of 0 means no filter. 1 keeps active categories, and any other nonzero
            // value keeps inactive ones.
            if (search.Status != 0)
            {
                query = query.Where(x => x.Active == (search.Status == 1));
            }
            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                // Both sides are lowercased to get a case-insensitive substring match.
                query = query.Where(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower()));
            }
            // Sorts newest first, then pages with a 1-based CurrentPage. For example, page 3 with
            // PageSize 10 skips 20 rows and takes 10. CreatedAt is rendered in the caller's
            // timezone and format. Usage is the number of linked campaigns, or 0 when there are
            // none.
            var res = await query
                .OrderByDescending(x => x.CreatedAt)
                .Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize)
                .Select(x => new CampaignCategoryDto
                {
                    Id = x.Id,
                    Name = x.Name,
                    WorkspaceId = x.WorkspaceId,
                    Active = x.Active,
                    CreatedAt = TimeZoneConverter.ConvertToTimezone(x.CreatedAt, timezone, dateTimeFormat),
                    Usage= x.Campaigns == null || x.Campaigns.Any() == false ? 0 : x.Campaigns.Count()
                }).ToListAsync();

            // Counts the filtered query without paging, as a separate query after the page is
            // fetched. TotalPages rounds up, so 25 rows at size 10 gives 3 pages, and HasNext is
            // true only on pages 1 and 2.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = (search.CurrentPage < search.TotalPages);
            search.HasPrevious = (search.CurrentPage > 1);
            search.Data = res;

            return search;
        }

        /// <summary>
        /// Matches on Id alone, with no tenant or workspace condition.
        /// </summary>
        public async Task<CampaignsCategory> GetCampaignsCategoryById(int Id)
        {
            return await UnitOfWork.CampaignsCategory.GetAsync(x => x.Id.Equals(Id));
        }

        /// <summary>
        /// New categories start active. model.Id is read after SaveChangesAsync, which is when EF
        /// Core fills in the generated key.
        /// </summary>
        public async Task<long> AddCategory(Guid tenantId,long workspaceId, CampaignCategoryVM vm, string createdById)
        {
            var model = new CampaignsCategory
            {
                TenantId = tenantId,
                WorkspaceId = workspaceId,
                Active = true,
                Name = vm.Name,
                CreatedById = createdById
            };
            UnitOfWork.CampaignsCategory.Add(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        /// <summary>
        /// Only Name changes. It throws when no category with this Id exists in the given tenant
        /// and workspace. The method returns true when the save reports at least one written row.
        /// </summary>
        public async Task<bool> UpdateCategory(Guid tenantId, long workspaceId, int id, CampaignCategoryVM vm)
        {
            var model = await UnitOfWork.CampaignsCategory.GetAsync(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && x.Id == id);
            if (model == null)
            {
                throw new Exception("Campaigns Category not found");
            }
            model.Name = vm.Name;
            UnitOfWork.CampaignsCategory.Update(model);
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Soft delete: matching rows are flagged deleted and inactive, not removed. Ids that match
        /// nothing in this tenant and workspace are skipped silently. If none match, nothing is
        /// staged and the result is false.
        /// </summary>
        public async Task<bool> DeleteCategory(Guid tenantId, long workspaceId, int[] id)
        {
            foreach (var model in await UnitOfWork.CampaignsCategory.GetAllAsync(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && id.Contains(x.Id)))
            {
                model.IsDeleted = true;
                model.Active = false;
                UnitOfWork.CampaignsCategory.Update(model);
            }

            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Sets only the Active flag and throws when the category is not in this tenant and
        /// workspace.
        /// </summary>
        public async Task<bool> MakeActiveCategory(Guid tenantId, long workspaceId, int id,bool active)
        {
            var model = await UnitOfWork.CampaignsCategory.GetAsync(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && x.Id == id);
            if (model == null)
            {
                throw new Exception("Campaign Category not found");
            }

            model.Active = active;
            UnitOfWork.CampaignsCategory.Update(model);
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Returns normally when the name is free. It throws when another category in the same
        /// tenant and workspace already has this name. Passing id excludes that row, so saving a
        /// category under its own current name does not count as a duplicate.
        /// </summary>
        public void CheckDuplicateCategory(Guid tenantId, long workspaceId, string name, int? id = null)
        {
            var query = UnitOfWork.CampaignsCategory.GetQueryable(x=> x.WorkspaceId == workspaceId && x.TenantId == tenantId && x.Name.Equals(name));
            if (id.HasValue)
            {
                query = query.Where(x=> x.Id != id);
            }

            if (query.Any())
            {
                throw new Exception("Category already exist");
            }
        }

        public async Task<CampaignSearchPage> GetAllCampaign(Guid tenantId, long workspaceId, CampaignSearchPage search, string timezone, string dateTimeFormat)
        {
            var query = UnitOfWork.Campaign.GetQueryable(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId);

            // A null Active means both active and inactive campaigns are returned.
            if (search.Active.HasValue)
            {
                query = query.Where(x => x.IsActive == search.Active);
            }
            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                query = query.Where(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower()));
            }
            // An empty category or type Id list means no filter on that field. A non-empty list
            // keeps only campaigns whose Id is in it.
            if(search.CampaignsCategoryId.Any())
            {
                query = query.Where(x => search.CampaignsCategoryId.Contains(x.CampaignsCategoryId));
            }
            if (search.CampaignTypeId.Any())
            {
                query = query.Where(x => search.CampaignTypeId.Contains(x.CampaignTypeId));
            }

            // Totals are computed on the filtered query before paging, using the same 1-based page
            // arithmetic as GetAllCategory.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = (search.CurrentPage < search.TotalPages);
            search.HasPrevious = (search.CurrentPage > 1);
            // Builds an Id-to-Name map from the constant prompt list to label each campaign's
            // AIPromptId. A null prompt Id is looked up as 0, and an Id with no entry gets the
            // default name.
            var prompts = GlobalConstant.AIPrompts.ToDictionary(a => a.Id, a => a.Name);
            // TotalReservation sums, over each audience row, the claimed records for that contact.
            // For group audiences, only claims with the same GroupId count. Example: two audience
            // rows with 3 and 2 matching claims give 5.
            search.Data = await query.OrderByDescending(x => x.CreatedAt)
                .Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize)
                .Select(x => new CampaignDetailDto
                {
                    Id = x.Id,
                    CampaignTypeId = x.CampaignTypeId,
                    CampaignsCategoryId= x.CampaignsCategoryId,
                    EmailConfigId = x.EmailConfigId, 
                    EmailTemplateId= x.EmailTemplateId,
                    CreatedAt= TimeZoneConverter.ConvertToTimezone(x.CreatedAt,timezone,dateTimeFormat),
                    EndDateTime= x.EndDateTime,
                    Name=x.Name,
                    InitialNotes = x.InitialNotes,
                    AIPromptId= x.AIPromptId,
                    PlatFormType= x.PlatFormType,
                    StartDateTime=x.StartDateTime,
                    SMSConfigId= x.SMSConfigId,
                    SMSTemplateId= x.SMSTemplateId,
                    WorkFlowId=x.WorkFlowId,
                    IsActive= x.IsActive,
                    AudienceType= x.AudienceType,
                    Category = x.CampaignsCategory.Name,
                    CategoryId = x.CampaignsCategoryId,
                    AiPromptName = prompts.GetValueOrDefault(x.AIPromptId ?? 0),
                    TotalReservation= x.AudienceType == AudienceType.Group ?
                    x.CampaignAudiences!.Sum(b => UnitOfWork.ClaimedCampaign.GetQueryable(null).Where(c => c.ContactId == b.ContactId && c.GroupId == b.GroupId).Count()) :
                    x.CampaignAudiences!.Sum(b => UnitOfWork.ClaimedCampaign.GetQueryable(null).Where(c => c.ContactId == b.ContactId).Count())
                }).ToListAsync();

            return search;
        }

        /// <summary>
        /// Returns a partial projection (name, type, category, notes, platform, dates and
        /// workflow). It returns null when no campaign has this Id. The lookup is by Id only.
        /// </summary>
        public async Task<CampaignDetailDto> GetCampaignById(long Id)
        {
            return await UnitOfWork.Campaign.GetQueryable(x => x.Id.Equals(Id)).Select(x => new CampaignDetailDto
            {
                Name = x.Name,
                Id= x.Id,
                CampaignTypeId= x.CampaignTypeId,
                CampaignsCategoryId= x.CampaignsCategoryId,
                InitialNotes= x.InitialNotes,
                PlatFormType= x.PlatFormType,
                StartDateTime=x.StartDateTime,
                EndDateTime=x.EndDateTime,
                WorkFlowId=x.WorkFlowId
            }).FirstOrDefaultAsync();
        }

        /// <summary>
        /// A draft is stored with Status Draft and IsActive false. Otherwise the campaign is stored
        /// as Scheduled and active.
        /// </summary>
        public async Task<long> AddCampaign(Guid tenantId, string createdById,CampaignVM vm)
        {
            var model = new Models.Db.Campaigns.Campaign
            {
                TenantId = tenantId,
                CampaignTypeId = vm.CampaignTypeId,
                CampaignsCategoryId = vm.CampaignsCategoryId,
                EndDateTime = vm.EndDateTime,
                InitialNotes = vm.InitialNotes,
                Name = vm.Name,
                PlatFormType = vm.PlatFormType,
                StartDateTime = vm.StartDateTime,
                SMSConfigId = vm.SMSConfigId,
                SMSTemplateId = vm.SMSTemplateId,
                WorkFlowId = vm.WorkFlowId,
                WorkspaceId = vm.WorkspaceId,
                EmailTemplateId = vm.EmailTemplateId,
                EmailConfigId = vm.EmailConfigId,
                Status = vm.IsDraft ? CampaignStatus.Draft : CampaignStatus.Scheduled,
                IsActive = !vm.IsDraft,
                AudienceType = vm.AudienceType,
                CreatedById = createdById
            };
            // This first save assigns model.Id, which the audience and reminder rows below
            // reference. If the later save fails, the campaign row stays without its children.
            UnitOfWork.Campaign.Add(model);
            await UnitOfWork.SaveChangesAsync();

            // For group audiences, AudienceId holds group Ids, limited to this tenant's groups.
            // Each member of each group becomes an audience row carrying its GroupId. A contact in
            // two selected groups therefore gets two rows.
            if (vm.AudienceType == AudienceType.Group)
            {
                var groups = await UnitOfWork.ContactGroup.GetAllAsync(x => x.TenantId.Equals(tenantId) && vm.AudienceId.Contains(x.Id));
                if (groups.Any())
                {
                    var groupIds =groups.Select(x => x.Id).ToList();
                    var group = await UnitOfWork.GroupContactDetail.GetAllAsync(x => groupIds.Contains(x.ContactGroupId));
                    if (group.Any())
                    {
                        foreach (var item in groups)
                        {
                            // Splits the members loaded for all groups back out per group, so each
                            // row records the group it came from.
                            var contactIds = group.Where(x => x.ContactGroupId == item.Id).Select(x => x.ContactId).ToList();
                            foreach (var cntId in contactIds)
                            {
                                UnitOfWork.CampaignAudience.Add(new Models.Db.Campaigns.CampaignAudience
                                {
                                    CampaignId=model.Id,
                                    ContactId = cntId,
                                    GroupId=item.Id
                                });
                            }
                        }
                    }
                }
            }
            else
            {
                // For other audience types, AudienceId holds contact Ids. Ids not found in this
                // tenant are dropped, and the rows carry no GroupId.
                var contacts = await UnitOfWork.Contact.GetAllAsync(x => x.TenantId.Equals(tenantId) && vm.AudienceId.Contains(x.Id));
                if(contacts.Any())
                {
                    var contactIds = contacts.Select(x => x.Id).ToList();
                    foreach (var id in contactIds)
                    {
                        UnitOfWork.CampaignAudience.Add(new Models.Db.Campaigns.CampaignAudience
                        {
                            CampaignId = model.Id,
                            ContactId = id
                        });
                    }
                }
            }

            // Each reminder Value is parsed with DateTime.Parse using the current culture. An
            // unparsable string throws FormatException after the campaign has already been saved.
            if (vm.CampaignReminder.Any())
            {
                foreach (var reminder in vm.CampaignReminder)
                {
                    UnitOfWork.CampaignReminder.Add(new Models.Db.Campaigns.CampaignReminder
                    {
                        CampaignId = model.Id,
                        Name = reminder.Label,
                        ReminderId = reminder.Id,
                        ReminderDate = DateTime.Parse(reminder.Value)
                    });
                }
            }

            // The second save writes all audience and reminder rows together.
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        /// <summary>
        /// Overwrites every campaign field from vm, including WorkspaceId, and derives Status and
        /// IsActive from IsDraft just as AddCampaign does.
        /// </summary>
        public async Task<bool> UpdateCampaign(Guid tenantId, long id, CampaignVM vm)
        {
            var model = await UnitOfWork.Campaign.GetAsync(x => x.TenantId.Equals(tenantId)  && x.Id == id);
            if (model == null)
            {
                throw new Exception("Campaign not found");
            }
            // A campaign whose status is Live cannot be edited. Any other status can.
            if(model.Status == CampaignStatus.Live)
            {
                throw new Exception("You cannot modify a live campaign");
            }
            model.CampaignTypeId = vm.CampaignTypeId;
            model.CampaignsCategoryId= vm.CampaignsCategoryId;
            model.EndDateTime = vm.EndDateTime;
            model.InitialNotes = vm.InitialNotes;
            model.Name = vm.Name;
            model.PlatFormType= vm.PlatFormType;
            model.StartDateTime = vm.StartDateTime;
            model.SMSConfigId= vm.SMSConfigId;
            model.SMSTemplateId= vm.SMSTemplateId;
            model.WorkFlowId= vm.WorkFlowId;
            model.WorkspaceId= vm.WorkspaceId;
            model.EmailTemplateId = vm.EmailTemplateId;
            model.EmailConfigId = vm.EmailConfigId;
            model.Status = vm.IsDraft? CampaignStatus.Draft:CampaignStatus.Scheduled;
            model.IsActive = !vm.IsDraft;
            model.AudienceType = vm.AudienceType;

            // The audience is replaced only when AudienceId is non-empty. With an empty list, the
            // existing rows stay even if AudienceType changes. Otherwise old rows are removed and
            // rebuilt the same way as in AddCampaign.
            if(vm.AudienceId.Any())
            {
                var result = await UnitOfWork.CampaignAudience.GetAllAsync(x => x.CampaignId == model.Id);
                if (result.Any())
                {
                    UnitOfWork.CampaignAudience.RemoveRange(result);
                }
                if (vm.AudienceType == AudienceType.Group)
                {
                    var groups = await UnitOfWork.ContactGroup.GetAllAsync(x => x.TenantId.Equals(tenantId) && vm.AudienceId.Contains(x.Id));
                    if (groups.Any())
                    {
                        var groupIds = groups.Select(x => x.Id).ToList();
                        var group = await UnitOfWork.GroupContactDetail.GetAllAsync(x => groupIds.Contains(x.ContactGroupId));
                        if (group.Any())
                        {
                            foreach (var item in groups)
                            {
                                var contactIds = group.Where(x => x.ContactGroupId == item.Id).Select(x => x.ContactId).ToList();
                                foreach (var cntId in contactIds)
                                {
                                    UnitOfWork.CampaignAudience.Add(new Models.Db.Campaigns.CampaignAudience
                                    {
                                        CampaignId = model.Id,
                                        ContactId = cntId,
                                        GroupId = item.Id
                                    });
                                }
                            }
                        }
                    }
                }
                else
                {
                    var contacts = await UnitOfWork.Contact.GetAllAsync(x => x.TenantId.Equals(tenantId) && vm.AudienceId.Contains(x.Id));
                    if (contacts.Any())
                    {
                        var contactIds = contacts.Select(x => x.Id).ToList();
                        foreach (var item in contactIds)
                        {
                            UnitOfWork.CampaignAudience.Add(new Models.Db.Campaigns.CampaignAudience
                            {
                                CampaignId = model.Id,
                                ContactId = item
                            });
                        }
                    }
                }
            }
            // Reminders are replaced only when the new list is non-empty. An empty list keeps the
            // stored reminders. Parsing follows the same DateTime.Parse rule as in AddCampaign.
            if (vm.CampaignReminder.Any())
            {
                var reminder = await UnitOfWork.CampaignReminder.GetAllAsync(x => x.CampaignId == id);
                UnitOfWork.CampaignReminder.RemoveRange(reminder);
                foreach (var rem in vm.CampaignReminder)
                {
                    UnitOfWork.CampaignReminder.Add(new Models.Db.Campaigns.CampaignReminder
                    {
                        CampaignId = model.Id,
                        Name = rem.Label,
                        ReminderId = rem.Id,
                        ReminderDate = DateTime.Parse(rem.Value)
                    });
                }
            }

            // A single save writes the removals, the new child rows and the campaign update
            // together. It returns true when any row was written.
            UnitOfWork.Campaign.Update(model);
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Throws only when none of the Ids match a campaign in the tenant; unmatched Ids are
        /// skipped. Campaigns are soft-deleted with status Deleted, while their audience and
        /// reminder rows are removed outright. Children are loaded with one query pair per
        /// campaign.
        /// </summary>
        public async Task<bool> DeleteCampaign(Guid tenantId, long workspaceId, long[] ids)
        {
            var result = await UnitOfWork.Campaign.GetAllAsync(x => x.TenantId.Equals(tenantId) && ids.Contains(x.Id));
            if (!result.Any())
            {
                throw new Exception("Campaign not found");
            }
            foreach(var model in result)
            {
                model.IsDeleted = true;
                model.IsActive = false;
                model.Status = CampaignStatus.Deleted;
                var campAudience = await UnitOfWork.CampaignAudience.GetAllAsync(x => x.CampaignId == model.Id);
                if(campAudience.Any())
                {
                    UnitOfWork.CampaignAudience.RemoveRange(campAudience);
                }
                var reminders = await UnitOfWork.CampaignReminder.GetAllAsync(x => x.CampaignId == model.Id);
                if(reminders.Any())
                {
                    UnitOfWork.CampaignReminder.RemoveRange(reminders);
                }
                UnitOfWork.Campaign.Update(model);
            }
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Changes IsActive only, and Status is left as it is. For example, deactivating a
        /// Scheduled campaign here makes the next ChangeStatus call cancel it.
        /// </summary>
        public async Task<bool> MarkActive(Guid tenantId, long workspaceId, long id,bool isActive)
        {
            var model = await UnitOfWork.Campaign.GetAsync(x => x.WorkspaceId == workspaceId && x.TenantId.Equals(tenantId) && x.Id == id);
            if (model == null)
            {
                throw new Exception("Workspace not found");
            }

            model.IsActive = isActive;
            UnitOfWork.Campaign.Update(model);
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// An inactive campaign with status Scheduled becomes Cancel, whatever status is requested.
        /// Any other campaign takes the requested status and is made active. For example, an
        /// inactive Draft moved to Live ends up Live and active.
        /// </summary>
        public async Task<bool> ChangeStatus(Guid tenantId, long id,CampaignStatus status)
        {
            var model = await UnitOfWork.Campaign.GetAsync(x =>  x.TenantId.Equals(tenantId )&& x.Id == id);
            if (model == null)
            {
                throw new Exception("Workspace not found");
            }
            if(model.IsActive == false && model.Status == CampaignStatus.Scheduled)
            {
                model.Status = CampaignStatus.Cancel;
            }
            else {
                model.Status = status;
                model.IsActive = true;
            }
            UnitOfWork.Campaign.Update(model);
            return await UnitOfWork.SaveChangesAsync() > 0;
        }
    }
}
