/*
 * Picks the app store for the running device: Amazon when the device model begins with "AMAZON" in
 * any letter case, and Google otherwise, including when the model is null.
 */
using UnityEngine;

namespace com.galbevex.toolkit.catalog
{
    public static class MarketEnumExtensions
    {
        public static MarketEnum ActiveMarket
        {
            get
            {
                string deviceModel = SystemInfo.deviceModel;

                if (deviceModel != null)
                {
                    deviceModel = deviceModel.ToUpper();

                    if (deviceModel.StartsWith("AMAZON"))
                    {
                        return MarketEnum.Amazon;
                    }
                }

                return MarketEnum.Google;
            }
        }
    }
}
