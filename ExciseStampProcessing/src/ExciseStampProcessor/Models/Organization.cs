/*
 * Describes an organization record keyed by an integer Id.
 */
using System.ComponentModel.DataAnnotations;

namespace ExciseStampProcessor.Models
{
    public class Organization
    {
        /// <summary>
        /// Key marks Id as the primary key.
        /// </summary>
        [Key]
        public int Id { get; set; }
        public string SyrveUid { get; set; }
        public string Name { get; set; }
        public string Crmid { get; set; }
    }
}
