/*
 * Root entity keyed by the stamp code. It links the stamp's single receipt record, an optional
 * barcode, and lists of its order scans and closings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace pRRO.StampsModels
{
    using System.Collections.Generic;

    public class Stamp
    {
        [Key]
        public string Id { get; set; }

		public IncomingMark IncomingMark { get; set; }
        /// <summary>
        /// Computed and not stored; null when IncomingMark is absent or was not loaded.
        /// </summary>
        [NotMapped]
        public DateTime? FirstIncomeDate { get { return IncomingMark?.IncomingDate; } }

		public string Barcode { get; set; }

		public List<ScannedInOrderMark> ScannedInOrderMarks { get; set; }

        public List<ClosedInOrderMark> ClosedInOrderMarks { get; set; }

    }
}
