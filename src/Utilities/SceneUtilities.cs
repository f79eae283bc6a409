namespace TELTALIA.Utilities
{
    /// <summary>
    /// Handed to the file browser and package details view models; nothing here calls a member.
    /// </summary>
    public interface ISceneUtilities
    {
    }

    public class SceneUtilities : ISceneUtilities
    {
    }
}
