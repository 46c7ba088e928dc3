/*
 * Builds purchase lookups: IAP rows nested by nation, market and product ID, and billing rows
 * keyed by product code, by product ID when GoodsType is 3, and by positive series ID. Iaps,
 * lapMarket and BillingSeries are plain collections forming the inner levels.
 */
using System.Collections.Generic;

namespace Table.Ganerate
{
	public class Iaps : Dictionary<int, TBL.Data.CIAP>
	{
		public Iaps()
		{

		}
	}

	public class lapMarket : Dictionary<int, Iaps>
	{
		public lapMarket()
		{

		}
	}

	/// <summary>
	/// national-market-productid
	/// </summary>
	public class IapMap : Dictionary<string, lapMarket>
	{
		public IapMap(TBL.Reader data)
		{
			foreach(var item in data.IAP){
				if( !this.ContainsKey( item.Value.Nation ) ){
					this[item.Value.Nation] = new lapMarket();
				}

				if( !this[item.Value.Nation].ContainsKey( item.Value.Market ) ){
					this[item.Value.Nation][item.Value.Market] = new Iaps();
				}

				// Add throws ArgumentException on a product ID repeated within one nation and
				// market, whereas the indexer assignments below let a later row replace an earlier
				// one.
				this[item.Value.Nation][item.Value.Market].Add( item.Value.ProductID , item.Value );
			}
		}
	}
	
	public class Billing : Dictionary<string, TBL.Data.CBilling>
	{
		public Billing(TBL.Reader data)
		{
			foreach (var item in data.Billing) {
				this [item.Value.ProductCode] = item.Value;
			}
		}
	}

	public class PeriodIap : Dictionary<int, TBL.Data.CBilling>
	{
		public PeriodIap(TBL.Reader data)
		{
			foreach (var item in data.Billing) {
				if(item.Value.GoodsType == 3) {
					this[item.Value.ProductID] = item.Value;
				}
			}
		}
	}

	public class BillingSeries : List<TBL.Data.CBilling>
	{
		public BillingSeries()
		{
		}
	}

	public class BillingSeriesMap : Dictionary<int, BillingSeries>
	{
		public BillingSeriesMap(TBL.Reader data)
		{
			foreach (var item in data.Billing) {
				var Billing = item.Value;
				// Rows with SeriesID 0 or less belong to no series.
				if (Billing.SeriesID > 0) {
					if (!this.ContainsKey (Billing.SeriesID)) {
						this [Billing.SeriesID] = new BillingSeries ();
					}
					this [Billing.SeriesID].Add (Billing);
				}
			}
		}
	}
}
