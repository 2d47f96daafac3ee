/*
 * Carries a dealer code, a vehicle list and an ordering string for applying scarcity to that
 * stock; the list is stored as given.
 */
using Smiledealer.Core.Data.Models;
using System.Collections.Generic;

namespace Hermes.Data.Model
{
    public class InputApplyScarcity : AInput
    {
        public List<Vehicle> stock { get; set; }
        public string orderby { get; set; }
        public InputApplyScarcity(string DealerID, List<Vehicle> stock, string orderby) : base(DealerID)
        {
            this.stock = stock;
            this.orderby = orderby;
        }
    }
}
