/*
 * Carries one SkuDisplay model to DisplaySkuEvent subscribers.
 */
using System;
using MobiHybrid.Shared;

namespace MobiHybrid.Shared
{
    public class SkuDisplayEventArgs : EventArgs
    {
        private Models.SkuDisplay _skudata;

        public Models.SkuDisplay SkuData { get { return _skudata; } set { _skudata = value; } }
        public SkuDisplayEventArgs(Models.SkuDisplay skuData)
        {
            SkuData = skuData;
        }
    }
}
