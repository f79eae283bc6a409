/*
 * Bindable wrapper around an article with a download status. Only Status raises change
 * notification, so replacing Article after binding is not reported to the view.
 */
using System.Runtime.CompilerServices;
using CV.MVVM;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    public class ArticleItemViewModel : BaseViewModel
    {
        private ArticleStatus _status;

        public Article Article { get; set; }
        public ArticleStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        public enum ArticleStatus
        {
            Downloaded,
            ReadyToDwonload,
            HasUpdate

        }
    }
}
