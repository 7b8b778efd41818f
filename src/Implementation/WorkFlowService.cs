/*
 * Manages workflows and their nodes for a tenant and workspace through the UnitOfWork
 * repositories. Writes are committed by calling SaveChangesAsync. Listing builds a projected query
 * of workflows and their nodes, sorts it one of two ways, counts it, then pages it into the
 * caller's SearchPage. Adding saves the workflow before its nodes so they can take its generated
 * Id. Updating either edits the workflow in place by replacing all its nodes, or, when campaigns
 * reference it, creates a fresh workflow through AddWorkflow and moves in-progress campaigns onto
 * it. Deleting flags workflows and hard-removes their nodes.
 */
using System.Linq.Expressions;
using AutoMapper;
using MailKit;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.Db.WorkFlows;
using Models.Dto.Workflows;
using Models.VM;
using Infrastructure.Services.Contract;
using Infrastructure.Services.Repositories;
using Shared.Constant.Enums;
using System.Linq;
using System.Linq.Dynamic.Core;
using MimeKit;

namespace Infrastructure.Services.Implementation
{
    public class WorkFlowService : BaseService, IWorkFlowService
    {
        /// <summary>
        /// Returns every workflow in the tenant and workspace, mapped to DTOs, with no paging or
        /// sorting.
        /// </summary>
        public async Task<WorkFlowDto[]> GetDDL(Guid tenantId, long workspaceId)
        {
            var workflows = await UnitOfWork.WorkFlow.GetAllAsync(x => x.TenantId.Equals(tenantId) && x.WorkspaceId.Equals(workspaceId));
            return Mapper.Map<WorkFlowDto[]>(workflows);
        }

        public async Task<SearchPage> GetAllWorkFlow(Guid tenantId, long workspaceId, SearchPage search, string timezone, string dateTimeFormat)
        {
            List<WorkFlowDto> workFlowList;
            IQueryable<WorkFlowDto> query;
            IQueryable<WorkFlow> workflowQuery = UnitOfWork.WorkFlow.GetQueryable(x =>
                x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId);

            // The match ignores case and accepts substrings, so "CreatedOn" or "createdon" takes
            // the else branch. Any other column is sorted on the entity before projection, so it
            // must name a WorkFlow property.
            if (!search.SortColumn.ToLower().Contains("createdon"))
            {
                // Builds a Dynamic LINQ ordering string with CreatedAt as a tie-breaker in the
                // same direction. For example, SortColumn "Name" and SortOrder "desc" give "Name
                // desc, CreatedAt desc".
                IQueryable<WorkFlow>? modifiedQuery = workflowQuery.OrderBy(search.SortColumn + " " + search.SortOrder + ", " +
                    "CreatedAt " + search.SortOrder);
                query = modifiedQuery.Select(x => new WorkFlowDto
                {
                    Id = x.Id,
                    Name = x.Name,
                    CreatedOn = x.CreatedAt,
                    WorkflowNodeList = x.WorkFlowNodes!.Select(y => new WorkflowNodeDto
                    {
                        Id = y.Id,
                        WorkFlowId = y.WorkFlowId,
                        TemplateId = y.TemplateId,
                        TemplateType = y.TemplateType,
                        ParentId = y.ParentId,
                        NodeId = y.NodeId,
                        NodeType = y.NodeType,
                        ReplyType = y.ReplyType
                    }).ToList()
                });
            }
            else
            {
                // Projects first and then sorts the DTO with OrderByProperties. This allows up to
                // four sort column and order pairs and passes the timezone and date format, so
                // column names here refer to WorkFlowDto members such as CreatedOn.
                query = workflowQuery.Select(x => new WorkFlowDto
                {
                    Id = x.Id,
                    Name = x.Name,
                    CreatedOn = x.CreatedAt,
                                        WorkflowNodeList = x.WorkFlowNodes!.Select(y => new WorkflowNodeDto
                                        {
                                            Id = y.Id,
                                            WorkFlowId = y.WorkFlowId,
                                            TemplateId = y.TemplateId,
                                            TemplateType = y.TemplateType,
                                            ParentId = y.ParentId,
                                            NodeId = y.NodeId,
                                            NodeType = y.NodeType,
                                            ReplyType = y.ReplyType
                                        }).ToList()
                }).OrderByProperties(search.SortColumn, search.SortOrder, search.SortColumn1, search.SortOrder1, search.SortColumn2, search.SortOrder2, search.SortColumn3,search.SortOrder3, timeZone: timezone, dateTimeFormat);
            }

            // Counts the whole filtered query before paging, so RecordTotalCount is the total
            // across all pages, not the page size.
            search.RecordTotalCount = query.Count();

            // Only the page that GetPage selects from the search settings is materialized.
            workFlowList = await query.GetPage(search).ToListAsync();

            // The caller's SearchPage instance is filled in and returned, not copied.
            search.ResponseData = workFlowList;
            return search;
        }

        /// <summary>
        /// Filters on Id alone, with no tenant or workspace check. CreatedOn is not projected, and
        /// the result is null when no workflow matches.
        /// </summary>
        public async Task<WorkFlowDto> GetWorkflowById(int Id)
        {
            var workflow = UnitOfWork.WorkFlow.GetQueryable(x => x.Id.Equals(Id)).Select(x => new WorkFlowDto
            {
                Name = x.Name,
                Id = x.Id,
                WorkflowNodeList = x.WorkFlowNodes!.Select(y => new WorkflowNodeDto
                {
                    Id = y.Id,
                    WorkFlowId = y.WorkFlowId,
                    TemplateId = y.TemplateId,
                    TemplateType = y.TemplateType,
                    ParentId = y.ParentId,
                    NodeId = y.NodeId,
                    NodeType = y.NodeType,
                    ReplyType = y.ReplyType
                }).ToList()
            }).FirstOrDefault();

            return workflow;
        }

        public async Task<long> AddWorkflow(Guid tenantId, string createdById, WorkflowVM vm)
        {
            // New workflows always start with IsActive set to true, whatever the view model holds.
            var workflow = new WorkFlow()
            {
                Name = vm.Name,
                TenantId = tenantId,
                IsActive = true,
                WorkspaceId = vm.WorkspaceId,
                CreatedById = createdById,
                Status = vm.Status
            };
            UnitOfWork.WorkFlow.Add(workflow);
            // This first save is needed so that workflow.Id holds the generated key before the
            // nodes below reference it. It also means the workflow stays saved even if the later
            // node save fails.
            await UnitOfWork.SaveChangesAsync();

            // An empty node list skips the loop, and the save below then has no node rows to
            // write.
            if (vm.WorkflowNodeList.Count > 0)
            {
                foreach (var item in vm.WorkflowNodeList)
                {
                    // Nodes copy the client's NodeId and ParentId as given, and SMSConfigurationId
                    // is always left null.
                    var newItem = new WorkFlowNode
                    {
                        WorkFlowId = workflow.Id,
                        TemplateId = item.TemplateId,
                        TemplateType = item.TemplateType,
                        ParentId = item.ParentId,
                        NodeId = item.NodeId,
                        NodeType = item.NodeType,
                        ReplyType = item.ReplyType,
                        Subject = item.Subject ?? string.Empty,
                        EmailConfigurationId = item.EmailId,
                        SMSConfigurationId = null,
                        TemplateCategoryId = item.TemplateCategoryId
                    };

                    if (item.EmailId is > 0)
                    {
                        newItem.EmailConfigurationId = item.EmailId;
                    }

                    UnitOfWork.WorkFlowNode.Add(newItem);
                }
            }
            // Commits the queued nodes in one save.
            await UnitOfWork.SaveChangesAsync();

            // Returns the new key. UpdateWorkFlow uses it to repoint campaigns.
            return workflow.Id;
        }

        public async Task<bool> UpdateWorkFlow(Guid tenantId, string createdById, long id, WorkflowVM vm)
        {
            // The lookup is limited to the tenant, the view model's workspace and the id; a miss
            // throws.
            WorkFlow? model = await UnitOfWork.WorkFlow.GetAsync(x => x.WorkspaceId == vm.WorkspaceId && x.TenantId.Equals(tenantId) && x.Id == id);
            if (model == null)
            {
                throw new Exception("WorkFlow not found");
            }
            
            
            // Whether any campaign uses this workflow decides between creating a replacement and
            // editing in place.
            var workflowCampaigns = await UnitOfWork.Campaign.GetAllAsync(x => x.WorkFlowId != null && x.WorkFlowId == id);
            if (workflowCampaigns.Any())
            {
                // If any campaign is in progress, the edited definition becomes a new workflow.
                // Only the in-progress campaigns are repointed to it, and campaigns in other
                // statuses stay on the original.
                if (workflowCampaigns.Any(x => x.Status == CampaignStatus.Progress))
                {
                    var progressCampaigns = workflowCampaigns.Where(x => x.Status == CampaignStatus.Progress).ToList();
                    if (progressCampaigns.Any())
                    {
                        var workFlowId = await AddWorkflow(tenantId, createdById, vm);
                        foreach (var campaign in progressCampaigns)
                        {
                            campaign.WorkFlowId = workFlowId;
                        }
                    }
                }
                else if (workflowCampaigns.All(x => x.Status == CampaignStatus.Completed))
                {
                    await AddWorkflow(tenantId, createdById, vm);
                }
                else if (workflowCampaigns.All(x => x.Status == CampaignStatus.Progress))
                {
                    var workFlowId = await AddWorkflow(tenantId, createdById, vm);
                    foreach (var campaign in workflowCampaigns)
                    {
                        campaign.WorkFlowId = workFlowId;
                    }
                }
                
                // In every campaign case the original keeps its name and nodes, and only its
                // Status is forced to Enabled. The campaign WorkFlowId edits are left for the
                // final save.
                model.Status = (int)WorkFlowStatus.Enabled;
            }
            else
            {
                // With no referencing campaigns, the workflow is edited in place.
                model.Name = vm.Name;
                model.Status = vm.Status;
                UnitOfWork.WorkFlow.Update(model);

                // An empty node list leaves the existing nodes untouched rather than clearing
                // them.
                if (vm.WorkflowNodeList.Count > 0)
                {
                    var nodeList = await UnitOfWork.WorkFlowNode.GetAllAsync(x => x.WorkFlowId == id);
                    // Remove all node first then add
                    if (nodeList is not null)
                    {
                        UnitOfWork.WorkFlowNode.RemoveRange(nodeList);
                        // The removal is saved on its own before the replacement nodes are queued.
                        await UnitOfWork.SaveChangesAsync();
                    }

                    // Then Add  Nodes
                    var workflowNodes = vm.WorkflowNodeList.Select(x => new WorkFlowNode
                    {
                        WorkFlowId = id,
                        TemplateId = x.TemplateId,
                        TemplateType = x.TemplateType,
                        ParentId = x.ParentId,
                        NodeId = x.NodeId,
                        NodeType = x.NodeType,
                        ReplyType = x.ReplyType,
                        Subject = x.Subject ?? string.Empty,
                        EmailConfigurationId = x.EmailId,
                        TemplateCategoryId = x.TemplateCategoryId
                    });
                    // The replacement nodes reuse the same workflow id, so the rebuilt node list
                    // fully replaces the old one.
                    UnitOfWork.WorkFlowNode.AddRange(workflowNodes);
                }
            }
            // Returns true only if the final save wrote at least one row.
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        public async Task<bool> DeleteWorkFlow(Guid tenantId, long[] id)
        {
            var model = await UnitOfWork.WorkFlow.GetAllAsync(x => x.TenantId.Equals(tenantId) && id.Contains(x.Id));
            // An empty result throws. Ids that belong to another tenant are silently ignored.
            if (model?.Any() == false)
            {
                throw new Exception("WorkFlow not found");
            }
            
            foreach (WorkFlow? item in model)
            {
                // Workflows whose Status is already Deleted are skipped. For the others only
                // IsDeleted is set, and Status is left unchanged.
                if (item.Status != (int)WorkFlowStatus.Deleted)
                {
                    item.IsDeleted = true;
                    UnitOfWork.WorkFlow.Update(item);
                }
            }

            // Removes the nodes of every matched workflow, including those skipped above, and this
            // removal is permanent.
            var nodes = await UnitOfWork.WorkFlowNode.GetAllAsync(x => model.Select(w => w.Id).Contains((long)x.WorkFlowId));
            if (nodes.Any())
            {
                UnitOfWork.WorkFlowNode.RemoveRange(nodes);

            }

            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Rejects a missing workflow and one whose Status is Deleted, then sets only the IsActive
        /// flag.
        /// </summary>
        public async Task<bool> MarkActive(Guid tenantId, long id, bool isActive)
        {
            var workFlow = await UnitOfWork.WorkFlow.GetAsync(x => x.TenantId.Equals(tenantId) && x.Id == id);
            if (workFlow == null)
            {
                throw new Exception("WorkFlow not found");
            }

            if (workFlow.Status == (int)WorkFlowStatus.Deleted)
            {
                throw new Exception("WorkFlow is already deleted");
            }

            workFlow.IsActive = isActive;
            UnitOfWork.WorkFlow.Update(workFlow);

            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Throws when the name is already used in the workspace, and returns nothing when it is
        /// free.
        /// </summary>
        public void CheckDuplicate(Guid tenantId, long workspaceId, string name, long? id = null)
        {
            IQueryable<WorkFlow>? workflow = UnitOfWork.WorkFlow.GetQueryable(x => x.TenantId.Equals(tenantId) && x.WorkspaceId == workspaceId && x.Name.Equals(name));
            if (workflow == null)
            {
                throw new Exception("WorkFlow not found");
            }
            if (id != null)
            {
                // When an id is given, that workflow is excluded, so it can keep its own name. For
                // example, if workflow 5 is named "A", checking "A" with id 5 passes, but checking
                // it with no id throws.
                workflow = workflow.Where(x => x.Id != id);
            }
            if (workflow.Any())
            {
                throw new Exception("WorkFlow name already exist");
            }
        }
    }
}
