/*
 * Keeps one CachedTaxSchedule per tax schedule nid. Each schedule is built on its first request
 * and given the database cache. No nid is treated specially, and entries are never removed.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    public class CachedTaxSchedules
    {
        private IDatabaseCache _databaseCache { get; set; }

        public CachedTaxSchedules( IDatabaseCache databaseCache )
        {
            _databaseCache = databaseCache;
        }

        private Dictionary<int, CachedTaxSchedule> taxSchedules = new Dictionary<int, CachedTaxSchedule>();

        public CachedTaxSchedule this[int taxScheduleNid]
        {
            get
            {
                CachedTaxSchedule taxScheduleInfo;
                if( !taxSchedules.TryGetValue( taxScheduleNid, out taxScheduleInfo ) )
                {
                    // Construction runs once per nid for each instance; every later read returns
                    // that same object.
                    taxSchedules[taxScheduleNid] = taxScheduleInfo = new CachedTaxSchedule( taxScheduleNid, _databaseCache );
                }

                return taxScheduleInfo;
            }
        }
    }
}
