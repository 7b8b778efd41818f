/*
 * A workspace entity holding only its key.
 */
namespace Models.Db.Workspaces
{
    public class Workspace
    {
        public long Id { get; set; }
    }
}
