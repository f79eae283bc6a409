/*
 * Lists downloadable articles, either one organisation's or the free ones from the drill store. It
 * lets the user open an article's details, step into and out of groups, and add a scene to an
 * organisation article. NavigateTo resets state and asks ShopService to load. The callbacks keep
 * the raw results, and updateArticles rebuilds Articles from them whenever the open group changes.
 * Each article is wrapped with a status taken from its local copy. Server failures only set a
 * translated warning and leave the current list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CV.Localization;
using CV.MVVM;
using OneOf;
using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// Articles to download, each with its status, as PortalViewModel lists them: with an
    /// organisation (the navigation parameter) its articles and article groups, one group open at
    /// a time; without one the free articles of the drill store, those with no store product to
    /// buy.
    /// </summary>
    public class ArticleBrowserViewModel : BaseViewModel
    {
        private ShopService _shopService;
        private IArticleRepository _articleRepository;
        private Localizator _localizator;
        private Action<string, object[]> _requestNavigation;
        private MemberInOrganisation _organisation;
        /// <summary>
        /// What the view shows: wrapped articles, or groups as they are.
        /// </summary>
        private ObservableCollection<OneOf<ArticleItemViewModel, ArticleGroup>> _articles;
        /// <summary>
        /// Server results kept so the list can be rebuilt when a group opens or closes, without
        /// another request.
        /// </summary>
        private IEnumerable<OneOf<Article, ArticleGroup>> _loadedArticles;
        private ArticleGroup _selectedArticleGroup;
        private string _warningMessage;

        public MemberInOrganisation Organisation
        {
            get
            {
                return _organisation;
            }
            set
            {
                _organisation = value;
                NotifyPropertyChanged("Organisation");
            }
        }

        public ObservableCollection<OneOf<ArticleItemViewModel, ArticleGroup>> Articles
        {
            get
            {
                return _articles;
            }
            set
            {
                _articles = value;
                NotifyPropertyChanged("Articles");
            }
        }

        public ArticleGroup SelectedArticleGroup
        {
            get
            {
                return _selectedArticleGroup;
            }
            set
            {
                _selectedArticleGroup = value;
                NotifyPropertyChanged("SelectedArticleGroup");
            }
        }

        public string WarningMessage
        {
            get
            {
                return _warningMessage;
            }
            set
            {
                _warningMessage = value;
                NotifyPropertyChanged("WarningMessage");
            }
        }

        public ICommand ShowDetailsCommand { get; private set; }
        public ICommand BackToArticleListCommand { get; private set; }
        public ICommand AddSceneToArticleCommand { get; private set; }

        public ArticleBrowserViewModel(ShopService shopService, IArticleRepository articleRepository, Localizator localizator)
        {
            _shopService = shopService;
            _articleRepository = articleRepository;
            _localizator = localizator;

            ShowDetailsCommand = new BaseCommand(execute_ShowDetails);
            BackToArticleListCommand = new BaseCommand(execute_BackToArticleList);
            AddSceneToArticleCommand = new RelayCommand(execute_AddSceneToArticle, canExecute_AddSceneToArticle);
        }

        /// <summary>
        /// parameters[0], when given, is the organisation whose articles are listed.
        /// </summary>
        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            _requestNavigation = requestNavigation;
            // A null array, or a first parameter that is not a MemberInOrganisation, selects the
            // drill store list.
            Organisation = parameters == null ? null : parameters.FirstOrDefault() as MemberInOrganisation;
            SelectedArticleGroup = null;
            WarningMessage = null;
            // Articles stays null until the server replies, so nothing from a previous visit is
            // shown meanwhile.
            Articles = null;
            loadArticles();
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        private void loadArticles()
        {
            // Shared failure handler. The code and message are ignored, and the current list is
            // kept.
            Action<int, string> onFail = (code, message) =>
            {
                WarningMessage = _localizator.GetTranslationByKey("Could_Not_Connect_To_Server_Message");
            };
            if (Organisation != null)
            {
                // The results may mix articles and groups.
                _shopService.GetAvailableArticlesInOrganisation(Organisation.OrganisationUid, results => showArticles(results), onFail);
            }
            else
            {
                // An item is kept only when both AppleId and GoogleId are null. The store list has
                // no groups, so each item is wrapped as the Article case.
                _shopService.GetDrillStoreArticles(results => showArticles(results
                    .Where(x => x.AppleId == null && x.GoogleId == null)
                    .Select(x => OneOf<Article, ArticleGroup>.FromT0(x))), onFail);
            }
        }

        private void showArticles(IEnumerable<OneOf<Article, ArticleGroup>> articles)
        {
            // Materialised once, so later rebuilds do not re-run the deferred filter over the
            // server results.
            _loadedArticles = articles.ToList();
            updateArticles();
        }

        /// <summary>
        /// An open group shows only its articles; otherwise the top-level mix of articles and
        /// groups. The portal's own group (Uid 0) gets its translated name.
        /// </summary>
        private void updateArticles()
        {
            // The translated name is written onto the group object itself, so it also shows in
            // SelectedArticleGroup once that group is open.
            foreach (var group in _loadedArticles.Where(x => x.IsT1 && x.AsT1.Uid == 0))
            {
                group.AsT1.Name = _localizator.GetTranslationByKey("TELTALIA_Packages_In_Portal_Title");
            }
            if (SelectedArticleGroup != null)
            {
                // Every rebuild calls getArticleViewModel, so statuses are read from the
                // repository again each time a group opens or closes.
                Articles = SelectedArticleGroup.Articles.Select(x => OneOf<ArticleItemViewModel, ArticleGroup>.FromT0(getArticleViewModel(x))).ToObservableCollection();
            }
            else
            {
                Articles = _loadedArticles.Select(x => x.IsT0 ? OneOf<ArticleItemViewModel, ArticleGroup>.FromT0(getArticleViewModel(x.AsT0)) : OneOf<ArticleItemViewModel, ArticleGroup>.FromT1(x.AsT1)).ToObservableCollection();
            }
        }

        /// <summary>
        /// The parameter is an item of Articles: an article opens its details, a group opens in
        /// the list.
        /// </summary>
        private void execute_ShowDetails(object o)
        {
            // The unboxing cast throws if the parameter is not exactly this OneOf type, for
            // example a bare ArticleItemViewModel.
            var articleOrGroup = (OneOf<ArticleItemViewModel, ArticleGroup>)o;
            if (articleOrGroup.IsT0)
            {
                // PackageDetails receives the Article and true when its status is HasUpdate.
                _requestNavigation("PackageDetails", new object[] { articleOrGroup.AsT0.Article, articleOrGroup.AsT0.Status == ArticleItemViewModel.ArticleStatus.HasUpdate });
                return;
            }
            SelectedArticleGroup = articleOrGroup.AsT1;
            updateArticles();
        }

        private void execute_BackToArticleList(object o)
        {
            SelectedArticleGroup = null;
            updateArticles();
        }

        private bool canExecute_AddSceneToArticle(object o)
        {
            var parameter = o as AddSceneToArticleCommandParameter;
            // Always false for the drill store list, where Organisation is null.
            return Organisation != null && parameter != null && parameter.Scene != null && parameter.ArticleItem != null;
        }

        /// <summary>
        /// The scene goes to the organisation's article on the server; the article then has an
        /// update.
        /// </summary>
        private void execute_AddSceneToArticle(object o)
        {
            // Success reloads the whole list from the server, so statuses are recomputed. Failure
            // keeps the list and shows the connection warning.
            var parameter = o as AddSceneToArticleCommandParameter;
            _shopService.AddSceneToArticle(parameter.ArticleItem.Article, parameter.Scene, () => loadArticles(), (code, message) =>
            {
                WarningMessage = _localizator.GetTranslationByKey("Could_Not_Connect_To_Server_Message");
            });
        }

        /// <summary>
        /// As in PortalViewModel: no local copy is ready to download, an older local copy has an
        /// update, otherwise downloaded.
        /// </summary>
        private ArticleItemViewModel getArticleViewModel(Article article)
        {
            // Matched by Uid. Example: a local LastUpdated earlier than the server's gives
            // HasUpdate, while an equal or later one gives Downloaded. No local copy gives
            // ReadyToDwonload.
            var existingArticle = _articleRepository.GetByUid(article.Uid);
            var vm = new ArticleItemViewModel() { Article = article };
            if (existingArticle == null)
            {
                vm.Status = ArticleItemViewModel.ArticleStatus.ReadyToDwonload;
            }
            else if (existingArticle.LastUpdated < article.LastUpdated)
            {
                vm.Status = ArticleItemViewModel.ArticleStatus.HasUpdate;
            }
            else
            {
                vm.Status = ArticleItemViewModel.ArticleStatus.Downloaded;
            }
            return vm;
        }
    }
}
