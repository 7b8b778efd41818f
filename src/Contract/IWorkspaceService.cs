/*
 * Contract for a tenant's workspaces: listing, add, update, delete, activation, membership, and
 * email confirmation of a workspace.
 */
using Models;
using Models.Db.Workspaces;
using Models.Dto.Workspace;
using Models.VM;

namespace Infrastructure.Services.Contract
{
    public interface IWorkspaceService
    {
        /// <summary>
        /// The isAdmin flag is passed to the workspace listing along with the user id.
        /// </summary>
        Task<IEnumerable<WorkspaceDDL>> GetAll(Guid tenantId, string userId, bool isAdmin);
        Task<SearchPage> GetAll(Guid tenantId, SearchPage search);
        /// <summary>
        /// Returns a tuple holding the new id and a string.
        /// </summary>
        Task<(long, string)> Add(Guid tenantId, string createdById, WorkspaceVM vm);
        Task<(bool, string)> Update(Guid tenantId, long id, WorkspaceVM vm);
        Task<bool> Delete(Guid tenantId, long id);
        Task<bool> MarkActive(Guid tenantId, long id, bool isActive);
        /// <summary>
        /// Returns a success flag, the workspace and a sequence of strings.
        /// </summary>
        Task<(bool, Workspace, IEnumerable<string>)> AddMembers(string[] membersId, long workspaceId, Guid tenantId);
        /// <summary>
        /// Despite its name, membersId here is a single string, not an array as in AddMembers.
        /// </summary>
        Task<(bool, Workspace, string)> RemoveMembers(string membersId, long workspaceId, Guid tenantId);
        /// <summary>
        /// Confirmation takes a code and a name for the given workspace.
        /// </summary>
        Task<bool> EmailConfirmed(Guid tenantId, long workspaceId, string code, string name);
        void CheckByEmail(string email, Guid tenantId, long? id = null);
        Task<Workspace> ResendEmailVerification(Guid tenantId, long workspaceId);
        Task SetUserActiveWorkspace(Guid tenantId, string userId);
    }
}
