/*
 * Sends an index to _karma_init. The reply returns karma and the remaining assets, along with the
 * updated character and helper.
 */
namespace App.Net
{
    public class KarmaInit
    {
        public class Req : ReqBase
        {
            public int idx;
            public Req(int idx)
            {
                api = "_karma_init";
                this.idx = idx;
            }            
        }

        public class Ack : AckBase
        {
            public Asset karma;
            public Asset remain;
            public Character character;
            public Helper helper;
        }        
    }
}
