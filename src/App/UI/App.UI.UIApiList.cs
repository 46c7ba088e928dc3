/*
 * Sends a shop box purchase request through ApiTrans.PushSync and handles the reply in Resp. The
 * callback given to Req waits in a field until Resp runs it. On any exception the error panel is
 * shown and the callback gets null.
 */
using UnityEngine;
using System;

namespace App.UI
{
	public class UIApiList
	{
       public delegate void ShopBuyBoxDelegate(Net.ShopBuyBox.Ack ack);
        public class ShopBuyBox
        {
            private ShopBuyBoxDelegate next;

            public void Req(Net.ShopBuyBox.Req req, ShopBuyBoxDelegate next)
            {
                this.next = next;
                Net.ApiTrans.Inst.PushSync(req, Resp);
            }

            public void Resp(string result, string reply, Net.ReqBase req)
            {
                try
                {
                    Net.ApiTrans.Inst.IfErrorThrowException(result);

                    var ack = Core.Utils.NJson.Decode<Net.ShopBuyBox.Ack>(reply);
                    // A null decode or a result other than "success" returns without calling next,
                    // so the caller gets no callback.
                    if (ack == null || result != "success") return;

                    if (ack.shopBox != null)
                    {
                        // The returned box is stored before the callback runs, so the callback
                        // sees the updated map.
                        Global.Data.User.ShopBoxMap.Set(ack.shopBox);
                    }
                    next(ack);
                }
                catch (Exception ex)
                {
                    Global.Manager.UI.Panel.ShowErrorPanel(ex);
                    next(null);
                }
            }
        }
	}
}
