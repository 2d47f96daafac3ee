/*
 * Base for the input models: each carries the dealer code passed to its protected constructor.
 */
namespace Hermes.Data.Model
{
    public class AInput
    {
        /// <summary>
        /// Codice della concessionaria
        /// </summary>
        public string DealerID { get; set; }
        protected AInput(string dealerID)
        {
            DealerID = dealerID;
        }
    }
}
