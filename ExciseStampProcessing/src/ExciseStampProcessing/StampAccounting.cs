/*
 * In-memory record of one stamp event: the stamp id, used as the key, and the time of the scan.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ExciseStampProcessing
{
	public class StampAccounting : StampBaseEntity, StampEvent
	{
		[Key]
		public string StampId { get; set; }

		public DateTime ScanDate { get; set; }


	}
}
