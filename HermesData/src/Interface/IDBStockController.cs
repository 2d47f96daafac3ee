/*
 * Seller-keyed stock contract; RichiestaElaborazione defaults uids to empty and Priorita to zero,
 * and returns a string.
 */
using Microsoft.AspNetCore.Http;

namespace Hermes.Data.Interface
{
    public interface IDBStockController
    {
        /// <param name="CodConc">Seller Id</param>
        void ClearCache(int CodConc);
        void MigrateToWriterInfocar();
        string RichiestaElaborazione(int CodConc, string uids = "", int Priorita = 0);

    }
}
