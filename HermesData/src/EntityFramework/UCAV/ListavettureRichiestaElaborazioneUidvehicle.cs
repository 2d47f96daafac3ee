/*
 * Links one vehicle identifier to a processing request through its foreign key and a navigation
 * back to the parent.
 */
namespace Hermes.Data.EntityFramework.UCAV
{
    public class ListavettureRichiestaElaborazioneUidvehicle
    {
        public long Id { get; set; }
        public long IdrichiestaElaborazione { get; set; }
        public long Uidvehicle { get; set; }

        public virtual ListavettureRichiestaElaborazione IdrichiestaElaborazioneNavigation { get; set; }
    }
}
