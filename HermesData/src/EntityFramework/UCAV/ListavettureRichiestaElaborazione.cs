/*
 * Models one processing request for a dealer, with state, attempt count, priority and start and
 * end times, and owns a collection of per-vehicle rows.
 */
using System;
using System.Collections.Generic;

namespace Hermes.Data.EntityFramework.UCAV
{
    public class ListavettureRichiestaElaborazione
    {
        public ListavettureRichiestaElaborazione()
        {
            // Starts the child collection empty so rows can be added without a null check.
            ListavettureRichiestaElaborazioneUidvehicle = new HashSet<ListavettureRichiestaElaborazioneUidvehicle>();
        }

        public long Id { get; set; }
        public int CodConc { get; set; }
        public short Stato { get; set; }
        public DateTime DataInserimento { get; set; }
        public DateTime? DataInizioElaborazione { get; set; }
        public DateTime? DataFineElaborazione { get; set; }
        public short Tentativi { get; set; }
        public int Priorita { get; set; }

        public virtual ICollection<ListavettureRichiestaElaborazioneUidvehicle> ListavettureRichiestaElaborazioneUidvehicle { get; set; }
    }
}
