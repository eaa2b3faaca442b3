using System.Collections.Generic;
using System.Linq;

namespace Artemis.Bussiness.Papers
{
    /// <summary>
    /// Computes the discount rule list for a given product category's max discount.
    /// For a positive max discount the list starts with 0 and only includes breakpoints ≤ max_discount;
    /// otherwise it is empty.
    /// </summary>
    public static class DiscountRulesResolver
    {
        /// <summary>
        /// Must stay ascending with 0 first, since Resolve returns the steps in this order.
        /// </summary>
        private static readonly decimal[] DefaultDiscounts =
        {
            0m, 3m, 5m, 10m, 15m, 50m
        };

        public static IReadOnlyList<decimal> Resolve(decimal maxDiscount)
        {
            if (maxDiscount <= 0)
            {
                return new List<decimal>();
            }

            // Keeps the array's order; a max of 12 yields 0, 3, 5, 10.
            return DefaultDiscounts.Where(d => d <= maxDiscount).ToList();
        }
    }
}
