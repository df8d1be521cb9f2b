using Caliburn.Micro;
using Newtonsoft.Json;

namespace EvlaNia.Models
{
    // Caliburn's PropertyChangedBase is a DataContract, which would keep these members out of the JSON.
    [JsonObject(MemberSerialization.OptOut)]
    public class CategoryModel : PropertyChangedBase
    {
        public int Id { get; set; }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        /// <summary>
        /// Only shown categories are offered to guests.
        /// </summary>
        public bool Show { get; set; }
    }
}
