using Caliburn.Micro;
using Newtonsoft.Json;

namespace EvlaNia.Models
{
    /// <summary>
    /// A product of the catalogue. Name and Stock notify, since the combo screen changes them in
    /// place on rows it already shows.
    /// </summary>
    // Caliburn's PropertyChangedBase is a DataContract, which would keep these members out of the JSON.
    [JsonObject(MemberSerialization.OptOut)]
    public class ServiceModel : PropertyChangedBase
    {
        public int Id { get; set; }
        public string Unit { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public bool IsEnabled { get; set; }
        public int CategoryId { get; set; }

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

        private int _stock;
        public int Stock
        {
            get => _stock;
            set
            {
                _stock = value;
                NotifyOfPropertyChange(() => Stock);
            }
        }

        public ServiceModel Clone()
        {
            var copy = new ServiceModel();
            copy.CopyFrom(this);
            return copy;
        }

        public void CopyFrom(ServiceModel model)
        {
            Id = model.Id;
            Name = model.Name;
            Unit = model.Unit;
            Price = model.Price;
            Quantity = model.Quantity;
            Stock = model.Stock;
            IsEnabled = model.IsEnabled;
            CategoryId = model.CategoryId;
        }
    }
}
