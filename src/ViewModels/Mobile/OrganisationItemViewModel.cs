/*
 * Bindable item that pairs an organisation with a collection of article item view models. Both
 * properties raise change notification when they are replaced.
 */
using CV.MVVM;
using TELTALIA.ViewModels.Shared;
using System.Collections.ObjectModel;
using TELTALIA.Models;
using TELTALIA.DataAccess;

namespace TELTALIA.ViewModels.Mobile
{
    public class OrganisationItemViewModel : BaseViewModel
    {
        private Organisation _organisation;

        /// <summary>
        /// Private auto-property used as the backing store for Articles. It starts as an empty
        /// collection, so bindings see no null until a caller assigns one.
        /// </summary>
        ObservableCollection<ArticleItemViewModel> _articles { get; set; }

        public OrganisationItemViewModel()
        {
            _articles = new ObservableCollection<ArticleItemViewModel>();
        }

        public Organisation Organisation
        {
            get
            {
                return _organisation;
            }
            set
            {
                _organisation = value;
                NotifyPropertyChanged(nameof(Organisation));
            }
        }

        public ObservableCollection<ArticleItemViewModel> Articles
        {
            get
            {
                return _articles;
            }
            // Only replacing the whole collection notifies from here; items added or removed are
            // reported by the ObservableCollection itself.
            set
            {
                _articles = value;
                NotifyPropertyChanged(nameof(Articles));
            }
        }
    }
}
