/*
 * Records excise stamp scans in the stamp database and answers which stamps were scanned, counting
 * only accountings of type StampInOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExciseStampProcessing
{
	public partial class ExciseStampAccounting
	{
		public void StampScanned(string stamp)
		{
			exciseStampDatabase.WriteStampScan(stamp, null, null);
		}

		public IEnumerable<string> ScannedStamps(DateTime from, DateTime to)
		{
			return (from x in exciseStampDatabase.GetStampAccountings(@from, to).OfType<StampInOrder>() select x.StampId);
		}

		public bool IsStampScanned(string stamp)
		{
			// Loads the scanned ids of every date to check this one stamp.
			return ScannedStamps(DateTime.MinValue, DateTime.MaxValue).Contains(stamp);
		}
	}
}
