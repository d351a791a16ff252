/*
 * Shares one settable IDatabaseCache instance process-wide; it is null until assigned.
 */
namespace sollevik.PricingLogic {
	public static class DatabaseCache {
        public static IDatabaseCache Singleton { get; set; }
	}
}
