/*
 * Plain data record for one logged request: caller IP, domain, requested URL, credentials, headers
 * and filter as strings, plus an optional timestamp.
 */
using System;

namespace Hermes.Data.EntityFramework.ZalradorServices
{
    public class TokenLog
    {
        public int IdtokenLog { get; set; }
        public string Ip { get; set; }
        public string Domain { get; set; }
        public string UrlRequest { get; set; }
        public string Credentials { get; set; }
        public string Headers { get; set; }
        public string Filter { get; set; }
        public DateTime? Timestamp { get; set; }
    }
}
