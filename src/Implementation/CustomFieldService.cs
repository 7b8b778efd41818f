/*
 * Manages per-user custom field definitions, the values contacts hold for them, and which columns
 * a user's table shows and in what order. Each method works through the unit of work inherited
 * from BaseService. Where a method writes, it commits with one SaveChangesAsync and reports
 * whether any row changed. CheckDuplicate signals a clash by throwing, and neither Add nor Update
 * calls it themselves. GetCustomFieldForTableDisplayField merges fixed contact columns with custom
 * fields into one list. AddDisplayFieldsCustomFields replaces the stored list with the caller's
 * order.
 */
using System.Net.Http;
using System.Security.Policy;
using AutoMapper;
using Infrastructure.Services.Contract;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Models;
using Models.Db.CustomField;
using Models.Dto.CustomField;
using Models.VM;
using Shared.Constant;
using Shared.Constant.Enums;

namespace Infrastructure.Services.Implementation;

public class CustomFieldService : BaseService, ICustomFieldService
{
    /// <summary>
    /// Returns only the user's active fields of the given target type; GetAllForListing below drops
    /// the Active filter.
    /// </summary>
    public async Task<CustomFieldsDto[]> GetAll(string userId, int targetType)
    {
        var res = await UnitOfWork.CustomFields.GetAllAsync(x =>
                x.Active && x.UserId.Equals(userId) && x.TargetType == targetType);
        return Mapper.Map<CustomFieldsDto[]>(res);
    }

    public async Task<CustomFieldsValueDto[]> GetAllContactFieldWithValues(long contactId)
    {
        var res = await UnitOfWork.ContactCustomFields.GetAllAsync(x => x.ContactId == contactId);
        return Mapper.Map<CustomFieldsValueDto[]>(res);
    }


    /// <summary>
    /// Unlike GetAll, this includes inactive fields and sorts by OrderNo after mapping, so the
    /// order comes from the DTO values rather than from the query.
    /// </summary>
    public async Task<CustomFieldsDto[]> GetAllForListing(string userId, int targetType)
    {
        var res = await UnitOfWork.CustomFields.GetAllAsync(x =>

            x.UserId.Equals(userId) && x.TargetType == targetType);
        var values = Mapper.Map<CustomFieldsDto[]>(res);
        return values.OrderBy(x => x.OrderNo).ToArray();
    }

    public void CheckDuplicate(string name, int type, string userId, long? id = null)
    {
        bool invalidName = false;
        // For contact fields these reserved labels are rejected whatever is stored; the name is
        // lowercased first, so "Email" clashes with "email".
        string[] defaultCustomFieldLabels = { "name", "email", "phone" };
        if (type == (int)CustomFieldsTypes.Contact)
        {
            invalidName = defaultCustomFieldLabels.Any(x => x.Equals(name.ToLower()));
        }

        // Looks for another field of the same user and target type with exactly this name.
        var items = UnitOfWork.CustomFields.GetQueryable(x =>
            x.UserId.Equals(userId) && x.Name.Equals(name) && x.TargetType == type);
        // When editing, id excludes the field itself, so keeping its own name is not a clash; for
        // example, saving field 7 under its current name passes.
        if (id.HasValue)
        {
            items = items.Where(x => x.Id != id);
        }

        if (items.Any())
        {
            invalidName = true;
        }

        if (invalidName)
        {
            // A reserved label and a stored duplicate both end here with the same message.
            throw new Exception("Label already exist");
        }
    }

    public async Task<bool> Add(CustomFieldVM vm, string userId)
    {
        var model = Mapper.Map<Models.Db.CustomField.CustomFields>(vm);
        model.UserId = userId;
        // Type is stored lowercased; a null Type from the mapping would throw here.
        model.Type = model.Type.ToLower();
        UnitOfWork.CustomFields.Add(model);
        // True only when the save wrote at least one row.
        return await UnitOfWork.SaveChangesAsync() > 0;
    }

    public async Task<bool> Update(string name, bool isRequired, long id, string userId)
    {
        // The user filter makes another user's id return false instead of updating.
        var res = await UnitOfWork.CustomFields.GetAsync(x => x.Id == id && x.UserId.Equals(userId));
        if (res == null)
        {
            return false;
        }

        // Only the name and the required flag change, and this method does not run CheckDuplicate.
        res.Name = name;
        res.IsRequired = isRequired;
        UnitOfWork.CustomFields.Update(res);
        return await UnitOfWork.SaveChangesAsync() > 0;
    }

    public async Task<bool> Delete(long id, string userId, bool forcefully)
    {
        var field = await UnitOfWork.CustomFields.GetAsync(x => x.Id == id && x.UserId.Equals(userId));
        if (field == null) return false;

        // count stays 0 for non-contact fields, so those delete without a usage check.
        int count = 0;
        if (!forcefully)
        {
            if (field.TargetType == (int)CustomFieldsTypes.Contact)
            {
                // Counts the values contacts have stored for this field; any value blocks a normal
                // delete.
                count = UnitOfWork.ContactCustomFields.Count(x => x.CustomFieldsId == field.Id);
            }
        }
        else
        {
            if (field.TargetType == (int)CustomFieldsTypes.Contact)
            {
                // A forced delete queues removal of every contact value for the field before
                // removing the field itself.
                var valuesData = await UnitOfWork.ContactCustomFields.GetAllAsync(x => x.CustomFieldsId == field.Id);
                UnitOfWork.ContactCustomFields.RemoveRange(valuesData.ToArray());
            }
        }

        // Display-column rows pointing at this field are queued for removal in either mode; if the
        // throw below fires, this method saves nothing.
        var deleteDisplayFields =
            await UnitOfWork.CustomFieldTableDisplayFields.GetAllAsync(x => x.ColumnId == field.Id);
        UnitOfWork.CustomFieldTableDisplayFields.RemoveRange(deleteDisplayFields.ToArray());
        // The non-short-circuit | gives the same result as || here because both sides are plain
        // bools.
        if (count == 0 | forcefully)
        {
            UnitOfWork.CustomFields.Remove(field);
        }
        else
        {
            // The message carries the count and the enum name of the target type, for example 3
            // and Contact.
            throw new Exception(
                $"This custom field is already associated with {count} {(CustomFieldsTypes)field.TargetType}.");
        }

        return await UnitOfWork.SaveChangesAsync() > 0;
    }

    /// <summary>
    /// Treats vm.CustomFields as the full set to activate: listed fields become active and every
    /// other field of the target type becomes inactive; an empty or null list deactivates all of
    /// them.
    /// </summary>
    public async Task<bool> MakeActive(CustomFieldActiveVM vm, string userId)
    {
        var res = await UnitOfWork.CustomFields.GetAllAsync(x => x.UserId.Equals(userId) && x.TargetType == vm.TargetType);
        bool saved = false;
        // Set "active" state as per the incoming array data
        foreach (var item in res)
        {
            if (vm.CustomFields?.Any() == true)
            {
                var result = vm.CustomFields.FirstOrDefault(x => x.Id == item.Id);
                if (result != null)
                {
                    // OrderNo is taken only when a field switches from inactive to active; an
                    // already active field keeps its stored order even if the request sends a new
                    // one.
                    if (!item.Active)
                    {
                        item.Active = true;
                        item.OrderNo = result.OrderNo;
                        saved = true;
                    }
                }
                else if (item.Active)
                {
                    item.Active = false;
                    saved = true;
                }
            }
            else if (item.Active)
            {
                item.Active = false;
                saved = true;
            }
        }

        // Skips the save when nothing changed and still reports success.
        if (saved)
        {
            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        return true;
    }

    /// <summary>
    /// Replaces the user's stored display columns for the target type with dto, in dto's order.
    /// </summary>
    public async Task<bool> AddDisplayFieldsCustomFields(string userId, int targetType,
        CustomFieldTableDisplayFieldsDto[] dto)
    {
        //remove old items for userId
        var res = await UnitOfWork.CustomFieldTableDisplayFields.GetAllAsync(x =>
            x.UserId.Equals(userId) && x.TargetType == targetType);
        // Old rows are removed before the new ones are inserted, and the same SaveChangesAsync
        // commits both.
        if (res != null && res.Any())
        {
            UnitOfWork.CustomFieldTableDisplayFields.RemoveRange(res.ToArray());
        }


        //reinsert all
        if (dto?.Any() == true)
        {
            foreach (var (val, i) in dto.Select((val, i) => (val, i)))
            {
                // Order numbers come from array position starting at 1, so dto[0] gets 1 and
                // dto[2] gets 3; incoming OrderNo values are ignored.
                var orderNo = i + 1;
                var item = new CustomFieldTableDisplayFields
                {
                    UserId = userId,
                    ColumnId = val.Id,
                    IsActive = val.IsActive,
                    OrderNo = orderNo,
                    TargetType = targetType
                };
                UnitOfWork.CustomFieldTableDisplayFields.Add(item);
            }

            return await UnitOfWork.SaveChangesAsync() > 0;
        }

        // With an empty dto only the removals are saved, and true is returned even if there was no
        // row to remove.
        await UnitOfWork.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Builds the column list for a table: fixed columns with their saved or default visibility,
    /// followed by the user's custom fields.
    /// </summary>
    public async Task<List<CustomFieldTableDisplayFieldsDto>> GetCustomFieldForTableDisplayField(string userId,
        int targetType)
    {
        // Custom fields are loaded for the contact target type only, whatever targetType is
        // passed.
        int[] targetTypes = [(int)CustomFieldsTypes.Contact];
        var customFields = await UnitOfWork.CustomFields.GetAllAsync(x =>
            x.UserId.Equals(userId) && targetTypes.Contains(x.TargetType));
        //reorder custom field by order no
        if (customFields?.Any() == true)
        {
            customFields = customFields.OrderBy(x => x.OrderNo).ToList();
        }

        var res = await UnitOfWork.CustomFieldTableDisplayFields.GetAllAsync(x =>
            x.UserId.Equals(userId) && x.TargetType == targetType);
        //reorder custom field display
        if (res != null && res.Any())
        {
            res = res.OrderBy(x => x.OrderNo).ToList();
        }

        List<TableDisplayFieldsColumnDto>? staticData = [];
        // Only the contact table has fixed columns; any other target type leaves staticData empty.
        switch ((TableDisplayFieldTargetTypes)targetType)
        {
            case TableDisplayFieldTargetTypes.Contact:
                staticData = StaticTableColumns.ContactTableStaticColumns;
                break;
        }

        var newList = new List<CustomFieldTableDisplayFieldsDto>();
        // With no saved layout, fixed columns are numbered 1, 2, and so on with their default
        // visibility. Custom fields follow hidden and keep their own OrderNo, so numbers from the
        // two groups can overlap.
        if (res != null && !res.Any())
        {
            foreach (var (val, i) in staticData.Select((val, i) => (val, i)))
            {
                var orderNo = i + 1;
                var item = new CustomFieldTableDisplayFieldsDto
                {
                    Name = val.Label,
                    IsActive = val.IsDefault,
                    Id = val.Id,
                    OrderNo = orderNo
                };
                newList.Add(item);
            }

            if (customFields?.Any() == true)
            {
                foreach (var (val, i) in customFields.Select((val, i) => (val, i)))
                {
                    var item = new CustomFieldTableDisplayFieldsDto
                    {
                        Name = val.Name,
                        IsActive = false,
                        Id = val.Id,
                        OrderNo = val.OrderNo
                    };
                    newList.Add(item);
                }
            }
        }
        else if (res != null && res.Any())
        {
            foreach (var item in res)
            {
                //static field
                var staticField = staticData.FirstOrDefault(x => x.Id == item.ColumnId);
                if (staticField != null)
                {
                    var newItem = new CustomFieldTableDisplayFieldsDto
                    {
                        Name = staticField.Label,
                        IsActive = item.IsActive,
                        Id = staticField.Id,
                        OrderNo = item.OrderNo
                    };
                    newList.Add(newItem);
                }
                else
                {
                    //custom field
                    if (customFields?.Any() == true)
                    {
                        var customField = customFields.FirstOrDefault(x => x.Id == item.ColumnId);


                        if (customField != null)
                        {
                            var newItem = new CustomFieldTableDisplayFieldsDto
                            {
                                Name = customField.Name,
                                IsActive = item.IsActive,
                                Id = customField.Id,
                                OrderNo = item.OrderNo
                            };
                            newList.Add(newItem);
                        }
                    }
                }
            }

            if (customFields?.Any() == true)
            {
                //Get missing custom fields apart from default fields which was never added before in the contact table as a display field
                var displayFieldsIds = res.Select(x => x.ColumnId).ToList();
                var missingCustomFields = customFields.Where(x => !displayFieldsIds.Contains(x.Id)).ToArray();
                if (missingCustomFields != null && missingCustomFields.Any())
                {
                    foreach (var item in missingCustomFields)
                    {
                        var newItem = new CustomFieldTableDisplayFieldsDto
                        {
                            Name = item.Name,
                            IsActive = false,
                            Id = item.Id,
                            OrderNo = item.OrderNo
                        };
                        newList.Add(newItem);
                    }
                }
            }
        }

        return newList;
    }

    /// <summary>
    /// Only values that are non-blank and are not the literal text "null" or "undefined" become
    /// rows; all others are skipped.
    /// </summary>
    public async Task<bool> AddCustomFieldInputsForContact(CustomFieldInputVM[] vm, long contactId)
    {
        bool saved = false;
        foreach (var item in vm)
        {
            if (!string.IsNullOrEmpty(item.Value) && !string.IsNullOrWhiteSpace(item.Value) &&
                !item.Value.Equals("null") &&
                !item.Value.Equals("undefined"))
            {
                saved = true;
                UnitOfWork.ContactCustomFields.Add(new ContactCustomFields
                {
                    CustomFieldsId = item.CustomFieldsId,
                    Value = item.Value,
                    ContactId = contactId
                });
            }
        }

        // Returns true without saving when every input was skipped.
        return saved ? await UnitOfWork.SaveChangesAsync() > 0 : true;
    }

    /// <summary>
    /// Updates the contact's existing values in place and adds rows only for fields that have none
    /// yet; rows for fields missing from vm are left as they are.
    /// </summary>
    public async Task<bool> UpdateCustomFieldInputsForContact(CustomFieldInputVM[] vm, long contactId)
    {
        //pull previous all items using contact id
        var oldItems = await UnitOfWork.ContactCustomFields.GetAllAsync(x => x.ContactId.Equals(contactId));
        List<long> allCustomFieldsId = oldItems.Select(x => x.CustomFieldsId).ToList();
        // New items are chosen by field id alone, before any check on their value.
        var listNewItems = vm.Where(x => !allCustomFieldsId.Contains(x.CustomFieldsId)).ToList();

        bool saved = false;
        foreach (var item in oldItems)
        {
            if (string.IsNullOrEmpty(item.Value) || string.IsNullOrWhiteSpace(item.Value) ||
                item.Value.Equals("null") ||
                item.Value.Equals("undefined"))
            {
                // Stored blank-like values are nulled here; a value sent for that row still
                // replaces it below.
                item.Value = null;
            }

            // Nulling a stored blank value above does not set saved by itself.
            var result = vm.FirstOrDefault(x => x.CustomFieldsId == item.CustomFieldsId);
            if (result != null)
            {
                // Any differing incoming value overwrites the stored one, including blank or
                // "null" text; only new rows pass through the blank filter.
                if (item.Value != result.Value)
                {
                    item.Value = result.Value;
                    saved = true;
                }
            }
        }

        if (listNewItems.Any())
        {
            foreach (var item in listNewItems)
            {
                if (!string.IsNullOrEmpty(item.Value) && !string.IsNullOrWhiteSpace(item.Value) &&
                    !item.Value.Equals("null") &&
                    !item.Value.Equals("undefined"))
                {
                    saved = true;
                    UnitOfWork.ContactCustomFields.Add(new ContactCustomFields
                    {
                        CustomFieldsId = item.CustomFieldsId,
                        Value = item.Value,
                        ContactId = contactId
                    });
                }
            }
        }

        return saved ? await UnitOfWork.SaveChangesAsync() > 0 : true;
    }
}
