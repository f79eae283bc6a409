/*
 * Runs the coach license sales screen as a two-page flow: the can-execute check of each command
 * depends on CurrentPage. NavigateTo resets to the first page, fills the price texts from
 * Configuration and takes the title from an optional caller-supplied string. Buy first verifies
 * the account through RegistrationService. If the license has expired, it starts a store
 * subscription or opens a web purchase. Otherwise it reports that a coach account already exists
 * and saves that account's expiration date. Discard and the successful Buy paths leave through the
 * callback stored by NavigateTo.
 */
using CV.Localization;
using CV.MVVM;
using TELTALIA.DataAccess;
using TELTALIA.Models;
using System;
using System.Windows.Input;
using UnityEngine;

namespace TELTALIA.ViewModels.Coach
{
    public class PurchuaseCoachLicenseViewModel : BaseViewModel
    {
        /// <summary>
        /// Buy and BackToFirstPage work only on LearnMorePage, and GoToLearnMorePage works only on
        /// FirstPage.
        /// </summary>
        public enum Page
        {
            FirstPage,
            LearnMorePage
        }

        /// <summary>
        /// Set by NavigateTo and called by every command that leaves the screen, so those commands
        /// need NavigateTo to have run first.
        /// </summary>
        private Action<string, object[]> _navigateAway;

        #region Properties

        private string priceText;
        public string PriceText
        {
            get { return priceText; }
            set 
            { 
                priceText = value;
                NotifyPropertyChanged("PriceText");
            }
        }

        private string priceLongText;
        public string PriceLongText
        {
            get { return priceLongText; }
            set
            {
                priceLongText = value;
                NotifyPropertyChanged("PriceLongText");
            }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                NotifyPropertyChanged("Title");
            }
        }

        private Page currentPage;
        public Page CurrentPage
        {
            get { return currentPage; }
            set
            {
                currentPage = value;
                NotifyPropertyChanged("CurrentPage");
            }
        }

        public Localizator Localizator { get; set; }
        public Configuration Configuration { get; }
        #endregion

        #region Commands
        public ICommand DiscardCommand { get; private set; }
        public ICommand GoToLearnMorePageCommand { get; private set; }
        public ICommand BackToFirstPageCommand { get; private set; }
        public ICommand BuyCommand { get; private set; }
        #endregion

        private readonly IInAppPurchaseStore _inAppStore;
        private readonly IUSerSettings _userSettings;
        private readonly IWarningDialogPresenter _warningPresenter;
        private readonly IProgressPresenter _progressPresenter;
        private readonly RegistrationService _registrationService;

        public PurchuaseCoachLicenseViewModel(Localizator localizator, 
            Configuration applicationConfiguration, 
            IInAppPurchaseStore inAppPurchuaseStore, 
            IUSerSettings userSettings, 
            IWarningDialogPresenter warningPresenter,
            IProgressPresenter progressPresenter,
            RegistrationService registrationService)
        {
            Localizator = localizator;
            Configuration = applicationConfiguration;
            _inAppStore = inAppPurchuaseStore;
            _userSettings = userSettings;
            _warningPresenter = warningPresenter;
            _progressPresenter = progressPresenter;
            _registrationService = registrationService;

            BuyCommand = new RelayCommand(execute_Buy, canExecute_Buy, this);
            DiscardCommand = new RelayCommand(execute_Discard, canExecute_Discard, this);
            GoToLearnMorePageCommand = new RelayCommand(execute_GoToLearnMorePage, canExecute_GoToLearnMorePage, this);
            BackToFirstPageCommand = new RelayCommand(execute_BackToFirstPage, canExecute_BackToFirstPage, this);

        }

        public void NavigateTo(Action<string, object[]> navigateAway, params object[] parameters)
        {
            _navigateAway = navigateAway;
            CurrentPage = Page.FirstPage;
            // Each translated template takes the price as its first placeholder. With a template
            // "Only {0}" and a price that renders as 9.99, PriceText becomes "Only 9.99".
            PriceText = string.Format(Localizator.GetTranslationByKey("Sales_Screen_Price_Text"), Configuration.CoachVersionPrice);
            PriceLongText = string.Format(Localizator.GetTranslationByKey("Sales_Screen_Price_Long_Text"), Configuration.CoachVersionPrice);

            // Exactly one parameter becomes the title, as when the package group screen passes its
            // translated limit message. A non-string gives a null title, and zero or several
            // parameters fall back to the default title.
            if (parameters.Length == 1)
            {
                Title = parameters[0] as string;
                return;
            }
            Title = Localizator.GetTranslationByKey("Sales_Screen_Default_Title");
        }

        public void RequestNavigateFrom(Action navigateFrom)
        {
            navigateFrom();
        }

        public void NavigateFrom(Action navigationEnded)
        {
            navigationEnded();
        }

        #region Buy
        private void execute_Buy(object o)
        {

            // The progress dialog stays open until one of the two verification callbacks closes
            // it.
            _progressPresenter.Show(Localizator.GetTranslationByKey("Subscription_Purchase_In_Progress_Title"), 
                Localizator.GetTranslationByKey("Subscription_Purchase_Account_Verification_In_Progress"));

            // The stored credentials are sent along with the session id, the platform and whether
            // this is the coach application. The first callback receives the account data and the
            // second receives any error.
            _registrationService.VerifyCredentials(_userSettings.Email, _userSettings.Password, _userSettings.SessionId.ToString(),
                Application.platform, _userSettings.ApplicationType == ApplicationType.Coach,
                (data) =>
                {
                    _progressPresenter.Close();

                    // A past expiration date means the coach license has lapsed, so a purchase is
                    // offered. A null or future date falls through to the already-has-account
                    // warning. For example, a date one day ago takes the purchase path.
                    if(data.ExpirationDate != null && data.ExpirationDate < DateTime.Now)
                    {
                        // Without an in-app store, the purchase page opens in the browser and the
                        // screen does not navigate.
                        if (!_inAppStore.SupportsInAppStore)
                        {
                            Application.OpenURL("https://vendor.example/pricing/");
                            return;
                        }

                        // Null is passed as the first and third arguments; the action passed
                        // second leaves the screen.
                        _inAppStore.BuySubscription(null, () =>
                        {
                            _navigateAway("AnyView",null);
                                           
                        }, null);

                        return;
                    }

                    // The expiration date from the server is copied and saved only inside the
                    // warning's callback, just before leaving the screen.
                    _warningPresenter.Show(Localizator.GetTranslationByKey("Subscription_Purchase_User_Already_Has_Coach_Account_Ttitle"), 
                        Localizator.GetTranslationByKey("Subscription_Purchase_User_Already_Has_Coach_Account_Message"), 
                        () =>
                        {
                            _userSettings.ExpirationDate = data.ExpirationDate;
                            _userSettings.Save();
                            _navigateAway("AnyView",null);
                        });

                },
                (error) =>
                {
                    // On a verification error the screen stays open and Buy can be tried again.
                    _progressPresenter.Close();
                    _warningPresenter.Show(Localizator.GetTranslationByKey("Subscription_Purchase_Account_Verification_Failure_Title"), 
                        Localizator.GetTranslationByKey("Subscription_Purchase_Account_Verification_Failure_Message"));
                });
        }

        private bool canExecute_Buy(object o)
        {
            return CurrentPage == Page.LearnMorePage;
        }
        #endregion

        #region Discard

        private void execute_Discard(object o)
        {
            // Discard passes an empty array, while the Buy paths pass null for the same target
            // view.
            _navigateAway("AnyView", new object[0]);
        }
        private bool canExecute_Discard(object o)
        {
            return true;
        }

        private void execute_GoToLearnMorePage(object o)
        {
            CurrentPage = Page.LearnMorePage;
        }

        private bool canExecute_GoToLearnMorePage(object o)
        {
            return CurrentPage == Page.FirstPage;
        }

        private void execute_BackToFirstPage(object o)
        {
            CurrentPage = Page.FirstPage;
        }

        private bool canExecute_BackToFirstPage(object o)
        {
            return CurrentPage == Page.LearnMorePage;
        }
        #endregion

        /// <summary>
        /// Fetches the account again and stores its expiration date. The error callback is empty,
        /// so on failure the saved date stays as it was.
        /// </summary>
        private void updateExpirationDateAfterPurchase()
        {
            _registrationService.VerifyCredentials(_userSettings.Email, _userSettings.Password, _userSettings.SessionId.ToString(),
              Application.platform, _userSettings.ApplicationType == ApplicationType.Coach,
              (data) =>
              {
                  _userSettings.ExpirationDate = data.ExpirationDate;
                  _userSettings.Save();
              },
              (error) =>
              {
              });
        }
    }
}
