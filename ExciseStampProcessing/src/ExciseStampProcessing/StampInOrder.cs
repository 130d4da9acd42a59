/*
 * A stamp event tied to an order by its id and number, both kept as strings.
 */
namespace ExciseStampProcessing
{
	public class StampInOrder : StampAccounting, StampRelations
	{
		public string OrderId { get; set; }
		public string OrderNumber { get; set; }

	}
}
