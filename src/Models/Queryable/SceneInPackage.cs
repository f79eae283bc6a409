namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the SceneInPackage table: a scene listed in a package; keyed by both columns.
    /// </summary>
    public class SceneInPackage
    {
        public string package_id;
        public string scene_id;
    }
}
