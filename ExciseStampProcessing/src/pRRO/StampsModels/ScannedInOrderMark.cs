/*
 * A scan of a stamp into an order, written by StampContext.OnStampScannedInOrder. Rows get
 * generated Ids, so each repeated scan of one stamp adds its own row with its own time.
 */
using pRRO.Stamps.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace pRRO.StampsModels
{
    public class ScannedInOrderMark : IMarkInOrder
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public DateTime WhenScannedInOrderDate { get; set; }

        public virtual Stamp Stamp { get; set; }

        [ForeignKey("Stamp")]
        public string StampId { get; set; }

        public string SyrveOrderId { get; set; }
        public string SyrveOrderNumber { get; set; }

        public string DishName { get; set; }
    }
}
