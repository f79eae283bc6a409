/*
 * Mobile variant of the shared package details view model. The constructor forwards every
 * dependency to the base, and the one override rebuilds the scene list, lines and statistics for
 * the selected package. A package received from another user is read from the loaded archive. Any
 * other package is read from the package repository, and its lines are refreshed through the base.
 * Only single and downloadable packages are filled in.
 */
using CV.MVVM;
using CV.UI.Input;
using TELTALIA.DataAccess;
using TELTALIA.Models;
using TELTALIA.Utilities;
using TELTALIA.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using CV.Localization;
using SqliteExtensions.Synchronization;
using TELTALIA.Helpers;

namespace TELTALIA.ViewModels.Mobile
{
    public class PackageDetailsViewModel : Shared.PackageDetailsViewModel
    {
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
            ShareHelper shareHelper) : base(
                packageRepository,
                teamRepository,
                sceneRepository,
                articleRepository,
                recievedFileRepository,
                packageInCalendarRepository,
                tagRepository,
                shopService,
                pdfService, 
                pdfPresnter,
                creatorPresenter,
                imagePresnter,
                userSettings,
                application,
                optionDialogPresenter,
                warningDialog,
                progressPresenter,
                modelSerializer,
                logger,
                localizator,
                sceneUtilities,
                synchronizationService,
                synchronizedUserSettings,
                shareHelper)
        { }

        /// <summary>
        /// ScenesInSelectedPackage is cleared first, so a null selection, or a package type other
        /// than Single or DownlodablePackage, leaves an empty list. In those cases the statistics
        /// and line properties are not touched.
        /// </summary>
        protected override void updateSelectedPackage()
        {
            ScenesInSelectedPackage.Clear();

            if (SelectedPackage == null)
            {
                return;
            }

            if (SelectedPackage.Type == PackageType.Single || SelectedPackage.Type == PackageType.DownlodablePackage)
            {
                var scenesInPackage = _packageRepository.GetAllScenesInPackage(SelectedPackage);
                if (SelectedPackage.Type == PackageType.Single)
                {
                    // Single packages skip scenes marked IsHidden, which is how purchased scenes
                    // deleted in the file browser stay out of view. Downloadable packages list
                    // every scene.
                    scenesInPackage = scenesInPackage.Where(x => !x.IsHidden);
                }

                // For a received package, the scenes and the team come from the archive's package
                // rather than the repository.
                if (_packageSource == PackageSource.Recieved)
                {
                    updateScenesList(_archive.Package.ScenesInPackage);
                    var recievedPackage = _archive.Package;
                    // When the received package has no team, the lines, team, selected line and
                    // players keep the values they had before.
                    if(recievedPackage.Team != null)
                    {
                        // Empty lineup entries are dropped before the lines are bound. The first
                        // remaining line becomes the selection, or null if none are left. The
                        // players are taken from these same non-empty lines.
                        var nonEmptyLines = recievedPackage.Team.Lineup.Where(x => !x.IsEmpty);
                        LinesInSelectedPackage = new ObservableCollection<Line>(nonEmptyLines);
                        TeamInSelectedPackage = recievedPackage.Team;
                        SelectedLineInPackage = LinesInSelectedPackage.FirstOrDefault();
                        PlayersInSelectedPackage = Helpers.RosterHelpers.GetPlayersFromLines(nonEmptyLines);
                    }
                }
                else
                {
                    updateScenesList(scenesInPackage);
                    refreshLines();
                }

                // The rebuilt list is copied back onto the package as a new List, so later edits
                // to the bound collection do not change it. The statistics are recalculated from
                // the same scenes.
                SelectedPackage.ScenesInPackage = ScenesInSelectedPackage.ToList();
                PackageStatistics = PackageStatistics.CalculateFromScenes(ScenesInSelectedPackage);
            }
        }
    }
}
