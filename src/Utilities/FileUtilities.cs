namespace TELTALIA.Utilities
{
    /// <summary>
    /// Handed to the file browser view model; nothing here calls a member of it.
    /// </summary>
    public class FileUtilities
    {
    }
}
