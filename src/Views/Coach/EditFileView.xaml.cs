/*
 * Edits one scene's name, description and keypoints, and shows its preview image and its type. All
 * of the view model's navigation goes through a local router. OnInitialized resolves the view
 * model and localizer, finds the named XAML parts, and wires up the text boxes and the view
 * model's PropertyChanged events. NavigateTo must run before any navigation, because it stores the
 * outward delegate and hands navigationRequest to the view model. A change to Preview decides
 * which preview parts are visible and decodes the image bytes into one static texture that every
 * instance shares, while a change to Scene chooses which import buttons appear. Leaving waits for
 * the view model's go-ahead, then plays the hide storyboard and reports when it has finished.
 */
using System;
using System.ComponentModel;
using CV;
using CV.Localization;
using CV.MVVM;
using CV.UI.UserControls;
using Microsoft.Extensions.DependencyInjection;
using Noesis;
using NoesisExtensions.Utilities;
using UnityEngine;
using Application = UnityEngine.Application;

namespace TELTALIA.Views.Coach
{
    public class EditFileView : NoesisUserControl, INavigationAware
    {
        /// <summary>
        /// Every instance shares this texture: the first OnInitialized creates it, and each
        /// updateScenePreview call refills it in place, so all previews draw from the same texture.
        /// </summary>
        private static Texture2D _texture;
        private IWindowContentPresenter _widowContentPresenter;
        
        private FrameworkElement _importPicturesButtonContainer;
        private FrameworkElement _importVideoButtonsContainer;
        private Button _importImageFromCameraButton;
        private Button _importVideoFromCameraButton;
        private Button _importThumbnailButton;
        private TextBox _nameTextBox;
        private TextBox _descriptionTextBox;
        private TextBox _keypointsTextBox;
        private Image _scenePreview;
        private FrameworkElement _animationPreviewPlaceholder;
        private Label _sceneTypeLabel;
        private Path _sceneTypeIcon;
        
        private ViewModels.Coach.EditFileViewModel _viewModel;
        private Noesis.Storyboard _hideAnimation;
        private Noesis.Storyboard _showAnimation;
        private Localizator _localizator;
        /// <summary>
        /// Held from the view model's go-ahead in NavigateFrom until the hide storyboard completes,
        /// then called by onAnimationCompleted.
        /// </summary>
        private Action _navigationEnded;
        /// <summary>
        /// Set by NavigateTo; navigationRequest forwards every view name other than EditLevels and
        /// EditTags to it.
        /// </summary>
        private Action<string, object[]> _navigateAway;

        public EditFileView()
        {
            InitializeComponent();
        }
        
        private void InitializeComponent()
        {
            Noesis.GUI.LoadComponent(this, "Assets/Manager/Views/Coach/EditFileView.xaml");
        }
        
        protected override void OnInitialized(object sender, Noesis.EventArgs args)
        {
            _widowContentPresenter = ServiceLocator.Instance.Container
                .GetService<IWindowContentPresenter>();
            
            _viewModel = ServiceLocator.Instance?.Container?.GetService<ViewModels.Coach.EditFileViewModel>();
            _localizator = ServiceLocator.Instance.Container.GetService<Localizator>();
            DataContext = _viewModel;

            if (_texture == null)
            {
                _texture = UnityHelper.GetEmptyTexture();
            }
            
            _importPicturesButtonContainer = FindName("ImportPictureButtonsContainer") as FrameworkElement;
            _importVideoButtonsContainer = FindName("ImportVideoButtonsContainer") as FrameworkElement;
            _importImageFromCameraButton = FindName("ImportImageFromCameraButton") as Button;
            _importVideoFromCameraButton = FindName("ImportVideoFromCameraButton") as Button;
            _importThumbnailButton = FindName("ImportThumbnailButton") as Button;
            _nameTextBox = FindName("NameTextBox") as TextBox;
            _descriptionTextBox = FindName("DescriptionTextBox") as TextBox;
            _keypointsTextBox = FindName("KeypointsTextBox") as TextBox;
            _scenePreview = FindName("ScenePreview") as Image;
            _animationPreviewPlaceholder = FindName("AnimationPreviewPlaceholder") as FrameworkElement;
            _showAnimation = VisualTreeUtilityMethods.FindResourceInChildren<Noesis.Storyboard>(this, "ShowAnimation");
            _hideAnimation = VisualTreeUtilityMethods.FindResourceInChildren<Noesis.Storyboard>(this, "HideAnimation");
            _sceneTypeLabel = FindName("SceneTypeLabel") as Label;
            _sceneTypeIcon = FindName("SceneTypeIcon") as Path;
            
            // The scene fields are copied from the boxes on TextChanged, which fires once the typed
            // character is in the text.
            _nameTextBox.TextChanged += nameTextBox_TextChanged;
            _descriptionTextBox.TextChanged += descriptionTextBox_TextChanged;
            _keypointsTextBox.TextChanged += keypointsTextBox_TextChanged;
            // Both handlers receive every PropertyChanged event, and each one filters on a single
            // property name, Preview or Scene.
            _viewModel.PropertyChanged += onScenePreviewChanged;
            _viewModel.PropertyChanged += onSceneChanged;
        }
        
        protected override void OnUnloaded(object sender, Noesis.RoutedEventArgs args)
        {
        }

        public void NavigateTo(Action<string, object[]> navigateAway, params object[] parameters)
        {
            _navigateAway = navigateAway;
            _showAnimation.Begin();
            // Passing navigationRequest instead of navigateAway lets the view model's EditLevels
            // and EditTags requests open a window here rather than leave this view.
            _viewModel.NavigateTo(navigationRequest, parameters);
            
            // Draws any preview that is already held; when Preview is null it returns without
            // changing anything.
            updateScenePreview();
            
            // The three checks are independent, so a scene type that matches none of them leaves
            // the label and icon as they were before.
            if (_viewModel.Scene.Type == Models.SceneType.Animation)
            {
                _sceneTypeLabel.Content = _localizator.GetTranslationByKey("Animation_Text");
                _sceneTypeIcon.Data = FindResource("AnimationsIcon") as Noesis.Geometry;
            }
            
            if (_viewModel.Scene.Type == Models.SceneType.Picture)
            {
                _sceneTypeLabel.Content = _localizator.GetTranslationByKey("Picture_Text");
                _sceneTypeIcon.Data = FindResource("PicturesIcon") as Noesis.Geometry;
            }
            
            if (_viewModel.Scene.Type == Models.SceneType.Video)
            {
                _sceneTypeLabel.Content = _localizator.GetTranslationByKey("Video_Text");
                _sceneTypeIcon.Data = FindResource("VideosIcon") as Noesis.Geometry;
            }
        }
        
        public void RequestNavigateFrom(Action navigateFrom)
        {
            _viewModel.RequestNavigateFrom(navigateFrom);
        }

        public void NavigateFrom(Action navigationEnded)
        {
            // The view model decides whether leaving may go ahead; the hide storyboard starts only
            // when the view model calls this back.
            _viewModel.NavigateFrom(() =>
            {
                _navigationEnded = navigationEnded;
                // The handler is attached on each departure and removed again in
                // onAnimationCompleted, so each departure calls navigationEnded once.
                _hideAnimation.Completed += onAnimationCompleted;
                _hideAnimation.Begin();
            });
        }

        private void navigationRequest(string viewName, object[] args)
        {
            // The names are compared ordinally and case-sensitively, so "editLevels" would fall
            // through to the outward delegate.
            if (viewName.Equals("EditLevels"))
            {
                var editLevelsWindow = new EditLevelsWindow();
                _widowContentPresenter.Open(editLevelsWindow);
                // This callback ignores the view name and arguments it receives: however the
                // window closes, the attributes are refreshed and the presenter is closed.
                editLevelsWindow.NavigateTo((innerViewName, innerArgs) =>
                {
                    _viewModel.RefreshAttributesCommand.Execute(null);
                    _widowContentPresenter.Close();
                }, args);
            }
            else if (viewName.Equals("EditTags"))
            {
                var editTagsWindow = new EditTagsWindow();
                _widowContentPresenter.Open(editTagsWindow);
                editTagsWindow.NavigateTo((innerViewName, innerArgs) =>
                {
                    _viewModel.RefreshAttributesCommand.Execute(null);
                    _widowContentPresenter.Close();
                }, args);
            }
            else
            {
                _navigateAway(viewName, args);
            }
        }
        
        /// <summary>
        /// Sets preview visibility by scene type when Preview changes. For Animation, the
        /// placeholder shows only while there is no preview. Video and all other types keep the
        /// placeholder visible and only toggle the image, and Video also shows the thumbnail import
        /// button while Preview is null.
        /// </summary>
        private void onScenePreviewChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("Preview"))
                return;

            switch (_viewModel.Scene.Type)
            {
                case Models.SceneType.Animation:
                    if (_viewModel.Preview == null)
                    {
                        _animationPreviewPlaceholder.Visibility = Noesis.Visibility.Visible;
                        _scenePreview.Visibility = Noesis.Visibility.Collapsed;
                    }
                    else
                    {
                        _animationPreviewPlaceholder.Visibility = Noesis.Visibility.Collapsed;
                        _scenePreview.Visibility = Noesis.Visibility.Visible;
                        updateScenePreview();
                    }
                    break;
                case Models.SceneType.Video:
                    _animationPreviewPlaceholder.Visibility = Noesis.Visibility.Visible;
                    if (_viewModel.Preview == null)
                    {
                        _importThumbnailButton.Visibility = Noesis.Visibility.Visible;
                        _scenePreview.Visibility = Noesis.Visibility.Collapsed;
                    }
                    else
                    {
                        _importThumbnailButton.Visibility = Noesis.Visibility.Collapsed;
                        _scenePreview.Visibility = Noesis.Visibility.Visible;
                        updateScenePreview();
                    }

                    break;
                default:
                    _animationPreviewPlaceholder.Visibility = Noesis.Visibility.Visible;
                    if (_viewModel.Preview == null)
                    {
                        _scenePreview.Visibility = Noesis.Visibility.Collapsed;
                    }
                    else
                    {
                        _scenePreview.Visibility = Noesis.Visibility.Visible;
                        updateScenePreview();
                    }

                    break;
            }   
        }
        
        /// <summary>
        /// Chooses the import buttons again whenever the view model reports a new Scene, reading
        /// the type afresh so that switching types swaps the buttons.
        /// </summary>
        private void onSceneChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("Scene"))
                return;
            
            setButtonForFileImport();
        }

        private void nameTextBox_TextChanged(object sender, TextChangedEventArgs args)
        {
            // Each keystroke copies the whole text of the box into the scene, so an empty box
            // gives an empty name.
            _viewModel.Scene.Name = _nameTextBox.Text;
        }

        private void descriptionTextBox_TextChanged(object sender, TextChangedEventArgs args)
        {
            _viewModel.Scene.Description = _descriptionTextBox.Text;
        }

        private void keypointsTextBox_TextChanged(object sender, TextChangedEventArgs args)
        {
            _viewModel.Scene.Keypoints = _keypointsTextBox.Text;
        }

        private void onAnimationCompleted(object sender, Noesis.EventArgs args)
        {
            // Detaches itself first, so the next departure's subscription is the only live one.
            _hideAnimation.Completed -= onAnimationCompleted;
            _navigationEnded();
        }

        private void updateScenePreview()
        {
            // Returns without a view model or without preview bytes; otherwise Texture2D.LoadImage
            // decodes the bytes into the shared texture, resizing it to the image, and a new
            // TextureSource wraps the texture on each call.
            if (_viewModel == null || _viewModel.Preview == null)
                return;

            _texture.LoadImage(_viewModel.Preview);
            _scenePreview.Source = new Noesis.TextureSource(_texture);
        }

        private void setButtonForFileImport()
        {
            // Animation shows both import groups and leaves the camera buttons as they are.
            // Picture and Video each show only their own group, with the camera button shown only
            // where isStandalone is true. Any other type changes nothing.
            if (_viewModel.Scene.Type == Models.SceneType.Animation)
            {
                _importVideoButtonsContainer.Visibility = Noesis.Visibility.Visible;
                _importPicturesButtonContainer.Visibility = Noesis.Visibility.Visible;
                return;
            }

            if (_viewModel.Scene.Type == Models.SceneType.Picture)
            {
                if (isStandalone())
                {
                    _importImageFromCameraButton.Visibility = Noesis.Visibility.Visible;
                }
                else
                {
                    _importImageFromCameraButton.Visibility = Noesis.Visibility.Collapsed;
                }

                _importVideoButtonsContainer.Visibility = Noesis.Visibility.Collapsed;
                _importPicturesButtonContainer.Visibility = Noesis.Visibility.Visible;
                return;
            }
            
            if (_viewModel.Scene.Type == Models.SceneType.Video)
            {
                if (isStandalone())
                {
                    _importVideoFromCameraButton.Visibility = Noesis.Visibility.Visible;
                }
                else
                {
                    _importVideoFromCameraButton.Visibility = Noesis.Visibility.Collapsed;
                }

                _importVideoButtonsContainer.Visibility = Noesis.Visibility.Visible;
                _importPicturesButtonContainer.Visibility = Noesis.Visibility.Collapsed;
                return;
            }
        }
        
        private bool isStandalone()
        {
            // True for the macOS and Windows editor and player and for the 64-bit WSA player;
            // every other platform, such as Android or iOS, gives false, which hides the camera
            // import buttons.
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WSAPlayerX64)
            {
                return true;
            }

            return false;
        }

    }
}
