/*
 * Names the workflow node type strings; Normal is the only one.
 */
namespace Shared.Constant
{
    public static class WorkFlowNodeTypes
    {
        public const string Normal = "Normal";
    }
}
