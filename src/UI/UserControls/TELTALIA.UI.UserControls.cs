// Named in a using of Views/Coach/ArticleBrowserView.cs; nothing in it is used.
namespace TELTALIA.UI.UserControls
{
}
