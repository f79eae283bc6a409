namespace TELTALIA.Models
{
    /// <summary>
    /// A scene as listed in a package; hidden when the scene itself is hidden.
    /// </summary>
    public class SceneInPackage
    {
        public Scene Scene { get; set; }

        public bool IsHidden
        {
            get
            {
                return Scene.IsHidden;
            }
        }
    }
}
