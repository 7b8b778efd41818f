/*
 * Workflow states numbered from 1: Enabled, Disabled and Deleted.
 */
namespace Shared.Constant.Enums
{
    public enum WorkFlowStatus
    {
        Enabled = 1,
        Disabled,
        Deleted
    }
}
