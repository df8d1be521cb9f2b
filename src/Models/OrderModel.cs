/*
 * An order record as the server sends it in its Orders list, with type, status code and amount for
 * one user.
 */
using System;

namespace EvlaNia.Models
{
    /// <summary>
    /// OrderTypeId: 1 top-up, 2 withdrawal, 3 purchase, 4 combo.
    /// </summary>
    public class OrderModel
    {
        public static class OrderStatusCode
        {
            public const int Pending = 0;
            public const int Processing = 1;
            public const int Completed = 2;
            public const int Cancelled = 3;
        }

        public int Id { get; set; }
        public int UserId { get; set; }
        public int OrderTypeId { get; set; }
        /// <summary>
        /// Holds one of the OrderStatusCode values, 0 to 3, as a plain int with no range check.
        /// </summary>
        public int OrderStatus { get; set; }
        public decimal Price { get; set; }
        public string Description { get; set; }
        public string Reason { get; set; }
        public DateTime CreateAt { get; set; }
    }
}
