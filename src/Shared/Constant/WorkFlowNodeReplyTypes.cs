namespace Shared.Constant
{
    public static class WorkFlowNodeReplyTypes
    {
        /// <summary>
        /// The reply type of a workflow's first node; its children carry the reply types of the
        /// feedback responses (1, 2, ...).
        /// </summary>
        public const int Parent = 0;
    }
}
