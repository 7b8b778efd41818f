/*
 * Registers AutoMapper maps from entities to DTOs and from view models and DTOs to entities;
 * members match by name unless a ForMember rule renames, filters or ignores one. Each map runs one
 * way, and the feedback response pair is declared in both directions.
 */
using AutoMapper;
using Models.Db.Campaigns;
using Models.Db.CustomField;
using Models.Db.Roles;
using Models.Db.Templates;
using Models.Db.Users;
using Models.Db.WorkFlows;
using Models.Dto.Campaign;
using Models.Dto.CustomField;
using Models.Dto.Roles;
using Models.Dto.Templates;
using Models.Dto.Users;
using Models.Dto.Workflows;
using Models.VM;

namespace Infrastructure
{
    /// <summary>
    /// The maps the services' Mapper.Map calls use. There is no map from TemplateFeedbackResponse
    /// to itself, so mapping one hands back the same tracked instance.
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            CreateMap<CampaignReminder, CampaignReminderDto>();
            CreateMap<CustomFields, CustomFieldsDto>();
            CreateMap<ContactCustomFields, CustomFieldsValueDto>();
            CreateMap<CustomFieldVM, CustomFields>();
            // WorkFlow.CreatedAt goes to CreatedOn and the node collection to WorkflowNodeList,
            // each node through the map below.
            CreateMap<WorkFlow, WorkFlowDto>()
                .ForMember(x => x.CreatedOn, o => o.MapFrom(x => x.CreatedAt))
                .ForMember(x => x.WorkflowNodeList, o => o.MapFrom(x => x.WorkFlowNodes));
            CreateMap<WorkFlowNode, WorkflowNodeDto>()
                .ForMember(x => x.EmailId, o => o.MapFrom(x => x.EmailConfigurationId));
            CreateMap<Template, TemplateDto>()
                .ForMember(x => x.CreatedAt, o => o.Ignore())
                .ForMember(x => x.TemplateResponses, o => o.MapFrom(x => x.TemplateFeedbackResponses!.Where(r => r.Active)));
            CreateMap<TemplateFeedbackResponse, TemplateFeedbackResponseDto>();
            CreateMap<TemplateVM, Template>();
            CreateMap<TemplateFeedbackResponseDto, TemplateFeedbackResponse>();
            CreateMap<ApplicationUser, UserDto>();
            CreateMap<ApplicationUser, TeamDto>()
                .ForMember(x => x.CreatedAt, o => o.Ignore())
                .ForMember(x => x.Roles, o => o.Ignore());
            CreateMap<RoleAccess, RoleAccessDto>();
        }
    }
}
