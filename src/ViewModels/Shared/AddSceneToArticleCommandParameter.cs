using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// A scene dropped on an article of the article browser.
    /// </summary>
    public class AddSceneToArticleCommandParameter
    {
        public Scene Scene { get; set; }
        public ArticleItemViewModel ArticleItem { get; set; }
    }
}
