/*
 * Sends an empty request to _facebook_post. The reply returns the assets gained and an
 * Account.JoinItem for the post.
 */
using UnityEngine;

namespace App.Net
{
    public class FacebookPost
    {
        public class Req : ReqBase
        {
            public Req()
            {
                api = "_facebook_post";
            }
        }

        public class Ack : AckBase
        {
            public Asset gain;
            public Account.JoinItem post;
        }
    }
}
