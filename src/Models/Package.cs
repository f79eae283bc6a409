using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TELTALIA.Models
{
    /// <summary>
    /// A package of scenes (Single), a group of packages (Group) or a package downloaded from the
    /// portal. Only a change of Name is announced, which is what a group's screen writes back.
    /// </summary>
    public class Package : INotifyPropertyChanged
    {
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; set; }
        public long Uid { get; set; }
        public Guid? GroupId { get; set; }
        public Guid? TeamId { get; set; }
        public string Description { get; set; }
        public string Keypoints { get; set; }
        public PackageType Type { get; set; }
        public List<SceneInPackage> ScenesInPackage { get; set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
