/*
 * Contract for template categories and templates within a tenant workspace. Category ids are int
 * and template ids are long. Templates are also filtered by an int template type and a category
 * id. Paged listing takes a timezone and date format, and dropdown lookups return LookupDto lists.
 */
using Models;
using Models.Db.Templates;
using Models.Dto;
using Models.Dto.Templates;
using Models.VM;

namespace Infrastructure.Services.Contract
{
    public interface ITemplateService
    {
        Task<SearchPage> GetAllTemplateCategory(Guid tenantId, long workspaceId, SearchPage search, string timezone, string dateTimeFormat);
        /// <summary>
        /// Keyed by the int id alone, with no tenant or workspace.
        /// </summary>
        Task<TemplateCategory> GetTemplateCategoryById(int Id);
        Task<long> AddTemplateCategory(Guid tenantId, TemplateCategoryVM vm);
        Task<bool> UpdateTemplateCategory(Guid tenantId, int id, TemplateCategoryVM vm);
        Task<bool> DeleteTemplateCategory(Guid tenantId, long workspaceId, int[] id);
        Task<List<LookupDto>> GetAllTemplateCategoryDDL(Guid tenantId, long workspaceId);
        Task<bool> MakeActiveCategory(Guid tenantId, long workspaceId, int id, bool active);
        /// <summary>
        /// Returns void, so a duplicate category name can reach the caller only as an exception.
        /// </summary>
        void CheckDuplicateCategory(Guid tenantId, long workspaceId, string name, int? id = null);

        /// <summary>
        /// Synchronous, and filtered by both template type and category id.
        /// </summary>
        List<LookupDto> GetAllTemplateDDL(Guid tenantId, long workspaceId, int templateType, long categoryId);

        /// <summary>
        /// Get all template with all details regarding reply aand buttons 
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="workspaceId"></param>
        /// <param name="templateType"></param>
        /// <param name="categoryId">apply filter on category </param>
        /// <returns></returns>
        Task<List<TemplateDto>> GetAllTemplateWithReplyTypes(Guid tenantId, long workspaceId, int templateType,long categoryId);
        Task<SearchPage> GetAllTemplate(Guid tenantId, long workspaceId, int templateType, SearchPage search, string timezone, string dateFormat);
        /// <summary>
        /// Synchronous, and needs tenant, workspace and template type along with the id.
        /// </summary>
        TemplateDto GetTemplateById(long Id, Guid tenantId, long workspaceId, int templateType);
        Task<long> AddTemplate(Guid tenantId, TemplateVM vm);
        Task<bool> UpdateTemplate(Guid tenantId, long id, TemplateVM vm);
        /// <summary>
        /// Deletes templates by a long array, while categories are deleted by an int array.
        /// </summary>
        Task<bool> DeleteTemplate(Guid tenantId, long workspaceId, long[] id);
        /// <summary>
        /// Takes no workspace id, unlike DeleteTemplate.
        /// </summary>
        Task<bool> MarkTemplateActive(Guid tenantId, long id, bool isActive);
    }
}
