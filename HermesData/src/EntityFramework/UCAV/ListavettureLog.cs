/*
 * Holds one log entry: an identifier, its timestamp, an optional dealer code and text.
 */
using System;

namespace Hermes.Data.EntityFramework.UCAV
{
    public class ListavettureLog
    {
        public long Idlog { get; set; }
        public DateTime LogDate { get; set; }
        public int? CodConc { get; set; }
        public string Message { get; set; }
    }
}
