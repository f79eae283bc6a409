namespace TELTALIA.Utilities
{
    /// <summary>
    /// Handed to the package details view model; nothing here calls a member.
    /// </summary>
    public interface ISpielfeldModelSerializer
    {
    }

    public class SpielfeldModelSerializer : ISpielfeldModelSerializer
    {
    }
}
