/*
 * Base for in-app purchase components: it holds static per-product price metadata and a BuyGoods
 * hook that subclasses override.
 */
using UnityEngine;
using System.Runtime.InteropServices; // DYLIBのdllimport用

using Core.Utils;
using App.Enum;
using App.Net;

namespace Platform
{
    public abstract class IAPBase : MonoBehaviour
    {
        public class IAPDesc
        {
            public readonly string isoCurrencyCode;
            public readonly decimal localizedPrice;

            public IAPDesc(string code, decimal price)
            {
                isoCurrencyCode = code;
                localizedPrice = price;
            }
        }

        /// <summary>
        /// Static, so one map is shared by every subclass and instance, keyed by string.
        /// </summary>
        protected static StringMap<IAPDesc> pMeta = new StringMap<IAPDesc>();
        public static StringMap<IAPDesc> Meta { get { return pMeta; } }

        /// <summary>
        /// By default it does nothing and never calls onRecv.
        /// </summary>
        public virtual void BuyGoods(int idx, OnNetRecv onRecv) {}

    }
} 
