/*
 * List item for an organisation membership. Its command asks the navigation callback to open
 * "ArticleBrowser" with the membership as the only parameter. Organisation is set only in the
 * constructor, so the item needs no change notification.
 */
using System;
using CV.MVVM;
using TELTALIA.Models;

namespace TELTALIA.ViewModels.Shared
{
    public class OrganizationItemViewModel
    {
        private Action<string, object[]> _requestNavigation;

        public MemberInOrganisation Organisation { get; private set; }

        public System.Windows.Input.ICommand ShowArticlesCommand { get; private set; }

        public OrganizationItemViewModel(MemberInOrganisation organization, Action<string, object[]> requestNavigation)
        {
            Organisation = organization;
            _requestNavigation = requestNavigation;

            ShowArticlesCommand = new BaseCommand(execute_ShowArticles);
        }

        private void execute_ShowArticles(object o)
        {
            _requestNavigation("ArticleBrowser", new object[] { Organisation });
        }
    }
}
