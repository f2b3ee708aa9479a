using UnityEngine;

namespace com.galbevex.toolkit.catalog
{
    public static class MarketEnumExtensions
    {
        public static MarketEnum ActiveMarket
        {
            get
            {
                string deviceName = SystemInfo.deviceModel;

                if (deviceName != null)
                {
                    deviceName = deviceName.ToUpper();

                    if (deviceName.StartsWith("AMAZON"))
                    {
                        return MarketEnum.Amazon;
                    }
                }

                return MarketEnum.Google;
            }
        }
    }
}
