/*
 * Holds one dealer's record as a plain Entity Framework entity, with company, tax, contact and web
 * data and an optional logo file reference; it has no behaviour of its own.
 */
using System;


namespace Hermes.Data.EntityFramework.UCAV

{
    public  class Admin2013DealerData
    {
        public Int32 CodConc { get; set; }
        public string Codice { get; set; }
        public string Email { get; set; }
        public string Sito { get; set; }
        public Boolean ProgettoInternet { get; set; }
        public Boolean Attivo { get; set; }
        public string RagioneSociale { get; set; }
        public string PartitaIva { get; set; }
        public string Indirizzo { get; set; }
        public string Citta { get; set; }
        public string Provincia { get; set; }
        public string Cap { get; set; }
        public string Telefono { get; set; }
        public string Fax { get; set; }
        public string DatiLegali { get; set; }
        public string CodiceFiscale { get; set; }
        /// <summary>
        /// Null when no logo file is linked; otherwise an integer identifier of that file.
        /// </summary>
        public Int32? LogoFileId { get; set; }
        public string CrystalClearUrl { get; set; }
    }
}
