/*
 * Shows the scenes from the scene repository that are not hidden and offers a delete command for
 * the selected one. Each subclass supplies the deletion itself through execute_DeleteScene. The
 * list is rebuilt from the repository every time the view is entered, and the selection is cleared
 * at the same time, so Delete stays unavailable until the user picks a scene again. Leaving the
 * view does nothing of its own: both leave steps just call back at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CV.Localization;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Helpers;
using TELTALIA.Models;
using TELTALIA.Utilities;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// The user's visible scenes; each edition says how the selected one is deleted.
    /// </summary>
    public abstract class FileBrowserViewModel : BaseViewModel
    {
        /// <summary>
        /// Protected so subclasses delete through the same repository and confirm through the same
        /// presenter; these are the only two constructor dependencies this class stores.
        /// </summary>
        protected ISceneRepository _sceneRepository;
        protected IOptionDialogPresenter _dialogPresneter;

        private ObservableCollection<Scene> _scenes;
        private Scene _selectedScene;

        public ObservableCollection<Scene> Scenes
        {
            get
            {
                return _scenes;
            }
            set
            {
                _scenes = value;
                NotifyPropertyChanged("Scenes");
            }
        }

        public Scene SelectedScene
        {
            get
            {
                return _selectedScene;
            }
            set
            {
                _selectedScene = value;
                NotifyPropertyChanged("SelectedScene");
            }
        }

        public ICommand DeleteSceneCommand { get; private set; }

        protected FileBrowserViewModel(
            ISceneRepository sceneRepository,
            LevelRepository levelRepository,
            TagRepository tagRepository,
            IPackageRepository packageRepository,
            IArticleRepository articleRepository,
            ShopService shopService,
            IUSerSettings userSettings,
            IHCVApplication application,
            ICreatorPresenter creatorPresenter,
            IImagePresenter imagePrsenter,
            IOptionDialogPresenter dialogPreseter,
            IWarningDialogPresenter warningDialog,
            IProgressPresenter progressPresenter,
            FileUtilities fileUtilities,
            Localizator localizator,
            ISceneUtilities sceneUtilities,
            IPdfService pdfService,
            IPdfPresenter pdfPresenter,
            ShareHelper shareHalper)
        {
            _sceneRepository = sceneRepository;
            _dialogPresneter = dialogPreseter;

            // Availability comes from canExecute_DeleteScene, so the command stays disabled while
            // SelectedScene is null.
            DeleteSceneCommand = new RelayCommand(execute_DeleteScene, canExecute_DeleteScene, this);
        }

        public void NavigateTo(Action<string, object[]> requestNavigation, params object[] parameters)
        {
            // Cleared before the list is replaced, so no selection from an earlier visit outlives
            // the list it came from; the navigation callback and parameters are not used.
            SelectedScene = null;
            // Hidden scenes are filtered out here, so a hidden scene never appears in the list and
            // so can never be selected for deletion.
            Scenes = new ObservableCollection<Scene>(_sceneRepository.GetAll().Where(x => !x.IsHidden));
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        /// <summary>
        /// Deletes SelectedScene and takes it out of Scenes.
        /// </summary>
        protected abstract void execute_DeleteScene(object o);

        private bool canExecute_DeleteScene(object o)
        {
            return SelectedScene != null;
        }
    }
}
