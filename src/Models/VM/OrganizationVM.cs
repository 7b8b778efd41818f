/*
 * Carries an organization's name, the parts of its postal address and its phone number, all
 * optional strings.
 */
namespace Models.VM
{
    public class OrganizationVM
    {
        public string? Name { get; set; }
        public string? Address { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? Country { get; set; }
        public string? Phone { get; set; }
        public string? ZipCode { get; set; }
    }
}
