/*
 * Builds a text INSERT for the Logs table from this object's fields plus an IP address supplied by
 * the caller.
 */
namespace Hermes.Data.Model
{
    public class ExceptionExtended
    {
        public string GetSQLTextInsert(string RemoteIpAddress)
        {
            // A null CodConc or Gravity becomes 0; every string goes through ReplaceSQL and sits
            // inside quotes, so a null string yields an empty quoted value.
            return $@"INSERT INTO [dbo].[Logs]([CodConc],[DescrConc],[Gravity],[Message],[Group],[ClassTypeException],[StackTrace],[Url],[UrlReferrer],[DocumentType],[IpCall]) VALUES({CodConc.GetValueOrDefault()},'{ReplaceSQL(DescrConc)}',{Gravity.GetValueOrDefault()},'{ReplaceSQL(Message)}','{ReplaceSQL(Group)}','{ReplaceSQL(ClassTypeException)}','{ReplaceSQL(StackTrace)}','{ReplaceSQL(Url)}','{ReplaceSQL(UrlReferrer)}','{ReplaceSQL(DocumentType)}','{ReplaceSQL(RemoteIpAddress)}')";
        }

        private string ReplaceSQL(string val)
        {
            // Doubles each single quote, so it's becomes it''s; null stays null.
            return val?.Replace("'", "''");
        }

        public int? CodConc { get; set; }
        public string DescrConc { get; set; }
        public int? Gravity { get; set; }
        public string Message { get; set; }
        public string Group { get; set; }
        public string ClassTypeException { get; set; }
        public string StackTrace { get; set; }
        public string Url { get; set; }
        public string UrlReferrer { get; set; }
        public string DocumentType { get; set; }
    }
}
