using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using TELTALIA.Models;
using UnityEngine;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// The user's account on the backend: sign-in, registration and passwords.
    /// </summary>
    public class RegistrationService
    {
        private readonly IHCVApplication _application;

        public RegistrationService(IHCVApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Gives the account's data when e-mail and password are right; the backend refuses a player's
        /// account to the coach edition (isCoach). The session and platform are not sent.
        /// </summary>
        public void VerifyCredentials(string email, string password, string sessionId, RuntimePlatform platform, bool isCoach,
            Action<AccountData> onSuccess, Action<(int Code, string Message)> onFail)
        {
            ServerRequest.Create(_application, "/accounts/verify", HTTPMethods.Post, new { Email = email, Password = password, IsCoach = isCoach },
                response => onSuccess(JsonConvert.DeserializeObject<AccountData>(response.DataAsText)),
                (code, message) => onFail((code, message))).Send();
        }

        /// <summary>
        /// Adds an account (409 when the e-mail is taken); a coach account starts without a licence.
        /// </summary>
        public void Register(string email, string password, bool isCoach, Action<AccountData> onSuccess, Action<int, string> onFail)
        {
            ServerRequest.Create(_application, "/accounts", HTTPMethods.Post, new { Email = email, Password = password, IsCoach = isCoach },
                response => onSuccess(JsonConvert.DeserializeObject<AccountData>(response.DataAsText)), onFail).Send();
        }

        public void ResetPassword(string email, Action onSuccess, Action<int, string> onFail)
        {
            ServerRequest.Create(_application, "/accounts/reset-password", HTTPMethods.Post, new { Email = email },
                response => onSuccess(), onFail).Send();
        }

        public void ChangePassword(string email, string password, string newPassword, Action onSuccess, Action<int, string> onFail)
        {
            ServerRequest.Create(_application, "/accounts/change-password", HTTPMethods.Post, new { Email = email, Password = password, NewPassword = newPassword },
                response => onSuccess(), onFail).Send();
        }
    }

    /// <summary>
    /// An account as the backend gives it; ExpirationDate is the end of a coach's licence.
    /// </summary>
    public class AccountData
    {
        public int UserId { get; set; }
        public string Email { get; set; }
        public UserRight UserRight { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public List<MemberInOrganisation> Organisations { get; set; }
        public int AppBackgroundId { get; set; }
    }
}
