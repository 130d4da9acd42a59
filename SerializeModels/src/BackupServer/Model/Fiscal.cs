/*
 * Database entity, mapped to the "Fiskals" table and keyed by fiscalNumber, that owns a collection
 * of Report rows. Every constructor starts with an empty reports list, createdDate and lastChange
 * at the same instant, and successExchange true; one constructor fills fiscalNumber and lastDI
 * from a RequestExchange.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BackupServer.Model
{
    [System.ComponentModel.DataAnnotations.Schema.Table("Fiskals")]
    public class Fiscal
    {
        [Key]
        [Required]
        public string fiscalNumber { get; set; }
        public int lastReportNumber { get; set; }
        public string lastReportId { get; set; }
        public int lastDI { get; set; }
        public DateTime? createdDate { get; set; }
        public DateTime? lastChange { get; set; }
        public ICollection<Report> reports { get; set; }
        public bool successExchange { get; set; }


        public Fiscal()
        {
            reports = new List<Report>();
            // A single clock reading is shared so createdDate and lastChange start exactly equal.
            DateTime now = DateTime.Now;
            createdDate = now;
            lastChange = now;
            successExchange = true;
        }

        public Fiscal(string fn, int last_di)
        {
            reports = new List<Report>();
            fiscalNumber = fn;
            DateTime now = DateTime.Now;
            createdDate = now;
            lastChange = now;
            lastDI = last_di;
            successExchange = true;
        }

        /// <summary>
        /// request.FN becomes the key and request.currentDI becomes lastDI; a null request throws
        /// NullReferenceException.
        /// </summary>
        public Fiscal(RequestExchange request)
        {
            reports = new List<Report>();
            fiscalNumber = request.FN;
            DateTime now = DateTime.Now;
            createdDate = now;
            lastChange = now;
            lastDI = request.currentDI;
            successExchange = true;
        }
    }
}
