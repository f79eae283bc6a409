using System;
using System.Linq;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// One received file, opened from the message list by its id.
    /// </summary>
    public class MessageDetailsViewModel : BaseViewModel
    {
        private IShareService _shareService;
        private RecievedFile _message;
        private Action<string, object[]> _navigationRequest;

        public RecievedFile Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        public MessageDetailsViewModel(IShareService shareService)
        {
            _shareService = shareService;
        }

        /// <summary>
        /// parameters[0] is the file's id as a string. The file is looked up in the server's list,
        /// so Message is set once the list has arrived; without it Message stays as it was.
        /// </summary>
        public void NavigateTo(Action<string, object[]> navigationRequest, params object[] parameters)
        {
            _navigationRequest = navigationRequest;
            var id = new Guid(parameters[0] as string);
            _shareService.GetRecievedFiles(files =>
            {
                Message = files.FirstOrDefault(x => x.Id == id);
            }, (code, message) => { });
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }
    }
}
