/*
 * An entity holding only its key, exposed as the Settings set.
 */
namespace Models.Db.Config
{
    public class Settings
    {
        public int Id { get; set; }
    }
}
