/*
 * A named group of odometers with an icon, used for grouped list display; being an
 * ObservableCollection, the group is itself its item list. Name raises PropertyChanged only when
 * the value actually changes, while Icon, Status and ShowOptions carry no notification.
 */
using System.Collections.ObjectModel;
using Rabbit2.Services.Odometers;

namespace Rabbit2.Services
{
    public class OdometerGroup : ObservableCollection<Odometer>
    {
        private string _Name;
        public string Name
        {
            get => _Name;
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged(
                        new System.ComponentModel.PropertyChangedEventArgs(nameof(Name)));
                }
            }
        }

        public string Icon {get; set;}
        public string Status { get; set; }
        public bool   ShowOptions { get; set; }
        
        public OdometerGroup(string Name, string Icon, bool ShowOptions){
            this.Name        = Name;
            this.Icon        = Icon;
            this.ShowOptions = ShowOptions;
        }
    }
}
