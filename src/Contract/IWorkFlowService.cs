/*
 * Contract for workflows within a tenant workspace: dropdown data, paged listing, lookup, add,
 * update, bulk delete, activation and duplicate-name checks.
 */
using Models;
using Models.Dto.Workflows;
using Models.VM;

namespace Infrastructure.Services.Contract
{
    public interface IWorkFlowService
    {
        Task<WorkFlowDto[]> GetDDL(Guid tenantId, long workspaceId);
        Task<SearchPage> GetAllWorkFlow(Guid tenantId, long workspaceId, SearchPage search, string timezone, string dateTimeFormat);
        /// <summary>
        /// Takes an int id, while the other workflow methods use long ids.
        /// </summary>
        Task<WorkFlowDto> GetWorkflowById(int Id);
        Task<long> AddWorkflow(Guid tenantId, string createdById, WorkflowVM workflowVM);
        /// <summary>
        /// Receives createdById on update as well as on add.
        /// </summary>
        Task<bool> UpdateWorkFlow(Guid tenantId, string createdById, long id, WorkflowVM workflowVM);
        /// <summary>
        /// Deletes by id array with a tenant id but no workspace.
        /// </summary>
        Task<bool> DeleteWorkFlow(Guid tenantId, long[] id);
        Task<bool> MarkActive(Guid tenantId, long id, bool isActive);
        void CheckDuplicate(Guid tenantId, long workspaceId, string name, long? id = null);
    }
}
