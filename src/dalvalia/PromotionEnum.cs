/*
 * Promotion labels a catalog product can carry, with None as zero.
 */
namespace com.galbevex.toolkit.catalog {
	public enum PromotionEnum
	{
		None = 0,
		ComingSoon = 1,
		OnSale = 2,
		Updated = 3,
		New = 4
	};
}
