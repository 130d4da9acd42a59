// Stand-in for the front program's cheque printing types (see PluginContext.cs).
using Resto.Front.Api.Data.Device.Tasks;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Device
{
    /// <summary>
    /// Raised before a cheque is printed, with the fiscal number of the register printing it.
    /// </summary>
    public delegate void ChequePrintingHandler(ChequeTask chequeTask, string fiscalNumber);
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
    }

    public class ChequeSale
    {
        public Guid ProductId { get; set; }
        public string Name { get; set; }
        public decimal? Amount { get; set; }
        public string Comment { get; set; }
        public string GuestName { get; set; }
        public string TaxId { get; set; }
        public string TaricCode { get; set; }
        public string CommodityCode { get; set; }
        public string CommodityMark { get; set; }
        public UkraineChequeSaleData UkraineChequeSaleData { get; set; } = new UkraineChequeSaleData();
    }

    public class UkraineChequeSaleData
    {
        public List<string> MarkingCodes { get; set; } = new List<string>();
        public string ContainerBarcode { get; set; }
    }
}
