/*
 * Sends a coupon code and a special-coupon flag to _coupon_use. They default to an empty string
 * and false.
 */
using UnityEngine;

namespace App.Net
{
	public class CouponUse
	{
		public class Req : ReqBase
		{
			public string code;
			public bool isSpecialCoupon;
			public Req(string code = "", bool isSpecialCoupon = false)
			{
				api = "_coupon_use";
				this.code = code;
				this.isSpecialCoupon = isSpecialCoupon;
			}
		}
		
		public class Ack : AckBase
		{
		}
	}
}
