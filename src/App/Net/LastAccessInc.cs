/*
 * The constructor requires a type number, which it sends to _last_access_inc. The reply is empty.
 */
namespace App.Net
{
    public class LastAccessInc
    {
        public class Req : ReqBase
        {
            public int type;
            public Req(int type)
            {
                api = "_last_access_inc";
                this.type = type;
            }
        }

        public class Ack : AckBase
        {
        }
    }
}
