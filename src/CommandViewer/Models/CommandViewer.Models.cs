// Named in a using of Views/Coach/AddPackageToGroupWindow.cs, AddTeamWindow.cs and ArticleBrowserView.cs; nothing in it is used.
namespace CommandViewer.Models
{
}
