/*
 * Carries one row of importer settings for a dealer as plain settable properties, mostly strings
 * holding paths, patterns, queries, mail targets and launcher text, with flags and counters beside
 * them. Nothing here reads or checks the values, so their format is fixed by whatever code
 * consumes them.
 */
namespace Hermes.Data.EntityFramework.UCAV

{
    public class GlobalimporterParametri
    {
        public string Name { get; set; }
        public int CodConc { get; set; }
        public string FileRegexPattern { get; set; }
        public string Parameters { get; set; }
        public string Urlsearch { get; set; }
        public string ScarcityFields { get; set; }
        public string TimeSearch { get; set; }
        public string Category { get; set; }
        public string DirectoryPath { get; set; }
        public string QueryRun { get; set; }
        public string QueryDelete { get; set; }
        public string MailReport { get; set; }
        /// <summary>
        /// Nullable, so a missing minimum count stays null instead of turning into zero.
        /// </summary>
        public int? NrMinimumCar { get; set; }
        public bool OldPhotos { get; set; }
        public string LauncherFile { get; set; }
        public string Filter { get; set; }
        public bool Enabled { get; set; }
        public string LauncherText { get; set; }
        public string ClearCache { get; set; }
        public int Priority { get; set; }
        public string Linea { get; set; }
        public int OreCheck { get; set; }
        public bool? Asychronous { get; set; }
        public short TypeProcedure { get; set; }
        public int Processing { get; set; }
        public bool? InvolveApiHermes { get; set; }
    }
}
