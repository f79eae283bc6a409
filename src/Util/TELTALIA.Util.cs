// Named in a using of Views/Coach/AddPackageToGroupWindow.cs and AddTeamWindow.cs; nothing in it is used.
namespace TELTALIA.Util
{
}
