/*
 * Builds a lookup of in-app purchase records by product id from Global.Data.User.IAPHistory; the
 * constructor fills it once through SetData. Records whose product has no Billing row are skipped.
 * Period-sale products are kept only if they were bought inside the sale window in REWARD state,
 * or if they are in WAIT_LST state; other products are kept. Add replaces any earlier record with
 * the same id, so the one enumerated last wins.
 */
using System.Collections.Generic;

namespace App.UI
{
    using Core.Utils;
    using TBL;
    using TBL.Data;
    using UnityEngine;
    using System;
    using App.Net;

    public class IAPInfo : Dictionary<int, App.Net.IAP>
    {

        public IAPInfo() : base()
        {
            SetData();
        }

        /// <summary>
        /// 받아온 일회성 결재 기록 데이터를 하나씩 가져와서 현재 시간과 비교.
        /// </summary>
        public void SetData()
        {
            // SetData does not clear the dictionary, so calling it again merges the history over
            // the existing entries.
            var iter = Global.Data.User.IAPHistory.GetEnumerator();

            while (iter.MoveNext())
            {
                App.Net.IAP item = iter.Current.Value;

                try
                {
                    if (!Table.Manager.Inst.Reader.Billing.ContainsKey(item.ProuctId))
                    {
                        continue;
                    }

                    CBilling billing = Table.Manager.Inst.Reader.Billing[item.ProuctId];

                    if (billing.SaleType == (int)App.Enum.BILLING_SALE_TYPE.PERIOD)
                    {
                        //판매 기간이 있는 패키지일 경우 현재 시간과 구분해서 Add. 
                        try
                        {
                            // Both bounds are parsed from the table strings and compared with the
                            // purchase date item.Date; the window includes the start and excludes
                            // the end.
                            var gapToStart = DateTime.Compare(Convert.ToDateTime(billing.SaleStart), item.Date);
                            var gapToEnd = DateTime.Compare(Convert.ToDateTime(billing.SaleEnd), item.Date);
                            if (gapToStart <= 0 && gapToEnd > 0
                                && item.State == (int)App.Enum.BILLING_PROGRESS.REWARD)
                            {
                                Add(item);
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogErrorFormat("IAPInfo.SetData. Idx:{0}, Period:[{1}]->[{2}],  Ex:{3}"
                                                , item.ProuctId, billing.SaleStart, billing.SaleEnd, ex.Message);
                            // A bound that cannot be parsed skips the record entirely, including
                            // the WAIT_LST check below.
                            continue;
                        }
                    }
                    else
                    {
                        Add(item);
                    }

                    //      폐기 처리 되어야 할 수신함 
                    if (item.State == (int)App.Enum.BILLING_PROGRESS.WAIT_LST)
                    {
                        Add(item);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("IAPInfo. idx:{0}, ex:{1}", item.ProuctId, ex.Message);
                }
            }
        }
        
        /// <summary>
        /// 한 번만 구매 가능한 패키지같을 경우에는 키 값이 있으면 구매를 막아야 하므로 키 값 설정. 
        /// </summary>

        /// <param name="item">IAPHistory Item : Data.IAPHistoryItem</param>
        new public void Add(App.Net.IAP item)
        {
            // Unlike Dictionary.Add, a duplicate product id overwrites the stored record instead
            // of throwing.
            if (!ContainsKey(item.ProuctId))
            {
                base.Add(item.ProuctId, item);
            }
            else
            {
                this[item.ProuctId] = item;
            }
        }
    }
}
