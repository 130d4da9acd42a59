/*
 * Order fields shared by the scanned and closed mark entities: order id, order number and dish
 * name.
 */
using pRRO.StampsModels;
using System.ComponentModel.DataAnnotations;

namespace pRRO.Stamps.Models
{
    interface IMarkInOrder
    {
        string SyrveOrderId { get; set; }
        string SyrveOrderNumber { get; set; }
        string DishName { get; set; }
    }
}
