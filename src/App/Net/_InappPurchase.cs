/*
 * Three in-app purchase calls. IapGetTransID sends a product index. IapVerifyReceipt sends a
 * transaction id with a receipt. IapEndProcess reports a result code, and its reply also carries
 * rewards, refunds and shops. Each reply includes an IAP record.
 */
using System.Collections.Generic;

namespace App.Net
{
	public class IapGetTransID
	{
		public class Req : ReqBase
		{
			public int idx;
			public Req(int idx)
			{
				this.api = "_iap_get_trans_id";
				this.idx = idx;
			}
		}
		
		public class Ack : AckBase
		{
			public IAP iap;
		}
	}
	
	public class IapVerifyReceipt
	{
		public class Req : ReqBase
		{
			public string transId;
			public string receipt;
			public Req(string tid, string receipt)
			{
				this.api = "_iap_verify_receipt";
				this.transId = tid;
				this.receipt = receipt;
			}

			/// <summary>
			/// Holds signdata and a Store field preset to "OneStore".
			/// </summary>
			public class OneStore {
				public string signdata;
				public string Store = "OneStore";
            }
		}
		
		public class Ack : AckBase
		{
			public IAP iap;
		}
	}
	
	public class IapEndProcess
	{
		public class Req : ReqBase
		{
			public string transId;
			public int idx;
			public int result;
			public string reason;
			/// <summary>
			/// Overload for an index and a result code, with reason defaulting to empty. transId
			/// stays unset.
			/// </summary>
			public Req(int idx, int result, string reason = "")
			{
				this.api = "_iap_end_process";
				this.idx = idx;
				this.result = result;
				this.reason = reason;
			}

			/// <summary>
			/// Overload for a transaction id alone. result is fixed at 1, idx stays 0 and reason
			/// stays null.
			/// </summary>
			public Req(string tid)
			{
				this.api = "_iap_end_process";
				this.transId = tid;
				this.result = 1;
			}
		}
		
		public class Ack : AckBase
		{
			public IAP iap;
			public RewardList rewardList;
			public Asset refunds;
			public List<Shop> shops;
		}
	}
}
