namespace com.galbevex.toolkit.catalog {
	public enum MarketEnum
	{
		Unknown = 0,
		iOS = 1,		// store name: Apple iOS
		Google = 2,		// store name: Google Play
		Amazon = 3, 	// store name: Amazon Appstore
		Win = 4, 		// store name: Microsoft (or Windows) Desktop
		Winphone = 5,	// store name: Microsoft 8/8.1 Windows Phone
	};
}
