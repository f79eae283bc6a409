using System;
using System.Collections.Generic;
using System.ComponentModel;
using TELTALIA.Models;

namespace TELTALIA
{
    /// <summary>
    /// The logged-in user's settings, kept on the device. UserId 0 means nobody is logged in.
    /// </summary>
    public interface IUSerSettings : INotifyPropertyChanged
    {
        int UserId { get; }
        string Email { get; }
        string Password { get; }
        /// <summary>
        /// -1 when the length of the password is not known.
        /// </summary>
        int PasswordLength { get; }
        Guid SessionId { get; }
        UserRight UserRight { get; }
        ApplicationType ApplicationType { get; }
        DateTime? ExpirationDate { get; set; }
        IEnumerable<MemberInOrganisation> Organisations { get; }
        string SelectedLanguageTag { get; }
        /// <summary>
        /// 0 keeps the default background.
        /// </summary>
        int AppBackgroundId { get; }

        /// <summary>
        /// Reads the settings saved last; without a saved file the defaults stay.
        /// </summary>
        void LoadLogedInUser();
        void Save();
    }
}
