namespace JalmeRio.Droid
{
    /// <summary>
    /// Registered by MainActivity; nothing in the app asks for it yet.
    /// </summary>
    public class VersionControlImplementation
    {
    }
}
