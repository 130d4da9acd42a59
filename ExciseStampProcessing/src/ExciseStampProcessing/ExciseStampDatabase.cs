/*
 * Keeps stamp events in an in-memory list that lives only as long as the instance. Incoming stamps
 * are stored as StampAccounting and order scans as the StampInOrder subtype, each stamped with
 * local time on write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ExciseStampProcessing
{
	public class ExciseStampDatabase
	{
		private List<StampAccounting> stampAccountings = new List<StampAccounting>();


		public void WriteIncomingStamp(string stamp)
		{
			stampAccountings.Add(new StampAccounting { StampId = stamp, ScanDate = DateTime.Now });
		}

		public void WriteStampScan(string stamp, string orderId, int? orderNumber)
		{
			stampAccountings.Add(new StampInOrder { StampId = stamp, ScanDate = DateTime.Now, OrderId = orderId, OrderNumber = orderNumber?.ToString() });
		}


		public void WriteStampClose(string stamp, string orderId, int? orderNumber)
		{
		}

		public List<StampAccounting> GetStampAccountings(DateTime from, DateTime to)
		{

			// Returns the live list itself, so callers see later writes.
			return stampAccountings;
		}
	}
}
