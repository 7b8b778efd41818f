/*
 * Declares the WorkspaceDDL type, which has no members to carry.
 */
namespace Models.Dto.Workspace
{
    public class WorkspaceDDL
    {
    }
}
