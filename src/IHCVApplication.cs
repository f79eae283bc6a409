namespace TELTALIA
{
    /// <summary>
    /// Where the app keeps its files, and the backend it talks to.
    /// </summary>
    public interface IHCVApplication
    {
        /// <summary>
        /// Emptied at every start.
        /// </summary>
        string TemporaryFolderPath { get; }
        /// <summary>
        /// Where the scenes' files are: a scene's file is named by the scene's id.
        /// </summary>
        string ScenesFolderPath { get; }
        /// <summary>
        /// The backend's base address, for example "http://127.0.0.1:5080".
        /// </summary>
        string ServerAddress { get; }
        /// <summary>
        /// The edition: true for the mobile one, false for the coach desktop one.
        /// </summary>
        bool MobileVersion { get; }
    }
}
