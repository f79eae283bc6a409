/*
 * Loads one package into bindable lists for its scenes, its team's lines and players, and its
 * statistics. Commands preview, restore, edit or share scenes, give the package a team, or
 * download a shop article. NavigateTo resets all per-visit state, works out from its parameters
 * where the package comes from, and calls updateSelectedPackage. That method reads scenes and team
 * either from the repositories or, for a received package, from the archive. _packageSource
 * governs the command checks: restoring, editing, sharing and adding a team need a local package,
 * while previewing works for both sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CV.Localization;
using CV.MVVM;
using Microsoft.Extensions.Logging;
using SqliteExtensions.Synchronization;
using TELTALIA.DataAccess;
using TELTALIA.Helpers;
using TELTALIA.Models;
using TELTALIA.Utilities;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// One package with its scenes, line-up, players and statistics. The navigation parameters
    /// say what it shows: [Package] a local package, [Article, bool hasUpdate] an article (its
    /// downloaded package, if any, and the download), [RecievedFile] a received package's archive.
    /// </summary>
    public class PackageDetailsViewModel : BaseViewModel
    {
        protected IPackageRepository _packageRepository;
        /// <summary>
        /// Local unless NavigateTo was given a received file; every command that changes or
        /// forwards the package checks it.
        /// </summary>
        protected PackageSource _packageSource;
        /// <summary>
        /// Set only for received packages; it supplies both the package that is shown and the
        /// folder its scene files are read from.
        /// </summary>
        protected PackageArchive _archive;

        private ITeamRepository _teamRepository;
        private ISceneRepository _sceneRepository;
        private IRecievedFileRepository _recievedFileRepository;
        private ShopService _shopService;
        private ICreatorPresenter _creatorPresenter;
        private IImagePresenter _imagePresenter;
        private IHCVApplication _application;
        private IWarningDialogPresenter _warningDialog;
        private Localizator _localizator;
        private ShareHelper _shareHelper;

        private Action<string, object[]> _requestNavigation;
        /// <summary>
        /// Set only when the view opened on a shop article; PackageName and the download command
        /// depend on it.
        /// </summary>
        private Article _article;
        /// <summary>
        /// True only when the caller passed true as the second parameter after an article.
        /// </summary>
        private bool _articleHasUpdate;

        private Package _selectedPackage;
        private ObservableCollection<SceneInPackage> _scenesInSelectedPackage;
        private SceneInPackage _selectedSceneInPackage;
        private ObservableCollection<Line> _linesInSelectedPackage;
        private Team _teamInSelectedPackage;
        private Line _selectedLineInPackage;
        private ObservableCollection<Player> _playersInSelectedPackage;
        private PackageStatistics _packageStatistics;

        #region Properties

        public Package SelectedPackage
        {
            get { return _selectedPackage; }
            set
            {
                _selectedPackage = value;
                NotifyPropertyChanged("SelectedPackage");
                // PackageName is derived from SelectedPackage, so it is announced together with
                // it.
                NotifyPropertyChanged("PackageName");
            }
        }

        /// <summary>
        /// The package's name, or the article's while it is not downloaded.
        /// </summary>
        public string PackageName
        {
            get { return SelectedPackage != null ? SelectedPackage.Name : _article?.Name; }
        }

        public ObservableCollection<SceneInPackage> ScenesInSelectedPackage
        {
            get { return _scenesInSelectedPackage; }
            set
            {
                _scenesInSelectedPackage = value;
                NotifyPropertyChanged("ScenesInSelectedPackage");
            }
        }

        public SceneInPackage SelectedSceneInPackage
        {
            get { return _selectedSceneInPackage; }
            set
            {
                _selectedSceneInPackage = value;
                NotifyPropertyChanged("SelectedSceneInPackage");
            }
        }

        public ObservableCollection<Line> LinesInSelectedPackage
        {
            get { return _linesInSelectedPackage; }
            set
            {
                _linesInSelectedPackage = value;
                NotifyPropertyChanged("LinesInSelectedPackage");
            }
        }

        public Team TeamInSelectedPackage
        {
            get { return _teamInSelectedPackage; }
            set
            {
                _teamInSelectedPackage = value;
                NotifyPropertyChanged("TeamInSelectedPackage");
            }
        }

        public Line SelectedLineInPackage
        {
            get { return _selectedLineInPackage; }
            set
            {
                _selectedLineInPackage = value;
                NotifyPropertyChanged("SelectedLineInPackage");
            }
        }

        public ObservableCollection<Player> PlayersInSelectedPackage
        {
            get { return _playersInSelectedPackage; }
            set
            {
                _playersInSelectedPackage = value;
                NotifyPropertyChanged("PlayersInSelectedPackage");
            }
        }

        public PackageStatistics PackageStatistics
        {
            get { return _packageStatistics; }
            set
            {
                _packageStatistics = value;
                NotifyPropertyChanged("PackageStatistics");
            }
        }

        #endregion

        #region Commands

        public ICommand OpenPreviewCommand { get; private set; }
        public ICommand RestoreSceneCommand { get; private set; }
        public ICommand RefreshLinesCommand { get; private set; }
        public ICommand AddTeamCommand { get; private set; }
        public ICommand ShareCommand { get; private set; }
        public ICommand EditSceneCommand { get; private set; }
        public ICommand DownloadArticleCommand { get; private set; }

        #endregion

        public PackageDetailsViewModel(
            IPackageRepository packageRepository,
            ITeamRepository teamRepository,
            ISceneRepository sceneRepository,
            IArticleRepository articleRepository,
            IRecievedFileRepository recievedFileRepository,
            IPackageInCalendarRepository packageInCalendarRepository,
            TagRepository tagRepository,
            ShopService shopService,
            IPdfService pdfService,
            IPdfPresenter pdfPresnter,
            ICreatorPresenter creatorPresenter,
            IImagePresenter imagePresnter,
            IUSerSettings userSettings,
            IHCVApplication application,
            IOptionDialogPresenter optionDialogPresenter,
            IWarningDialogPresenter warningDialog,
            IProgressPresenter progressPresenter,
            ISpielfeldModelSerializer modelSerializer,
            ILogger logger,
            Localizator localizator,
            ISceneUtilities sceneUtilities,
            SynchronizationService synchronizationService,
            SynchronizedUserSettings synchronizedUserSettings,
            ShareHelper shareHelper)
        {
            _packageRepository = packageRepository;
            _teamRepository = teamRepository;
            _sceneRepository = sceneRepository;
            _recievedFileRepository = recievedFileRepository;
            _shopService = shopService;
            _creatorPresenter = creatorPresenter;
            _imagePresenter = imagePresnter;
            _application = application;
            _warningDialog = warningDialog;
            _localizator = localizator;
            _shareHelper = shareHelper;

            // Created here so the view never binds to null before the first navigation; the scene
            // list keeps this instance for good, while showTeam replaces the line and player
            // lists.
            ScenesInSelectedPackage = new ObservableCollection<SceneInPackage>();
            LinesInSelectedPackage = new ObservableCollection<Line>();
            PlayersInSelectedPackage = new ObservableCollection<Player>();

            OpenPreviewCommand = new RelayCommand(execute_OpenPreview, canExecute_OpenPreview, this);
            RestoreSceneCommand = new RelayCommand(execute_RestoreScene, canExecute_RestoreScene, this);
            // RefreshLines has no availability check, so it can always run.
            RefreshLinesCommand = new BaseCommand(execute_RefreshLines);
            AddTeamCommand = new RelayCommand(execute_AddTeam, canExecute_AddTeam, this);
            ShareCommand = new RelayCommand(execute_Share, canExecute_LocalPackage, this);
            EditSceneCommand = new RelayCommand(execute_EditScene, canExecute_EditScene, this);
            DownloadArticleCommand = new RelayCommand(execute_DownloadArticle, canExecute_DownloadArticle, this);
        }

        #region Navigation

        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            _requestNavigation = requestNavigation;
            // Everything from the previous visit is reset before the parameters are read, so an
            // article or archive from an earlier visit cannot carry over into this one.
            _packageSource = PackageSource.Local;
            _archive = null;
            _article = null;
            _articleHasUpdate = false;
            SelectedSceneInPackage = null;

            // An empty parameter array gives null here, which falls through to the last branch,
            // leaves SelectedPackage null and so shows an empty scene list.
            var subject = parameters.FirstOrDefault();
            if (subject is Article)
            {
                _article = subject as Article;
                // For example, [article, true] sets the flag, while [article] alone leaves it
                // false without reading a second element.
                _articleHasUpdate = parameters.Length > 1 && (bool)parameters[1];
                // Null until the article is downloaded.
                SelectedPackage = _packageRepository.GetByUid(_article.Uid);
            }
            else if (subject is RecievedFile)
            {
                _packageSource = PackageSource.Recieved;
                // The archive is read from the file the received-file repository keeps for this
                // entry; the package comes from the archive, not from the package repository.
                _archive = _shareHelper.ReadPackageArchive(_recievedFileRepository.GetFilePath(subject as RecievedFile));
                SelectedPackage = _archive.Package;
            }
            else
            {
                // A parameter of any other type also ends here and yields null.
                SelectedPackage = subject as Package;
            }

            updateSelectedPackage();
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        #endregion

        /// <summary>
        /// Lists every scene of the package, hidden ones included so that they can be restored,
        /// with the package's line-up and the statistics of the list.
        /// </summary>
        protected virtual void updateSelectedPackage()
        {
            // Cleared before the null check, so opening with no package shows an empty scene list.
            ScenesInSelectedPackage.Clear();

            if (SelectedPackage == null)
            {
                return;
            }

            if (_packageSource == PackageSource.Recieved)
            {
                // Scenes and team both come from the archive's copy of the package; the
                // repositories are not asked.
                updateScenesList(_archive.Package.ScenesInPackage);
                showTeam(_archive.Package.Team);
            }
            else
            {
                updateScenesList(_packageRepository.GetAllScenesInPackage(SelectedPackage));
                // Local packages are linked to their team only by TeamId, so the team is read
                // separately.
                refreshLines();
            }

            // Computed after the list is filled, from the same scenes the view shows.
            PackageStatistics = PackageStatistics.CalculateFromScenes(ScenesInSelectedPackage);
        }

        protected void updateScenesList(IEnumerable<SceneInPackage> scenesInPackage)
        {
            // Cleared here as well, so a subclass calling this directly replaces the contents
            // instead of appending; the collection instance itself stays the same.
            ScenesInSelectedPackage.Clear();
            foreach (var sceneInPackage in scenesInPackage)
            {
                ScenesInSelectedPackage.Add(sceneInPackage);
            }
        }

        /// <summary>
        /// Reads the package's team again, for example after AddTeam gave it one.
        /// </summary>
        protected void refreshLines()
        {
            // A package without a TeamId, or no package at all, shows no team and empty line and
            // player lists.
            showTeam(SelectedPackage == null || SelectedPackage.TeamId == null ? null : _teamRepository.GetById(SelectedPackage.TeamId.Value));
        }

        /// <summary>
        /// Empty lines are left out; the first remaining line is selected.
        /// </summary>
        private void showTeam(Team team)
        {
            // For example, a line-up of four lines whose second is empty gives three lines, and
            // the first of those becomes SelectedLineInPackage.
            var lines = team == null ? new List<Line>() : team.Lineup.Where(x => !x.IsEmpty).ToList();
            TeamInSelectedPackage = team;
            LinesInSelectedPackage = new ObservableCollection<Line>(lines);
            // Null when there is no team or every line is empty.
            SelectedLineInPackage = LinesInSelectedPackage.FirstOrDefault();
            // Players are taken from the filtered lines only.
            PlayersInSelectedPackage = RosterHelpers.GetPlayersFromLines(lines);
        }

        #region Command handlers

        private bool canExecute_OpenPreview(object o)
        {
            return SelectedSceneInPackage != null;
        }

        /// <summary>
        /// Animations open in the scene editor, pictures and videos in the image presenter; a
        /// received package's scene files are in its unpacked archive.
        /// </summary>
        private void execute_OpenPreview(object o)
        {
            var scene = SelectedSceneInPackage.Scene;
            // Scene files are named by the scene's Id with no extension: Id 42 resolves to the
            // chosen folder combined with 42.
            var folder = _packageSource == PackageSource.Recieved ? _archive.Folder : _application.ScenesFolderPath;
            var filePath = Path.Combine(folder, scene.Id.ToString());
            // Every scene type other than Animation goes to the image presenter.
            if (scene.Type == SceneType.Animation)
            {
                _creatorPresenter.Show(filePath);
            }
            else
            {
                _imagePresenter.Show(filePath);
            }
        }

        private bool canExecute_RestoreScene(object o)
        {
            // Restoring needs a local package and a selected scene that is hidden.
            return _packageSource == PackageSource.Local && SelectedSceneInPackage != null && SelectedSceneInPackage.IsHidden;
        }

        private void execute_RestoreScene(object o)
        {
            // The flag is changed on the scene object the list already holds and then written
            // back, so the list needs no reload.
            SelectedSceneInPackage.Scene.IsHidden = false;
            _sceneRepository.Update(SelectedSceneInPackage.Scene);
            // Announced again so that the commands that depend on it are asked again.
            NotifyPropertyChanged("SelectedSceneInPackage");
        }

        private void execute_RefreshLines(object o)
        {
            refreshLines();
        }

        private bool canExecute_LocalPackage(object o)
        {
            // Used by Share directly and by AddTeam through canExecute_AddTeam.
            return _packageSource == PackageSource.Local && SelectedPackage != null;
        }

        private bool canExecute_AddTeam(object o)
        {
            // Only packages of type Single can be given a team; for any other type this command
            // stays disabled.
            return canExecute_LocalPackage(o) && SelectedPackage.Type == PackageType.Single;
        }

        private void execute_AddTeam(object o)
        {
            // Nothing is reloaded here; RefreshLinesCommand reads the team again once it has been
            // added.
            _requestNavigation("AddTeam", new object[] { SelectedPackage });
        }

        /// <summary>
        /// Shares the scene given as the parameter, or else the package.
        /// </summary>
        private void execute_Share(object o)
        {
            var sceneInPackage = o as SceneInPackage;
            // The cast to object gives both branches one type; the package-level check in
            // canExecute_LocalPackage applies even when a single scene is shared.
            _requestNavigation("Share", new object[] { sceneInPackage == null ? (object)SelectedPackage : sceneInPackage.Scene });
        }

        private bool canExecute_EditScene(object o)
        {
            return _packageSource == PackageSource.Local && SelectedSceneInPackage != null;
        }

        private void execute_EditScene(object o)
        {
            // The editor receives the Scene itself, not its SceneInPackage wrapper.
            _requestNavigation("EditFile", new object[] { SelectedSceneInPackage.Scene });
        }

        private bool canExecute_DownloadArticle(object o)
        {
            // Enabled when the article is not downloaded yet (SelectedPackage null) or an update
            // was flagged. A downloaded article without an update disables it; an article that is
            // not downloaded enables it whatever the flag says.
            return _article != null && (SelectedPackage == null || _articleHasUpdate);
        }

        private void execute_DownloadArticle(object o)
        {
            _shopService.DownloadArticle(_article, package =>
            {
                // Clearing the flag while setting the package turns this command off; because
                // _packageSource stays Local, the local-only commands become available for the new
                // package.
                _articleHasUpdate = false;
                SelectedPackage = package;
                updateSelectedPackage();
            }, (code, message) =>
            {
                // Every failure shows the same connection message; the code and message from the
                // shop service are not shown.
                _warningDialog.Show(_localizator.GetTranslationByKey("Download_Failed_Title"),
                    _localizator.GetTranslationByKey("Could_Not_Connect_To_Server_Message"));
            });
        }

        #endregion
    }
}
