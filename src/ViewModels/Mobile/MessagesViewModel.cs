/*
 * Mobile variant of the shared messages view model: it passes its dependencies to the base and
 * only changes the text shown after a received file has been downloaded.
 */
using TELTALIA.DataAccess;
using TELTALIA.Models;
using TELTALIA.Utilities;
using CV.MVVM;
using CV.Localization;

namespace TELTALIA.ViewModels.Mobile
{
    public class MessagesViewModel : Shared.MessagesViewModel
    {
        public MessagesViewModel(
            IRecievedFileRepository recievedFileRepository,
            IShareService shareService,
            IUSerSettings userSettings,
            IOptionDialogPresenter optionDialog,
            Localizator localizator)
            : base(
                  recievedFileRepository,
                  shareService,
                  userSettings,
                  optionDialog,
                  localizator)
        { }

        /// <summary>
        /// Builds a fixed English message from the upper-cased file name. For example, a file named
        /// "drill" yields "The file DRILL is now in your filelist."
        /// </summary>
        protected override string getFileDownloadedMessage(RecievedFile recievedFile)
        {
            return $"The file {recievedFile.FileName.ToUpper()} is now in your filelist.";
        }
    }
}
