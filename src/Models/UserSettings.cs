/*
 * Holds the logged-in user's account and display settings and keeps them in a single JSON file.
 * Every setter stores its value and raises PropertyChanged with the property's name, even when the
 * value is unchanged. LoadLogedInUser overwrites the current values from the file when it exists,
 * going through the setters, so listeners get a change event for each property read. Save writes
 * all public properties back out. Nothing is saved automatically, so callers must call Save after
 * changes they want to keep.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace TELTALIA.Models
{
    /// <summary>
    /// Kept as a JSON file in Application.persistentDataPath; every setter announces its change.
    /// </summary>
    public class UserSettings : IUSerSettings
    {
        private const string _fileName = "UserSettings.json";

        private int _userId;
        private string _email;
        private string _password;
        /// <summary>
        /// Stays -1 until a length is set or loaded from the file.
        /// </summary>
        private int _passwordLength = -1;
        private Guid _sessionId;
        private UserRight _userRight;
        private ApplicationType _applicationType;
        private DateTime? _expirationDate;
        /// <summary>
        /// Starts as an empty list, not null, so callers can enumerate it before any load.
        /// </summary>
        private IEnumerable<MemberInOrganisation> _organisations = new List<MemberInOrganisation>();
        /// <summary>
        /// Language used until a saved tag is loaded.
        /// </summary>
        private string _selectedLanguageTag = "en";
        private int _appBackgroundId;

        /// <summary>
        /// Events are not written by JsonConvert, so only the properties go into the file.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public int UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                NotifyPropertyChanged("UserId");
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                NotifyPropertyChanged("Email");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyPropertyChanged("Password");
            }
        }

        public int PasswordLength
        {
            get { return _passwordLength; }
            set
            {
                _passwordLength = value;
                NotifyPropertyChanged("PasswordLength");
            }
        }

        public Guid SessionId
        {
            get { return _sessionId; }
            set
            {
                _sessionId = value;
                NotifyPropertyChanged("SessionId");
            }
        }

        public UserRight UserRight
        {
            get { return _userRight; }
            set
            {
                _userRight = value;
                NotifyPropertyChanged("UserRight");
            }
        }

        public ApplicationType ApplicationType
        {
            get { return _applicationType; }
            set
            {
                _applicationType = value;
                NotifyPropertyChanged("ApplicationType");
            }
        }

        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set
            {
                _expirationDate = value;
                NotifyPropertyChanged("ExpirationDate");
            }
        }

        public IEnumerable<MemberInOrganisation> Organisations
        {
            get { return _organisations; }
            set
            {
                _organisations = value;
                NotifyPropertyChanged("Organisations");
            }
        }

        public string SelectedLanguageTag
        {
            get { return _selectedLanguageTag; }
            set
            {
                _selectedLanguageTag = value;
                NotifyPropertyChanged("SelectedLanguageTag");
            }
        }

        public int AppBackgroundId
        {
            get { return _appBackgroundId; }
            set
            {
                _appBackgroundId = value;
                NotifyPropertyChanged("AppBackgroundId");
            }
        }

        public void LoadLogedInUser()
        {
            // Without a file, the current values stay as they are, including the field defaults
            // above.
            if (File.Exists(filePath()))
            {
                // Replace, so a second load does not append to the organisation list.
                JsonConvert.PopulateObject(File.ReadAllText(filePath()), this,
                    new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
        }

        /// <summary>
        /// Replaces the whole file with every public property of this object. File errors from
        /// WriteAllText reach the caller.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(filePath(), JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// The path is rebuilt from Unity's persistentDataPath on every load and save.
        /// </summary>
        private static string filePath()
        {
            return Path.Combine(Application.persistentDataPath, _fileName);
        }

        /// <summary>
        /// Handlers run synchronously inside the setter. The ?. skips the call when there are no
        /// subscribers.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
