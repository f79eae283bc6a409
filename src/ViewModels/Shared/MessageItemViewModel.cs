using System;
using CV.MVVM;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    /// <summary>
    /// One received file in the message list, with the check box that marks it for deletion.
    /// </summary>
    public class MessageItemViewModel : BaseViewModel
    {
        private bool _isChecked;
        private Action _checkedChanged;

        public RecievedFile File { get; private set; }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                NotifyPropertyChanged("IsChecked");
                _checkedChanged();
            }
        }

        public MessageItemViewModel(RecievedFile file, Action checkedChanged)
        {
            File = file;
            _checkedChanged = checkedChanged;
        }
    }
}
