/*
 * Records incoming stamps in a per-instance ExciseStampDatabase and reads their ids back. Each
 * ExciseStampAccounting owns its own database, so stamps added through one instance are not seen
 * by another.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExciseStampProcessing
{
	public partial class ExciseStampAccounting : IExciseStampAccounting
	{
		ExciseStampDatabase exciseStampDatabase = new ExciseStampDatabase();

		public ExciseStampAccounting()
		{


		}
		public void AddIncomingStamp(string stamp)
		{
			exciseStampDatabase.WriteIncomingStamp(stamp);
		}

		public IEnumerable<string> IncomingStamps(DateTime from, DateTime to)
		{
			return (from x in exciseStampDatabase.GetStampAccountings(@from, to) select x.StampId);
		}
	}
}
