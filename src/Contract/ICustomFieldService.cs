/*
 * Contract for custom field definitions keyed by user id and an int target type rather than by
 * tenant. It also stores the per-contact values for those fields and the choice of fields shown in
 * table displays.
 */
using Models.Dto.CustomField;
using Models.VM;

namespace Infrastructure.Services.Contract
{
    public interface ICustomFieldService
    {
        void CheckDuplicate(string name, int type, string userId, long? id = null);
        Task<bool> Update(string name, bool isRequired, long id, string userId);
        /// <summary>
        /// Shares its parameters with GetAllForListing; both return CustomFieldsDto arrays.
        /// </summary>
        Task<CustomFieldsDto[]> GetAll(string userId, int targetType);
        Task<CustomFieldsDto[]> GetAllForListing(string userId, int targetType);
        Task<bool> Add(CustomFieldVM vm, string userId);
        Task<bool> MakeActive(CustomFieldActiveVM vm, string userId);
        /// <summary>
        /// The forcefully flag is passed to deletion together with the id and user id.
        /// </summary>
        Task<bool> Delete(long id, string userId, bool forcefully);
        /// <summary>
        /// Contact field values arrive as an array of CustomFieldInputVM for a single contact id.
        /// </summary>
        Task<bool> AddCustomFieldInputsForContact(CustomFieldInputVM[] vm, long contactId);
        Task<bool> UpdateCustomFieldInputsForContact(CustomFieldInputVM[] vm, long contactId);
        Task<CustomFieldsValueDto[]> GetAllContactFieldWithValues(long contactId);
        Task<List<CustomFieldTableDisplayFieldsDto>> GetCustomFieldForTableDisplayField(string userId, int targetType);
        /// <summary>
        /// Saves the table display selection as an array for one user and target type.
        /// </summary>
        Task<bool> AddDisplayFieldsCustomFields(string userId, int targetType, CustomFieldTableDisplayFieldsDto[] dto);
    }
}
