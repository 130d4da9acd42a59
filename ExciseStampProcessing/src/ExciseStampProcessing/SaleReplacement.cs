/*
 * Reads SaleOptions.json from the plugin configs directory once, in the static constructor, and
 * uses it to decide whether cheque sales should be rewritten during a configured time window.
 * IsWorkNow allows the rewrite only when the start and stop times both parse and a numeric default
 * tax is set. ReplaceSales then applies that tax to the matching sales of a ChequeTask.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Tasks;
using Newtonsoft.Json;
using System.IO;

namespace ExciseStampProcessing
{
	public class SaleReplacement
	{
		public string StartTime { get; set; }
		public string StopTime { get; set; }
		public string DefaultTax { get; set; }

		static string pathToFileSaleReplacment = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "SaleOptions.json");
		static SaleReplacement _saleReplacement;

		static SaleReplacement()
		{
			if (_saleReplacement == null)
			{
				if (File.Exists(pathToFileSaleReplacment))
				{
					_saleReplacement = null;

				}

				try
				{
					// Any read or JSON error leaves the settings null, which makes IsWorkNow
					// return false and GetDefaultTax return null.
					_saleReplacement = JsonConvert.DeserializeObject<SaleReplacement>(File.ReadAllText(pathToFileSaleReplacment));
				}
				catch (Exception)
				{
					_saleReplacement = null;

				}

			}
		}

		public static bool IsWorkNow(string fn)
		{
			if (_saleReplacement == null)
			{
				return false;
			}

			bool startStringIsDateTime = DateTime.TryParse(_saleReplacement.StartTime, out DateTime startDateTime);
			bool stopStringIsDateTime = DateTime.TryParse(_saleReplacement.StopTime, out DateTime stopDateTime);
			if (!startStringIsDateTime || !stopStringIsDateTime)
			{
				return false;
			}

			// Both bounds are exclusive and are compared with local time.
			if (startDateTime < DateTime.Now && DateTime.Now < stopDateTime)
			{
				if (GetDefaultTax(fn) != null)
				{
					return true;
				}
				else
				{

					return false;
				}
			}
			return false;
		}

		public static string GetDefaultTax(string fn)
		{

			if (_saleReplacement == null)
			{
				return null;
			}
			if (string.IsNullOrEmpty(_saleReplacement.DefaultTax))
			{
				return null;
			}

			if (!int.TryParse(_saleReplacement.DefaultTax, out _))
			{
				return null;
			}
			return _saleReplacement.DefaultTax;

		}

		public static void ReplaceSales(ChequeTask chequeTask, string taxId)
		{

			foreach (var sale in chequeTask.Sales)
			{
				var prod = PluginContext.Operations.GetProductById(sale.ProductId);
				// Only sales whose product exists and has a non-empty ForeignName are changed: the
				// name is replaced, the tax is set, and the product code, commodity mark and
				// marking codes are cleared.
				if (prod != null && !string.IsNullOrEmpty(prod.ForeignName))
				{
					sale.Name = prod.ForeignName;
					sale.TaxId = taxId;
					sale.TaricCode = "";
					sale.CommodityMark = null;
					sale.UkraineChequeSaleData.MarkingCodes.Clear();

				}
			}
		}



	}
}
