namespace Models.VM
{
    /// <summary>
    /// Declares the WorkspaceVM type, which has no members to carry.
    /// </summary>
    public class WorkspaceVM
    {
    }
}
