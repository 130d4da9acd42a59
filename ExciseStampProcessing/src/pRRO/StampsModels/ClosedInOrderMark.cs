/*
 * One closing of a stamp in an order. A stamp can have many of these rows, each with its own
 * generated Id, its close time, the order, and the fiscal cash register number passed to
 * StampContext.
 */
using pRRO.Stamps.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace pRRO.StampsModels
{
    public class ClosedInOrderMark : IMarkInOrder
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public DateTime WhenClosedInOrderDate { get; set; }

        public virtual Stamp Stamp { get; set; }

        [ForeignKey("Stamp")]
        public string StampId { get; set; }
        public string SyrveOrderId { get; set; }

        public string SyrveOrderNumber { get; set; }

        public string FiscalCashregisterNumber { get; set; }

        public string DishName { get; set; }
    }
}
