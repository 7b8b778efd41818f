/*
 * Serves the tenant- and workspace-scoped list, lookup, create, update, soft-delete and
 * active-flag operations for template categories and templates, along with their feedback
 * responses, through the shared UnitOfWork repositories. The paged list methods filter by status
 * and name, pick a whitelisted sort column, page the rows and fill the same SearchPage object they
 * were given. Writes change tracked entities and then call SaveChangesAsync. Most writes return
 * whether the save wrote any row. Lookups for single items throw when no matching row is found.
 */
using AutoMapper;
using DataAccess;
using Infrastructure.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.Db.Templates;
using Models.Dto;
using Models.Dto.Templates;
using Models.VM;
using Shared.Helper;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace Infrastructure.Services.Implementation
{
    public class TemplateService : BaseService, ITemplateService
    {
        /// <summary>
        /// Status 0 applies no active filter, 1 keeps active categories and any other value keeps
        /// inactive ones; the search term is matched case-insensitively anywhere in the name.
        /// </summary>
        public async Task<SearchPage> GetAllTemplateCategory(Guid tenantId, long workspaceId, SearchPage search, string timezone, string dateTimeFormat)
        {
            var query = UnitOfWork.TemplateCategory.GetQueryable(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId);

            if (search.Status != 0)
            {
                query = query.Where(x => x.Active.Equals(search.Status == 1));
            }

            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                query = query.Where(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower()));
            }
            string order = "CreatedAt descending";
            // Without both Sort and SortKey, or when the key names no property of
            // TemplateCategory, the order stays newest first. For example, SortKey "name" with
            // Sort "asc" becomes "Name", and any Sort other than "asc" gives "Name descending".
            if (search.Sort != null && search.SortKey != null)
            {
                search.SortKey = GeneralHelper.CapitalizeFirstLetter(search.SortKey);
                if (IsSortableProperty(typeof(TemplateCategory), search.SortKey))
                {
                    order = search.Sort.Equals("asc") ? search.SortKey : search.SortKey + " descending";
                }
            }

            // order is only a column name plus an optional "descending", parsed by
            // System.Linq.Dynamic.Core, and the sort key is used only after IsSortableProperty
            // finds it on the entity type. Page 2 with size 10 skips 10 rows and takes the next
            // 10; a CurrentPage of 0 or below gives a negative Skip.
            var data = await query.OrderBy(order).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).Select(x => new TemplateCategoryDto
            {
                Id = x.Id,
                Name = x.Name,
                WorkspaceId = x.WorkspaceId,
                Active = x.Active,
                CreatedAt = TimeZoneConverter.ConvertToTimezone(x.CreatedAt, timezone, dateTimeFormat),
                Usage = x.Templates == null || x.Templates.Any() == false ? 0 : x.Templates.Count(),
            }).ToListAsync();
            // The count runs on the filtered query before paging, so it covers every match. With
            // 25 matches and PageSize 10, TotalPages is ceil(2.5) = 3; on page 3 HasNext is false
            // and HasPrevious is true.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            search.Data = data;
            return search;
        }

        /// <summary>
        /// Returns every category of the workspace as an id and name pair for drop-downs, with no
        /// active filter and no ordering.
        /// </summary>
        public async Task<List<LookupDto>> GetAllTemplateCategoryDDL(Guid tenantId, long workspaceId)
        {
            var data = await UnitOfWork.TemplateCategory.GetQueryable(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId).Select(x => new LookupDto
            {
                Id = x.Id,
                Name = x.Name,
            }).ToListAsync();
            return data;
        }

        public async Task<TemplateCategory> GetTemplateCategoryById(int Id)
        {
            return await UnitOfWork.TemplateCategory.GetAsync(x => x.Id.Equals(Id));
        }

        /// <summary>
        /// New categories start active. The Id is read after SaveChangesAsync, so it holds the key
        /// written by the save.
        /// </summary>
        public async Task<long> AddTemplateCategory(Guid tenantId, TemplateCategoryVM vm)
        {
            var model = new TemplateCategory
            {
                Name = vm.Name,
                WorkspaceId = vm.WorkspaceId,
                TenantId = tenantId,
                Active = true
            };
            UnitOfWork.TemplateCategory.Add(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        /// <summary>
        /// The lookup is scoped by tenant, by the workspace in the view model and by id, so a
        /// category in another workspace is reported as not found. Only the name is changed.
        /// </summary>
        public async Task<bool> UpdateTemplateCategory(Guid tenantId, int id, TemplateCategoryVM vm)
        {
            var model = await UnitOfWork.TemplateCategory.GetAsync(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == vm.WorkspaceId && x.Id == id);
            if (model == null)
            {
                throw new Exception("Template Category not found");
            }
            model.Name = vm.Name;
            UnitOfWork.TemplateCategory.Update(model);

            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// This is a soft delete that sets IsDeleted on each category whose id is in the array. Ids
        /// that match nothing are ignored, and the Active flag is left as it was.
        /// </summary>
        public async Task<bool> DeleteTemplateCategory(Guid tenantId, long workspaceId, int[] id)
        {
            var model = await UnitOfWork.TemplateCategory.GetAllAsync(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && id.Contains(x.Id));
            if (model == null)
            {
                throw new Exception("Template Category not found");
            }
            foreach (var x in model)
            {
                x.IsDeleted = true;
                UnitOfWork.TemplateCategory.Update(x);
            }
            return await UnitOfWork.SaveChangesAsync() > 0;
        }
        public async Task<bool> MakeActiveCategory(Guid tenantId, long workspaceId, int id, bool active)
        {
            var model = await UnitOfWork.TemplateCategory.GetAsync(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && x.Id == id);
            if (model == null)
            {
                throw new Exception("Template Category not found");
            }
            model.Active = active;
            UnitOfWork.TemplateCategory.Update(model);

            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Throws when another category in the same workspace already has exactly this name.
        /// Passing the category's own id when editing excludes it, so saving an unchanged name does
        /// not count as a duplicate.
        /// </summary>
        public void CheckDuplicateCategory(Guid tenantId, long workspaceId, string name, int? id = null)
        {
            var query = UnitOfWork.TemplateCategory.GetQueryable(x => x.WorkspaceId == workspaceId && x.TenantId == tenantId && x.Name.Equals(name));
            if (id.HasValue)
            {
                query = query.Where(x => x.Id != id);
            }
            if (query.Any())
            {
                throw new Exception("Category already exist");
            }
        }

        /// <summary>
        /// Only active templates of the given type are returned. A categoryId of 0 means all
        /// categories.
        /// </summary>
        public List<LookupDto> GetAllTemplateDDL(Guid tenantId, long workspaceId, int templateType, long categoryId)
        {
            IQueryable<Template> query = UnitOfWork.Template.GetQueryable(x => x.IsActive && x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && x.TemplateTypeId == templateType).Include(x => x.TemplateFeedbackResponses);
            if (categoryId != 0)
            {
                query = query.Where(x => x.TemplateCategoryId == categoryId);
            }

            return query.Select(x => new LookupDto
            {
                Id = x.Id,
                Name = x.Name
            }).ToList();
        }

        /// <summary>
        /// Loads the active templates of the type, optionally narrowed to one category, and then
        /// runs a separate query for each template's feedback responses. Each response becomes a
        /// DTO that carries only a label.
        /// </summary>
        public async Task<List<TemplateDto>> GetAllTemplateWithReplyTypes(Guid tenantId, long workspaceId, int templateType, long categoryId)
        {
            IQueryable<Template> templates = UnitOfWork.Template.GetQueryable(x => x.IsActive && x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && x.TemplateTypeId == templateType).Include(x => x.TemplateFeedbackResponses);
            if (categoryId != 0)
            {
                templates = templates.Where(x => x.TemplateCategoryId == categoryId);
            }

            var data = await templates.Select(x => Mapper.Map<TemplateDto>(x)).ToListAsync();

            foreach (var item in data)
            {
                item.FeedbackResponses = (from a in UnitOfWork.TemplateFeedbackResponse.GetByTenantId(tenantId, x => x.TemplateId == item.Id)
                                          select new TemplateFeedbackResponseDto
                                          {
                                              // ReplyType 1 gives "Thumbs Up", 2 gives "Thumbs
                                              // Down", 3 gives "Smiley", and any other value gives
                                              // "Emoji".
                                              Label = a.ReplyType == 1 ? "Thumbs Up" : a.ReplyType == 2 ? "Thumbs Down" : (a.ReplyType == 3 ? "Smiley" : "Emoji")
                                          })
                                          .ToList();
            }

            return data;
        }

        /// <summary>
        /// Follows the same filter, sort and paging steps as GetAllTemplateCategory, but over
        /// templates of one type. Sort keys are checked against Template.
        /// </summary>
        public async Task<SearchPage> GetAllTemplate(Guid tenantId, long workspaceId, int templateType, SearchPage search, string timezone, string dateFormat)
        {
            var query = UnitOfWork.Template.GetQueryable(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && x.TemplateTypeId == templateType);

            if (search.Status != 0)
            {
                query = query.Where(x => x.IsActive.Equals(search.Status == 1));
            }
            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                query = query.Where(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower()));
            }
            string order = "CreatedAt descending";
            if (search.Sort != null && search.SortKey != null)
            {
                search.SortKey = GeneralHelper.CapitalizeFirstLetter(search.SortKey);
                if (IsSortableProperty(typeof(Template), search.SortKey))
                {
                    order = search.Sort.Equals("asc") ? search.SortKey : search.SortKey + " descending";
                }
            }

            // Execute the query and retrieve the required data
            var data = await query
                .OrderBy(order).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).Select(x => new TemplateDto
                    {
                        Id = x.Id,
                        Name = x.Name,
                        Subject = x.Subject,
                        Placeholder = x.Placeholder,
                        TemplateCategoryId = x.TemplateCategoryId,
                        TemplateTypeId = x.TemplateTypeId,
                        FeedbackResponseHeading = x.FeedbackResponseHeading,
                        Content = x.Content,
                        IsActive = x.IsActive,
                        CreatedAt = TimeZoneConverter.ConvertToTimezone(x.CreatedAt, timezone, dateFormat),
                        TemplateResponses = x.TemplateFeedbackResponses != null ? x.TemplateFeedbackResponses.Select(x => new TemplateFeedbackResponseDto
                        {
                            Id = x.Id,
                            Active = x.Active,
                            Label = x.Label,
                            ReplyType = x.ReplyType
                        }).Where(x => x.Active == true).ToArray() : new TemplateFeedbackResponseDto[0],
                        Usage = x.SurveyReminders == null || x.SurveyReminders.Count() == 0 ? 0 : x.SurveyReminders.Count(),
                    }).ToListAsync();

            // Update the search page information
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            search.Data = data;
            return search;
        }

        /// <summary>
        /// One template of that tenant, workspace and type with its active responses, or null.
        /// </summary>
        public TemplateDto GetTemplateById(long Id, Guid tenantId, long workspaceId, int templateType)
        {
            // Filters on id, tenant, workspace and type together, and loads
            // TemplateFeedbackResponses in the same query before mapping.
            var model = UnitOfWork.Template.Include(x => x.Id == Id && x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && x.TemplateTypeId == templateType, x => x.TemplateFeedbackResponses).FirstOrDefault();
            return model == null ? null : Mapper.Map<TemplateDto>(model);
        }

        /// <summary>
        /// The template is saved first so that model.Id exists before the feedback responses are
        /// given it as TemplateId. The second save writes those responses and also runs when there
        /// are none.
        /// </summary>
        public async Task<long> AddTemplate(Guid tenantId, TemplateVM vm)
        {
            var model = Mapper.Map<Template>(vm);
            model.TenantId = tenantId;
            model.IsActive = true;

            UnitOfWork.Template.Add(model);
            await UnitOfWork.SaveChangesAsync();

            if (vm.TemplateResponses?.Any() == true)
            {
                foreach (var x in Mapper.Map<TemplateFeedbackResponse[]>(vm.TemplateResponses))
                {
                    x.TemplateId = model.Id;
                    x.TenantId = tenantId;
                    UnitOfWork.TemplateFeedbackResponse.Add(x);
                }
            }
            await UnitOfWork.SaveChangesAsync();

            return model.Id;
        }

        /// <summary>
        /// Overwrites the template's editable fields from the view model. A template id that exists
        /// in another workspace throws as not found.
        /// </summary>
        public async Task<bool> UpdateTemplate(Guid tenantId, long id, TemplateVM vm)
        {
            var model = await UnitOfWork.Template.GetAsync(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == vm.WorkspaceId && x.Id == id);
            if (model == null)
            {
                throw new Exception("Template not found");
            }
            model.Name = vm.Name;
            model.Content = vm.Content;
            model.Subject = vm.Subject;
            model.Placeholder = vm.Placeholder;
            model.TemplateCategoryId = vm.TemplateCategoryId;
            model.TemplateTypeId = vm.TemplateTypeId;
            model.FeedbackResponseHeading = vm.FeedbackResponseHeading;
            UnitOfWork.Template.Update(model);
            var templateResponses = await UnitOfWork.TemplateFeedbackResponse.GetAllAsync(x => x.TenantId.Equals(tenantId) && x.TemplateId == model.Id);
            // When responses are already stored, only those whose Id appears in
            // vm.TemplateResponses get their Label and Active changed, and entries with no match
            // are not added. Responses from the view model are inserted as new active rows only
            // when none are stored yet.
            if (templateResponses.Any())
            {
                if (vm.TemplateResponses?.Any() == true)
                {
                    foreach (var item in templateResponses)
                    {
                        var data = vm.TemplateResponses.FirstOrDefault(x => x.Id == item.Id);
                        if (data != null)
                        {
                            item.Label = data.Label;
                            item.Active = data.Active;
                            UnitOfWork.TemplateFeedbackResponse.Update(Mapper.Map<TemplateFeedbackResponse>(item));
                        }
                    }
                }

            }
            else
            {
                if (vm.TemplateResponses?.Any() == true)
                {
                    foreach (var x in vm.TemplateResponses)
                    {
                        var data = new TemplateFeedbackResponse
                        {
                            TenantId = tenantId,
                            Active = true,
                            Label = x.Label,
                            ReplyType = x.ReplyType,
                            TemplateId = model.Id
                        };
                        UnitOfWork.TemplateFeedbackResponse.Add(data);
                    }
                }
            }
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// This is a soft delete: each matching template is marked deleted and inactive. The method
        /// throws only when none of the ids match, and ids that match nothing are otherwise
        /// skipped.
        /// </summary>
        public async Task<bool> DeleteTemplate(Guid tenantId, long workspaceId, long[] id)
        {
            var model = await UnitOfWork.Template.GetAllAsync(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && id.Contains(x.Id));
            if (!model.Any())
            {
                throw new Exception("Templates not found");
            }
            foreach (var x in model)
            {
                x.IsDeleted = true;
                x.IsActive = false;
                UnitOfWork.Template.Update(x);
            }
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// The template is looked up by tenant and id alone, without a workspace filter.
        /// </summary>
        public async Task<bool> MarkTemplateActive(Guid tenantId, long id, bool isActive)
        {
            var model = await UnitOfWork.Template.GetAsync(x => x.TenantId.Equals(tenantId) && x.Id == id);
            if (model == null)
            {
                throw new Exception("Template not found");
            }
            model.IsActive = isActive;
            UnitOfWork.Template.Update(model);
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Walks a dotted path one property at a time, ignoring case, and moves into each
        /// property's type. For example, "A.B" needs a property A on the type and then a property B
        /// on A's type. A segment with no match, including an empty key, returns false.
        /// </summary>
        private static bool IsSortableProperty(Type type, string path)
        {
            foreach (var part in path.Split('.'))
            {
                var property = type.GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    return false;
                }
                type = property.PropertyType;
            }
            return true;
        }
    }
}
