/*
 * A workspace member entity holding only its key.
 */
namespace Models.Db.Workspaces
{
    public class WorkspaceMember
    {
        public long Id { get; set; }
    }
}
