/*
 * Portal page that lists the articles and article groups an organisation offers through the shop
 * service. Each article gets a download status by comparing it with the locally stored copy.
 * Choosing an organisation triggers a server request. The last result is cached, so opening or
 * leaving a group only rebuilds the list without a new request. Navigation is two levels deep. The
 * back command first leaves an open group and, on the next call, clears the organisation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;
using OneOf;
using CV.Localization;
using TELTALIA.ViewModels.Shared;
using CV;

namespace TELTALIA.ViewModels.Mobile
{
    public class PortalViewModel : BaseViewModel
    {
        private ShopService _shopService;
        private IArticleRepository _articleRepository;
        /// <summary>
        /// Set by NavigateTo and used by the details command, so NavigateTo must run before that
        /// command is executed.
        /// </summary>
        private Action<string, object[]> _requestNavigation;
        private bool _connectingToServer;
        private string _warningMessage;
        private MemberInOrganisation _selectedOrganisation;
        private ObservableCollection<OneOf<ArticleItemViewModel, ArticleGroup>> _articles;
        /// <summary>
        /// The last article list received from the server for the selected organisation, used to
        /// rebuild the view when a group is opened or closed.
        /// </summary>
        private IEnumerable<OneOf<Article, ArticleGroup>> _articlesForSelectedOrganisation;
        private ArticleGroup _selectedGroup;

        public IUSerSettings UserSettings { get; set; }
        public Localizator Localizator { get; set; }

        public ObservableCollection<OneOf<ArticleItemViewModel, ArticleGroup>> Articles
        {
            get
            {
                return _articles;
            }
            set
            {
                _articles = value;
                NotifyPropertyChanged(nameof(Articles));
            }
        }

        public ArticleGroup SelectedGroup
        {
            get
            {
                return _selectedGroup;
            }
            set
            {
                _selectedGroup = value;
                NotifyPropertyChanged(nameof(SelectedGroup));
            }
        }

        public MemberInOrganisation SelectedOrganisation
        {
            get
            {
                return _selectedOrganisation;
            }
            // The articles are requested before the change is announced. Setting null empties the
            // list instead of sending a request.
            set
            {
                _selectedOrganisation = value;
                GetArticlesForSelectedOrganisation();
                NotifyPropertyChanged(nameof(SelectedOrganisation));
            }
        }

        public bool ConnectingToServer
        {
            get
            {
                return _connectingToServer;
            }
            set
            {
                _connectingToServer = value;
                NotifyPropertyChanged(nameof(ConnectingToServer));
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
                NotifyPropertyChanged(nameof(WarningMessage));
            }
        }

        public ICommand ShowDetailsCommand { get; private set; }

        public ICommand BackToOrganisationListCommand { get; private set; }


        public PortalViewModel(ShopService shopService, IArticleRepository articleRepository, IUSerSettings userSettings, Localizator localizator)
        {
            _shopService = shopService;
            _articleRepository = articleRepository;
            UserSettings = userSettings;
            Localizator = localizator;

            ShowDetailsCommand = new BaseCommand(execute_ShowDetails);
            BackToOrganisationListCommand = new BaseCommand(execute_BackToOrganisationList);
        }

        /// <summary>
        /// Resets the warning, the connection flag and the list, but keeps SelectedOrganisation and
        /// SelectedGroup. A previously chosen organisation is therefore reloaded on return.
        /// </summary>
        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            _requestNavigation = requestNavigation;

            WarningMessage = null;
            ConnectingToServer = false;
            Articles = null;

            // A user with no organisation memberships only sees the localized warning, and no
            // request is sent.
            if (!UserSettings.Organisations.Any())
            {
                WarningMessage = Localizator.GetTranslationByKey("Not_A_Portal_Member_Message");
                return;
            }

            GetArticlesForSelectedOrganisation();
        }

        /// <summary>
        /// Leaving the page is never blocked, and no state is kept: both navigation-out callbacks
        /// run immediately.
        /// </summary>
        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        private void GetArticlesForSelectedOrganisation()
        {
            if (SelectedOrganisation != null)
            {
                // ConnectingToServer stays true until one of the two callbacks clears it.
                ConnectingToServer = true;
                _shopService.GetAvailableArticlesInOrganisation(SelectedOrganisation.OrganisationUid, results =>
                {
                    _articlesForSelectedOrganisation = results;
                    ConnectingToServer = false;
                    UpdateArticles(results);
                }, (code, message) =>
                {
                    ConnectingToServer = false;
                    // Articles may be null at this point, for example right after NavigateTo,
                    // hence the null-conditional call. The error code and message are not shown;
                    // only the localized warning is.
                    Articles?.Clear();
                    WarningMessage = Localizator.GetTranslationByKey("Could_Not_Connect_To_Server_Message");
                });
            }
            else
            {
                Articles = null;
            }
        }

        /// <summary>
        /// The group whose Uid is 0 is treated as the portal's package group. It is renamed to a
        /// localized title, and each of its articles is marked ProductionReady. These changes are
        /// made on the objects in the cached results, so repeated calls set the same values again.
        /// </summary>
        private void UpdateArticles(IEnumerable<OneOf<Article, ArticleGroup>> articles)
        {
            var packagesInPortal = articles.Where(x => x.IsT1 && x.AsT1.Uid == 0).Select(x => x.AsT1).FirstOrDefault();
            if (packagesInPortal != null)
            {
                packagesInPortal.Name = Localizator.GetTranslationByKey("TELTALIA_Packages_In_Portal_Title");
                foreach (var article in packagesInPortal.Articles)
                {
                    article.ProductionReady = true;
                }
            }

            // Inside a group, the list holds only that group's articles, each wrapped as a view
            // model. At the top level, articles are wrapped and groups are passed through
            // unchanged.
            if (SelectedGroup != null)
            {
                Articles = SelectedGroup.Articles.Select(x => OneOf<ArticleItemViewModel, ArticleGroup>.FromT0(GetArticleViewModel(x))).ToObservableCollection();
            }
            else
            {
                Articles = articles.Select(x => x.IsT0 ? OneOf<ArticleItemViewModel, ArticleGroup>.FromT0(GetArticleViewModel(x.AsT0)) : OneOf<ArticleItemViewModel, ArticleGroup>.FromT1(x.AsT1)).ToObservableCollection();
            }

        }

        private void execute_ShowDetails(object o)
        {
            // The command parameter must be the boxed OneOf item from Articles; any other value
            // makes the cast throw.
            var articleOrGroup = (OneOf<ArticleItemViewModel, ArticleGroup>)o;

            if (articleOrGroup.IsT0)
            {
                // Navigates to "PackageDetails", passing the article and a flag that is true only
                // when a newer server version exists.
                _requestNavigation("PackageDetails", new object[] { articleOrGroup.AsT0.Article, articleOrGroup.AsT0.Status == ArticleItemViewModel.ArticleStatus.HasUpdate });
            }
            else if (articleOrGroup.IsT1)
            {
                // Opening a group rebuilds the list from the cached results, so no server call is
                // made.
                SelectedGroup = articleOrGroup.AsT1;
                UpdateArticles(_articlesForSelectedOrganisation);
            }
        }

        private void execute_BackToOrganisationList(object o)
        {
            if (SelectedGroup != null)
            {
                SelectedGroup = null;
                UpdateArticles(_articlesForSelectedOrganisation);
            }
            else
            {
                SelectedOrganisation = null;
            }
        }

        /// <summary>
        /// The local copy is looked up by Uid. It counts as outdated only when its LastUpdated is
        /// strictly earlier than the server's. An equal or later timestamp counts as Downloaded. An
        /// article not stored locally is ReadyToDwonload.
        /// </summary>
        private ArticleItemViewModel GetArticleViewModel(Article article)
        {
            var existingArticle = _articleRepository.GetByUid(article.Uid);
            var vm = new ArticleItemViewModel() { Article = article };
            if (existingArticle != null)
            {
                if (existingArticle.LastUpdated < article.LastUpdated)
                {
                    vm.Status = ArticleItemViewModel.ArticleStatus.HasUpdate;
                }
                else
                {
                    vm.Status = ArticleItemViewModel.ArticleStatus.Downloaded;
                }
            }
            else
            {
                vm.Status = ArticleItemViewModel.ArticleStatus.ReadyToDwonload;
            }
            return vm;
        }
    }
}
