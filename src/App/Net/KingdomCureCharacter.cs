/*
 * Cures one kingdom character by index via _kingdom_cure_character, also sending diaCount. The
 * reply returns the remaining assets.
 */
namespace App.Net
{
    public class KingdomCureCharacter
    {
        public class Req:ReqBase
        {
            public int idx;
            public int diaCount;
            public Req()
            {
                api = "_kingdom_cure_character";
            }            
        }

        public class Ack : AckBase
        {
            public Asset remain;
        }
    }
}
