using Core.Utils;
using App.Net;
using Stores;

namespace Platform
{
    /// <summary>
    /// In-app purchases through the app store. A purchase runs in the server's three steps: a
    /// transaction id for the product, the store's receipt checked by the server, then the end of
    /// the transaction, whose reply (IapEndProcess.Ack with the rewards) goes to the caller.
    /// </summary>
    public class IAPStore : IAPBase
    {
        /// <summary>
        /// idx is the Billing table's ProductID. When the store does not take the payment the
        /// server's transaction is ended as failed and the caller gets the result "__iap_cancel".
        /// </summary>
        public override void BuyGoods(int idx, OnNetRecv onRecv)
        {
            Singleton<ApiTrans>.Inst.Push(new IapGetTransID.Req(idx), (string result, string reply, ReqBase req) =>
            {
                if (result != "success")
                {
                    onRecv(result, reply, req);
                    return;
                }

                string tid = NJson.Decode<IapGetTransID.Ack>(reply).iap.Tid;
                string productCode = Singleton<Table.Manager>.Inst.Reader.Billing[idx].ProductCode;
                AppLogger.Debug("IAPStore.BuyGoods. idx:{0}, product:{1}, tid:{2}", idx, productCode, tid);

                Store.Purchase(productCode, (bool paid, string receipt) =>
                {
                    if (!paid)
                    {
                        Singleton<ApiTrans>.Inst.Push(new IapEndProcess.Req(idx, 0, "__iap_cancel"), (string r, string rep, ReqBase rq) =>
                        {
                            onRecv("__iap_cancel", rep, rq);
                        });
                        return;
                    }

                    Singleton<ApiTrans>.Inst.Push(new IapVerifyReceipt.Req(tid, receipt), (string r, string rep, ReqBase rq) =>
                    {
                        if (r != "success")
                        {
                            onRecv(r, rep, rq);
                            return;
                        }
                        Singleton<ApiTrans>.Inst.Push(new IapEndProcess.Req(tid), onRecv);
                    });
                });
            });
        }
    }
}
