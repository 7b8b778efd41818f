namespace Models.Dto
{
    /// <summary>
    /// Declares a settings class with no members.
    /// </summary>
    public class SettingsDto
    {
    }
}
