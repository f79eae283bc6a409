using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CV.Localization;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Coach
{
    /// <summary>
    /// Edits the scene passed in on navigation; the view writes name, description and keypoints
    /// on the Scene, which is saved when leaving. The levels and tags it can be given are edited
    /// in their own pop-ups.
    /// </summary>
    public class EditFileViewModel : BaseViewModel
    {
        private ISceneRepository _sceneRepository;
        private LevelRepository _levelRepository;
        private TagRepository _tagRepository;
        private IHCVApplication _application;
        private Localizator _localizator;
        private Scene _scene;
        private byte[] _preview;
        private ObservableCollection<Level> _levels;
        private ObservableCollection<Tag> _tags;
        private Action<string, object[]> _navigationRequest;

        public Scene Scene
        {
            get
            {
                return _scene;
            }
            set
            {
                _scene = value;
                NotifyPropertyChanged("Scene");
            }
        }

        /// <summary>
        /// The picture of a picture scene; null for other scenes or when its file is not here.
        /// </summary>
        public byte[] Preview
        {
            get
            {
                return _preview;
            }
            set
            {
                _preview = value;
                NotifyPropertyChanged("Preview");
            }
        }

        public ObservableCollection<Level> Levels
        {
            get
            {
                return _levels;
            }
            set
            {
                _levels = value;
                NotifyPropertyChanged("Levels");
            }
        }

        public ObservableCollection<Tag> Tags
        {
            get
            {
                return _tags;
            }
            set
            {
                _tags = value;
                NotifyPropertyChanged("Tags");
            }
        }

        public ICommand RefreshAttributesCommand { get; private set; }
        public ICommand EditLevelsCommand { get; private set; }
        public ICommand EditTagsCommand { get; private set; }

        public EditFileViewModel(ISceneRepository sceneRepository, LevelRepository levelRepository, TagRepository tagRepository,
            IHCVApplication application, Localizator localizator)
        {
            _sceneRepository = sceneRepository;
            _levelRepository = levelRepository;
            _tagRepository = tagRepository;
            _application = application;
            _localizator = localizator;

            RefreshAttributesCommand = new BaseCommand(execute_RefreshAttributes);
            EditLevelsCommand = new BaseCommand(execute_EditLevels);
            EditTagsCommand = new BaseCommand(execute_EditTags);
        }

        /// <summary>
        /// parameters[0] is the scene to edit.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            Scene = parameters[0] as Scene;

            var file = Path.Combine(_application.ScenesFolderPath, Scene.Id.ToString());
            Preview = Scene.Type == SceneType.Picture && File.Exists(file) ? File.ReadAllBytes(file) : null;

            execute_RefreshAttributes(null);
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        /// <summary>
        /// Saves what the view wrote on the scene.
        /// </summary>
        public void NavigateFrom(Action navigationEnded)
        {
            _sceneRepository.Update(Scene);
            navigationEnded();
        }

        /// <summary>
        /// Level names are shown translated, as in the levels pop-up.
        /// </summary>
        private void execute_RefreshAttributes(object o)
        {
            var levels = _levelRepository.GetAll().ToList();
            foreach (var level in levels)
            {
                level.Name = _localizator.GetTranslation(level.Name);
            }
            Levels = new ObservableCollection<Level>(levels);
            Tags = new ObservableCollection<Tag>(_tagRepository.GetAll());
        }

        private void execute_EditLevels(object o)
        {
            _navigationRequest("EditLevels", null);
        }

        private void execute_EditTags(object o)
        {
            _navigationRequest("EditTags", null);
        }
    }
}
