/*
 * Pairs a goods type with its billing row; the int constructor sets only the type and leaves item
 * null.
 */
using TBL.Data;

namespace App.UI
{
    public class BillingItem
    {
        public int type;
        public CBilling item;

        public BillingItem(CBilling item)
        {
            this.type = item.GoodsType;
            this.item = item;
        }

        public BillingItem(int type)
        {
            this.type = type;
        }
    }
}
