/*
 * Contract for contact groups and contacts within a tenant workspace, including group membership,
 * bulk import and duplicate checks. Paged lists take a timezone and date format from the caller
 * for display. Deletes take id lists, and activation is toggled separately for contacts and for
 * groups.
 */
using Models;
using Models.Db.Config;
using Models.Db.Contacts;
using Models.Dto;
using Models.Dto.Campaigns;
using Models.Dto.Contact;
using Models.VM;


namespace Infrastructure.Services.Contract
{
    public interface IContactService
    {
        Task<SearchPage> GetAllGroup(Guid tenantId, long workspaceId, SearchPage search, string timezone, string dateFormat);
        Task<GroupContactDetailDto> GetGroupById(long Id);
        Task<long> AddGroup(Guid tenantId, ContactGroupVM vm);
        Task<bool> UpdateContactGroup(Guid tenantId, long id, ContactGroupVM vm);
        Task<bool> DeleteGroup(Guid tenantId, long workspaceId, List<long> ids);
        /// <summary>
        /// groupWithMembers is a flag passed through to the lookup query.
        /// </summary>
        Task<List<LookupDto>> GetAllGroupDDL(Guid tenantId, long workspaceId, bool groupWithMembers);
        Task<SearchPage> GetAllContact(Guid tenantId, long workspaceId, SearchPage search, string timezone, string dateFormat);
        /// <summary>
        /// Takes a user id in addition to what GetAllContact takes.
        /// </summary>
        Task<SearchPage> GetAllContactWithCustomFiled(Guid tenantId, string userId, long workspaceId, SearchPage search, string timezone, string dateFormat);
        /// <summary>
        /// Needs tenant, workspace, timezone and date format besides the id, unlike GetGroupById,
        /// which takes only the id.
        /// </summary>
        Task<ContactDto> GetContactById(Guid tenantId, long Id, long workspaceId, string timezone, string dateFormat);
        Task<long> AddContact(Guid tenantId, ContactVM vm);
        Task<bool> UpdateContact(Guid tenantId, long id, ContactVM vm);
        Task<bool> DeleteContact(Guid tenantId, long workspaceId, List<long> ids);
        /// <summary>
        /// Takes no workspace id, whereas GroupMarkActive does.
        /// </summary>
        Task<bool> MarkActive(Guid tenantId, long id, bool isActive);
        /// <summary>
        /// Takes only the view model, with no tenant id.
        /// </summary>
        Task<bool> AddContactsInGroup(GroupContactDetailVM vm);
        Task<List<LookupDto>> GetAllContactLookup(Guid tenantId, long workspaceId);
        Task<bool> DeleteContactFromGroup(Guid tenantId, GroupContactDetailVM vm);
        Task<bool> GroupMarkActive(Guid tenantId, long workspaceId, long id, bool isActive);
        /// <summary>
        /// Import records who created it through createdById, and takes its data from a
        /// ContactImportDetailsVM.
        /// </summary>
        Task<bool> Import(Guid tenantId, string createdById, ContactImportDetailsVM vm);
        void CheckDuplicateGroupName(Guid tenantId, long workspaceId, string name, long? id = null);
        /// <summary>
        /// Duplicate check uses both email and phone within a workspace; the optional id defaults
        /// to null.
        /// </summary>
        void CheckDuplicateContact(Guid tenantId, long workspaceId, string email, string phone, long? id = null);
    }
}
