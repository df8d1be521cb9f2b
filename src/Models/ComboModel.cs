using System;

namespace EvlaNia.Models
{
    /// <summary>
    /// A combo on sale. BeginTime and EndTime are times of day; an EndTime before BeginTime is an
    /// overnight combo. ProductCategoryId -1 means no side product to choose.
    /// </summary>
    public class ComboModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public TimeSpan BeginTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public int ProductCategoryId { get; set; } = -1;
    }
}
