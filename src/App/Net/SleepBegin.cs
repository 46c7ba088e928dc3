/*
 * Starts sleep via _sleep_begin. bImmediate is 0 when no argument is passed. The reply returns the
 * sleep state and the remaining assets.
 */
namespace App.Net
{
    public class SleepBegin
    {
        public class Req : ReqBase
        {
            public int bImmediate;
            public Req(int immediate = 0)
            {
                api = "_sleep_begin";
                bImmediate = immediate;
            }
        }

        public class Ack : AckBase
        {
            public Sleep sleep;
            public Asset remain;
        }
    }
}
