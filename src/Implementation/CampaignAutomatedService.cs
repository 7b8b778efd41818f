/*
 * Builds the outgoing email and SMS payloads for campaigns and moves automated campaigns through
 * their workflow. Regular campaigns get one shared payload listing every audience address.
 * Automated campaigns get one payload per audience contact, where the email body is the node's
 * template followed by feedback buttons. Each button links to the feedback endpoint with an
 * encrypted JSON CampaignResponseDto. Feedback decrypts that token, picks the child node for the
 * chosen reply and builds the next payload the same way. Reminder background-job rows are stored,
 * listed and deleted through the shared UnitOfWork, and Mapper converts reminders to DTOs.
 */
using Infrastructure.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Models;
using Models.Db.Campaigns;
using Models.Db.Templates;
using Models.Dto.Campaign;
using Models.VM;
using Newtonsoft.Json;
using Shared.Helper;
using Shared.Constant;

namespace Infrastructure.Services.Implementation;

public class CampaignAutomatedService : BaseService, ICampaignAutomatedService
{
    /// <summary>
    /// Settings read once at construction; only ApiBaseUrl is used, as the prefix of every feedback
    /// link built in CreateFeedbackResponse.
    /// </summary>
    private readonly AppSettingsDto options;

    public CampaignAutomatedService(IOptions<AppSettingsDto> options)
    {
        this.options = options.Value;
    }

    /// <summary>
    /// Returns the first campaign matching both tenant and id, with no related data requested, or
    /// null when there is none.
    /// </summary>
    public Campaign? GetCompaignById(Guid tenantId, long campaignId)
    {
       return UnitOfWork.Campaign.Include(x => x.TenantId.Equals(tenantId) && x.Id == campaignId).FirstOrDefault();
    }
    /// <summary>
    /// Builds one payload for the whole audience. Missing templates, configs or audiences leave
    /// empty strings and empty lists rather than nulls, so callers always get non-null fields once
    /// the campaign exists.
    /// </summary>
    public CampaignLiveDto? SendRegularCampaignReminder(Guid tenantId, long campaignId)
    {
        Campaign? campaign = UnitOfWork.Campaign.Include(x => x.TenantId.Equals(tenantId) && x.Id == campaignId, x => x.CampaignReminders, x => x.CampaignsCategory, x => x.EmailConfig, x => x.EmailTemplate, x => x.SMSTemplate, x => x.SMSConfig)
            .Include(x => x.CampaignAudiences).ThenInclude(x => x.Contact)
            .Include(x => x.WorkFlow).ThenInclude(x => x.WorkFlowNodes)
            .FirstOrDefault();

        if (campaign == null) { return null; }

        string template = string.Empty;
        string subject = string.Empty;
        string smsTemplate = string.Empty;
        string emailSender = string.Empty;
        string phoneSender = string.Empty;
        List<string> audienceEmails = new List<string>();
        List<string> audiencePhones = new List<string>();

        if (campaign.EmailTemplate != null)
        {
            subject = campaign.EmailTemplate.Subject;
            template = campaign.EmailTemplate.Content;
        }
        if (campaign.SMSTemplate != null)
        {
            smsTemplate = campaign.SMSTemplate.Content;
        }
        if (campaign.EmailConfig != null)
        {
            emailSender = campaign.EmailConfig.Email;
        }
        if (campaign.SMSConfig != null)
        {
            phoneSender = campaign.SMSConfig.SMS;
        }
        // Both lists are projected from the same audience sequence, so index i in the email list
        // and the phone list belong to the same contact.
        if (campaign.CampaignAudiences?.Any() == true)
        {
            audienceEmails = campaign.CampaignAudiences.Select(x => x.Contact.Email).ToList();
            audiencePhones = campaign.CampaignAudiences.Select(x => x.Contact.PhoneNumber).ToList();
        }

        CampaignLiveDto result = new CampaignLiveDto
        {
            AudienceEmails = audienceEmails,
            AudiencePhone = audiencePhones,
            EmailTemplate = template,
            SMSTemplate = smsTemplate,
            SenderEmail = emailSender,
            SenderPhone = phoneSender,
            EmailSubject = subject,
            CampaignReminder = Mapper.Map<CampaignReminderDto[]>(campaign.CampaignReminders)
        };

        return result;
    }

    /// <summary>
    /// Turns a clicked feedback link back into workflow state and builds the next message for that
    /// one contact. It returns null whenever the campaign, contact, workflow or next node cannot be
    /// resolved, and throws only for an unreadable token.
    /// </summary>
    public CampaignAutomatedLiveDto? Feedback(string token)
    {
        string template = string.Empty;
        string subject = string.Empty;
        string nodeSubject = string.Empty;
        string emailSender = string.Empty;
        string phoneSender = string.Empty;
        string audienceEmail = string.Empty;
        string audiencePhone = string.Empty;
        CampaignResponseDto obj = new CampaignResponseDto();
        string campaignResponseJson = string.Empty;
        // Every failure in unescaping, decrypting or deserializing ends in the same generic
        // exception, so callers see one message whatever the cause was.
        try
        {
            // 1. Validate token
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("Invalid campaign response");
            }

            // 2. Decrypt and parse campaign data
            campaignResponseJson = EncryptionHelper.Decrypt(Uri.UnescapeDataString(token));
            obj = JsonConvert.DeserializeObject<CampaignResponseDto>(campaignResponseJson);
            if (obj == null)
            {
                throw new Exception("Invalid campaign response");
            }
        }
        catch (Exception)
        {
            throw new Exception("Invalid campaign response");
        }

        // 3. Fetch campaign data
        var campaign = UnitOfWork.Campaign.Include(x =>
            x.WorkspaceId == obj.WorkspaceId && x.WorkFlowId == obj.WorkFlowId && x.Id == obj.CampaignId,
            x => x.CampaignReminders, x => x.CampaignsCategory, x => x.EmailConfig, x => x.EmailTemplate, x => x.SMSTemplate, x => x.SMSConfig)
            .Include(x => x.CampaignAudiences).ThenInclude(x => x.Contact)
            .Include(x => x.WorkFlow).ThenInclude(x=> x.WorkFlowNodes).ThenInclude(x => x.EmailConfiguration)
            .FirstOrDefault();

        // Campaigns with type 1 are excluded, so feedback only advances campaigns of other types.
        if (campaign == null || campaign.CampaignTypeId == 1) { return null; }

        if (campaign?.CampaignAudiences?.Any() != true) { return null; }

        // Null if the token's email no longer matches any audience contact.
        audienceEmail = campaign.CampaignAudiences.FirstOrDefault(x => x.Contact.Email.Equals(obj.AudienceEmail))?.Contact.Email;
        // The phone is found by matching on email, like the line above; string.Equals here is
        // ordinal and case-sensitive, so an email that differs only in case finds no contact.
        audiencePhone = campaign.CampaignAudiences.FirstOrDefault(x => x.Contact.Email.Equals(obj.AudienceEmail))?.Contact.PhoneNumber;
        if (audienceEmail == null) { return null; }

        var workFlow = campaign.WorkFlow;

        if (workFlow == null || workFlow.IsActive == false) { return null; }

        var workflowNodes = workFlow.WorkFlowNodes;
        if (workflowNodes == null || !workflowNodes.Any()) { return null; }

        // find the current node
        var node = workflowNodes.FirstOrDefault(x => x.Id == obj.NodeId);
        // The token carries the node's database Id, while parent links below use NodeId. The
        // current node is found by Id and must be a Normal node to continue.
        if(node == null || !node.NodeType.Equals(WorkFlowNodeTypes.Normal)) { return null; }

        // find the next childnode of the current node
        var nextNode = workflowNodes.FirstOrDefault(x => x.ParentId != null && x.ParentId.Equals(node.NodeId) && x.ReplyType == obj.ReplyType);
        // Picks the child of the current node whose ReplyType equals the reply in the token; if
        // several match, the first one wins.
        if(nextNode == null || !nextNode.NodeType.Equals(WorkFlowNodeTypes.Normal)) { return null; }

        // load the template with feedback responses
        var nextTemplate = UnitOfWork.Template.Include(x => x.Id == nextNode.TemplateId, x => x.TemplateFeedbackResponses).FirstOrDefault();
        // A next node whose TemplateId resolves to no template ends the flow with null rather than
        // sending an empty body.
        if(nextTemplate == null) { return null; }

        List<TemplateFeedbackResponse> feedbackResponses = new List<TemplateFeedbackResponse>();
        if (nextTemplate != null && nextTemplate.TemplateFeedbackResponses?.Any() == true)
        {
            feedbackResponses = nextTemplate.TemplateFeedbackResponses.Where(x => x.Active).ToList();

            // Children of the next node decide which buttons are offered. For example, children
            // with reply types {1} and active responses with types 1 and 2 leave only the type-1
            // button. With no Normal children, every active response is kept.
            var nextNodeChilds = workflowNodes.Where(x => nextNode.NodeId.Equals(x.ParentId) && x.NodeType.Equals(WorkFlowNodeTypes.Normal)).ToList();
            // if the node has childs then only include the feedbacks with replytype equal to child replytype
            if(nextNodeChilds != null && nextNodeChilds.Any())
            {
                var nextNodeChildsReplyType = nextNodeChilds.Select(x => x.ReplyType).ToList();
                feedbackResponses = feedbackResponses.Where(x => nextNodeChildsReplyType.Contains(x.ReplyType)).ToList();
                if (feedbackResponses != null && !feedbackResponses.Any())
                {
                    feedbackResponses = new List<TemplateFeedbackResponse>();
                }
            }
        }

        // The new token points at the next node, and records the answered node as PreviousNodeId
        // so GetAllCampaignReminderJobIds can find the reminder jobs scheduled for it.
        CampaignResponseDto vm = new CampaignResponseDto()
        {
            WorkFlowId = campaign.WorkFlow.Id,
            CampaignId = campaign.Id,
            NodeId = nextNode.Id,
            WorkspaceId = campaign.WorkspaceId,
            AudienceEmail = audienceEmail,
            AudiencePhone = audiencePhone,
            PreviousNodeId = obj.NodeId,
            TenantId = campaign.TenantId
        };
        // vm is passed by ref and CreateFeedbackResponse sets ReplyType for each button in turn,
        // so the returned CampaignResponse keeps the ReplyType of the last active response. When
        // there are no active responses it keeps the value it had before the call.
        template = CreateFeedbackResponse(nextTemplate?.FeedbackResponseHeading ?? string.Empty, feedbackResponses.ToArray(), nextTemplate.Content, ref vm);

        if(nextNode.EmailConfiguration != null)
        {
            emailSender = nextNode.EmailConfiguration.Email;
        }
        if(nextNode.SMSConfiguration != null)
        {
            phoneSender = nextNode.SMSConfiguration.SMS;
        }
        // Subject and sender settings come from the next workflow node, not from the campaign's
        // own email template or config.
        nodeSubject = nextNode.Subject;

        CampaignAutomatedLiveDto result = new CampaignAutomatedLiveDto
        {
            EmailSubject = nodeSubject,
            EmailTemplate = template,
            SenderEmail = emailSender,
            SenderPhone = phoneSender,
            SMSTemplate = subject,
            AudienceEmail = audienceEmail,
            AudiencePhone = audiencePhone,
            CampaignReminder = Mapper.Map<CampaignReminderDto[]>(campaign.CampaignReminders),
            CampaignResponse = vm
        };

        return result;
    }

    /// <summary>
    /// Starts an automated campaign by building one payload per audience contact for the workflow's
    /// root node. Each payload has its own links, because every token embeds that contact's email
    /// and phone.
    /// </summary>
    public List<CampaignAutomatedLiveDto>? SendAutomatedCampaignReminder(Guid tenantId, long campaignId)
    {
        Campaign? campaign = UnitOfWork.Campaign.Include(x => x.TenantId.Equals(tenantId) && x.Id == campaignId, x => x.CampaignReminders, x => x.CampaignsCategory, x => x.EmailConfig, x => x.EmailTemplate, x => x.SMSTemplate, x => x.SMSConfig)
            .Include(x => x.CampaignAudiences).ThenInclude(x => x.Contact)
            .Include(x => x.WorkFlow).ThenInclude(x => x.WorkFlowNodes).ThenInclude(x => x.EmailConfiguration)
            .FirstOrDefault();

        if (campaign == null)
        {
            return null;
        }

        List<TemplateFeedbackResponse> feedbackResponses = new List<TemplateFeedbackResponse>();
        string emailSender = string.Empty;
        string subject = string.Empty;
        string emailTemplate = string.Empty;
        string smsTemplate = string.Empty;
        string phoneSender = string.Empty;

        var workFlow = campaign.WorkFlow;

        if (workFlow == null || workFlow.IsActive == false) { return null; }

        var workflowNodes = workFlow.WorkFlowNodes;
        if (workflowNodes == null || !workflowNodes.Any()) { return null; }
        
        // find the parent node
        var firstNode = workflowNodes.FirstOrDefault(x => x.ReplyType == WorkFlowNodeReplyTypes.Parent);
        // The root is the first node whose ReplyType is Parent; its subject, template and sender
        // configs drive the first message.
        subject = firstNode.Subject;

        // load the template with feedback responses
        var template = UnitOfWork.Template.Include(x => x.Id == firstNode.TemplateId, x => x.TemplateFeedbackResponses).FirstOrDefault();
        if (template == null) { return null; }

        // Uses the same button filtering as Feedback: only active responses, and if the root has
        // Normal children, only reply types that lead to one of them.
        if(template != null && template.TemplateFeedbackResponses?.Any() == true)
        {
            feedbackResponses = template.TemplateFeedbackResponses.Where(x => x.Active).ToList();

            var nextNodeChilds = workflowNodes.Where(x => firstNode.NodeId.Equals(x.ParentId) && x.NodeType.Equals(WorkFlowNodeTypes.Normal)).ToList();
            // if the node has childs then only include the feedbacks with replytype equal to child replytype
            if (nextNodeChilds != null && nextNodeChilds.Any())
            {
                var nextNodeChildsReplyType = nextNodeChilds.Select(x => x.ReplyType).ToList();
                feedbackResponses = feedbackResponses.Where(x => nextNodeChildsReplyType.Contains(x.ReplyType)).ToList();
                if (feedbackResponses != null && !feedbackResponses.Any())
                {
                    feedbackResponses = new List<TemplateFeedbackResponse>();
                }
            }
        }

        // The audience check comes after the template lookup, so a campaign with no audience still
        // queries the template before returning null.
        if(campaign?.CampaignAudiences?.Any() != true) { return null; }

        if (firstNode.EmailConfiguration != null)
        {
            emailSender = firstNode.EmailConfiguration.Email;
        }
        if (firstNode.SMSConfiguration != null)
        {
            phoneSender = firstNode.SMSConfiguration.SMS;
        }

        List<CampaignAutomatedLiveDto> result = new List<CampaignAutomatedLiveDto>();

        // The dto is created afresh for each contact, so tokens never share state. The body is
        // rebuilt per contact because the links differ even when the template is the same.
        foreach (var item in campaign.CampaignAudiences)
        {
            CampaignResponseDto dto = new CampaignResponseDto()
            {
                WorkFlowId = campaign.WorkFlow.Id,
                CampaignId = campaignId,
                NodeId = firstNode.Id,
                WorkspaceId = campaign.WorkspaceId,
                AudienceEmail = item.Contact.Email,
                AudiencePhone = item.Contact.PhoneNumber
            };

            // CreateFeedbackResponse sets dto.ReplyType while building the links, so the dto
            // stored in the payload holds the last active response's reply type.
            emailTemplate = CreateFeedbackResponse(template?.FeedbackResponseHeading ?? string.Empty, feedbackResponses.ToArray(), template.Content, ref dto);

            CampaignAutomatedLiveDto obj = new CampaignAutomatedLiveDto
            {
                EmailSubject = subject,
                EmailTemplate = emailTemplate,
                SenderEmail = emailSender,
                SenderPhone = phoneSender,
                SMSTemplate = smsTemplate,
                AudienceEmail = item.Contact.Email,
                AudiencePhone = item.Contact.PhoneNumber,
                CampaignReminder = Mapper.Map<CampaignReminderDto[]>(campaign.CampaignReminders),
                CampaignResponse = dto
            };

            result.Add(obj);
        }

        return result;
    }

    /// <summary>
    /// Finds the reminder jobs scheduled for the node a contact has just answered, matched by
    /// PreviousNodeId, workspace, workflow, campaign and exact email.
    /// </summary>
    public async Task<List<CampaignReminderBackgroundJob>> GetAllCampaignReminderJobIds(CampaignResponseDto dto)
    {
        return (await UnitOfWork.CampaignReminderBackgroundJob.GetAllAsync(x => x.NodeId == dto.PreviousNodeId && x.WorkspaceId == dto.WorkspaceId && x.WorkflowId == dto.WorkFlowId && x.CampaignId == dto.CampaignId && x.Email.Equals(dto.AudienceEmail))).ToList();
    }

    /// <summary>
    /// Loads the rows whose Id is in ids and removes them with a single save; ids that match no row
    /// are ignored.
    /// </summary>
    public async Task DeleteCampaignReminderJobIds(long[] ids)
    {
        var data = await UnitOfWork.CampaignReminderBackgroundJob.GetAllAsync(x => ids.Contains(x.Id));
        UnitOfWork.CampaignReminderBackgroundJob.RemoveRange(data);
        await UnitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Adds every job row and saves once, so all rows are written by the same SaveChangesAsync
    /// call.
    /// </summary>
    public async Task AddBackgroundJobData(List<CampaignReminderBackgroundJob> model)
    {
        UnitOfWork.CampaignReminderBackgroundJob.AddRange(model);
        await UnitOfWork.SaveChangesAsync();
    }



    /// <summary>
    /// Appends a centred block with a heading and one link per active feedback response after the
    /// template content. If no response is active, the content is returned unchanged and vm is left
    /// as it was.
    /// </summary>
    private string CreateFeedbackResponse(string feedbackTitle, TemplateFeedbackResponse[] feedbacks, string templateContent, ref CampaignResponseDto vm)
    {
        if (!feedbacks.Any(x => x.Active))
        {
            return templateContent;
        }
        string template = $@"<div style=""width: 100%; padding-top: 20px; text-align: center;"">
        <h1 style=""margin-top: 0; margin-bottom: 35px;"">{feedbackTitle}</h1>
";

        foreach (var item in feedbacks.Where(x => x.Active))
        {
            var labelText = item.Label;
            var backgroundColor = "gray";

            // Reply type 1 gets a green button, 2 gets an orange-red one, and any other value
            // stays gray.
            switch (item.ReplyType)
            {
                case 1:
                    backgroundColor = "#4CAF50";
                    break;
                case 2:
                    backgroundColor = "#FF5722";
                    break;
                default:
                    backgroundColor = "gray";
                    break;
            }

            // Setting ReplyType before serializing makes each link's token differ only in its
            // reply. For example, active responses with types 1 and 2 produce two links whose
            // decrypted JSON has ReplyType 1 and 2.
            vm.ReplyType = item.ReplyType;

            var jsonData = JsonConvert.SerializeObject(vm);
            string campaignResponse = EncryptionHelper.Encrypt(jsonData);
            // The ciphertext is escaped for use in a query string; Feedback reverses this with
            // Uri.UnescapeDataString before calling Decrypt.
            string feedbackApiUrl = options.ApiBaseUrl + $"/api/campaignAutomated/feedback?campaign={Uri.EscapeDataString(campaignResponse)}";

            template = template + $@"       <a href=""{feedbackApiUrl}"" style=""padding: 10px 20px; background-color: {backgroundColor}; color: white; border: none; border-radius: 5px; cursor: pointer; margin: 5px;"">
          {labelText}
        </a>
"; 
        }
        template += "      </div>";
        // The buttons are placed after the original content, so the message text appears above the
        // feedback links.
        template = templateContent + template;
        return template;
    }    
}
