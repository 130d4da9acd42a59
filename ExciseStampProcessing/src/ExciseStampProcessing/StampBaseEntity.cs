/*
 * Small interfaces that split a stamp record into id, scan time and order link, which
 * StampAccounting and StampInOrder combine.
 */
using System;

namespace ExciseStampProcessing
{
	public interface StampBaseEntity
	{
		string StampId { get; set; }
	}

	public interface StampEvent
	{
		DateTime ScanDate { get; set; }
	}

	public interface StampRelations
	{
		string OrderId { get; set; }
		string OrderNumber { get; set; }
	}
}
