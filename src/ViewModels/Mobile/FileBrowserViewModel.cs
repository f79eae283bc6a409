/*
 * Mobile variant of the shared file browser view model. The constructor only forwards every
 * dependency to the shared base, and the one override changes how a scene is deleted. Deletion
 * first asks for confirmation through the option dialog presenter. The action passed to the dialog
 * then hides a purchased scene or removes any other scene from the scene repository. Finally it
 * drops the scene from the visible list and clears the selection.
 */
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;
using TELTALIA.Utilities;
using CV.Localization;
using System.Collections.Generic;

namespace TELTALIA.ViewModels.Mobile
{
    public class FileBrowserViewModel : Shared.FileBrowserViewModel
    {
        public FileBrowserViewModel(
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
            Helpers.ShareHelper shareHalper)
            : base(
                  sceneRepository,
                  levelRepository,
                  tagRepository,
                  packageRepository,
                  articleRepository,
                  shopService,
                  userSettings,
                  application,
                  creatorPresenter,
                  imagePrsenter,
                  dialogPreseter,
                  warningDialog,
                  progressPresenter,
                  fileUtilities,
                  localizator,
                  sceneUtilities,
                  pdfService,
                  pdfPresenter,
                  shareHalper)
        { }

        /// <summary>
        /// The dialog texts are fixed English strings and do not go through the localizator.
        /// SelectedScene is read when the dialog action runs, not when the command is executed.
        /// </summary>
        protected override void execute_DeleteScene(object o)
        {
            _dialogPresneter.Show("Delete file", "Are you sure that you want to delete this file?", "Yes", "No", () =>
            {
                // Purchased scenes are kept in the repository with IsHidden set and saved through
                // Update. The package details view filters hidden scenes out of single packages.
                // Other scenes are deleted from storage outright.
                if (SelectedScene.Flags.HasFlag(SceneFlags.Purchased))
                {
                    SelectedScene.IsHidden = true;
                    _sceneRepository.Update(SelectedScene);
                }
                else
                {
                    _sceneRepository.Remove(SelectedScene);
                }

                // The scene must be removed from the bound list before the selection is cleared,
                // because Remove is given SelectedScene.
                Scenes.Remove(SelectedScene);
                SelectedScene = null;
            });
        }
    }
}
