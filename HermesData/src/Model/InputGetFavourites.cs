/*
 * Carries a dealer code, an array of vehicle ids, an ordering string and a dealer-policy flag; the
 * array is kept by reference, so later changes by the caller show through.
 */
namespace Hermes.Data.Model
{
    public class InputGetFavourites : AInput
    {
        public int[] ids { get; set; }
        public string orderBy { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public InputGetFavourites(string DealerID, int[] ids, string orderBy, bool filterStockWithDealerPolicies) : base(DealerID) 
        {
            this.ids = ids;
            this.orderBy = orderBy;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
        }
    }
}
