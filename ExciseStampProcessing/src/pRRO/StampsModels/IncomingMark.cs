/*
 * Receipt record for a stamp. Its StampId is both the key and the foreign key, so a stamp has at
 * most one, holding the receipt time and the invoice number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace pRRO.StampsModels
{
    public class IncomingMark
    {
        [Key]
        [ForeignKey("Stamp")]
        public string StampId { get; set; }

        public DateTime IncomingDate { get; set; }

        public virtual Stamp Stamp { get; set; }

		public string InvoiceNumber { get; set; }

    }
}
