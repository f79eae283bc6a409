namespace TELTALIA.Models
{
    /// <summary>
    /// Where a shown package comes from; Local, the default, is the user's own database.
    /// </summary>
    public enum PackageSource
    {
        Local,
        Recieved
    }
}
