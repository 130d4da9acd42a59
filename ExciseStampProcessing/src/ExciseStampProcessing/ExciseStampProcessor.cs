/*
 * Attaches scanned excise stamps to order items and later copies them onto cheque sales.
 * OnStampScan stores the stamps as JSON order external data keyed by the item id.
 * OnStampScanAndAddInDishName instead deletes the item and re-adds it with the stamps in its
 * custom name and comment. When a cheque is built, ProccessExciseStumps reads the JSON entries and
 * then ProccessExciseStumpsInName reads the name and comment tags, filling CommodityMark and
 * recording payment through StampContext. All of these share the static prefix, separator, front
 * version and director PIN, and every order edit is submitted under that PIN.
 */
using Newtonsoft.Json;
using pRRO.StampsModels;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.JournalEvents;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ExciseStampProcessing
{
    /// <summary>
    /// Stateless apart from the static settings in the region below; every public method works on
    /// the order or cheque passed in.
    /// </summary>
    public static class ExciseStampProcessor
    {
        /// <summary>
        /// Returns false when the barcode is not an excise stamp or when an exception is caught;
        /// every other outcome returns true, including an empty order, a cancelled chooser, a
        /// duplicate stamp or an interrupted repeat scan.
        /// </summary>
        public static bool OnStampScan(string barcode, IOrder order, IOperationService os, IViewManager vm, bool? replyStampWarning = null, bool? replyStampBan = null)
        {
            if (!barcode.IsExciseStamp())
            {
                PluginContext.Log.Info($"Scanned info isn`t ExciseStamp {barcode} in order {order.Id} ");
                return false;
            }

            PluginContext.Log.Info($"ExciseStamp {barcode} in order {order.Id} ");
            try
            {
                IReadOnlyList<IOrderRootItem> allDishes = order.Items;

                // An empty order still returns true, so the scan counts as handled even though
                // nothing is saved.
                if (allDishes.Count() == 0)
                {
                    PluginContext.Operations.AddNotificationMessage("Немає товарів у замовленні яким можна присвоїти марку", "пРРО", null);
                    return true;
                }

                // Numbers only non-deleted items from 1; GetProductByShortedIndex applies the same
                // filter, so the chooser index maps back to the same item only while both helpers
                // filter alike.
                List<string> dishList = GetListDishesNames(allDishes);
                string stamp = barcode.FindExciseStamp();
                // The repeat-sale check runs before the chooser, so a banned or declined stamp
                // never reaches the dish selection.
                if (InterruptIfRepeatStampScan(vm, stamp, replyStampBan, replyStampWarning))
                {
                    return true;
                }

                // The chooser returns -1 when nothing is chosen; any other value is a zero-based
                // index into dishList.
                int cutIndex = vm.ShowChooserPopup("Марка " + stamp + " для страви:", dishList);
                if (cutIndex != -1)
                {
                    // The `as` cast yields null for a non-product item, and the next line then
                    // throws into the catch below.
                    IOrderProductItem editedDish = GetProductByShortedIndex(allDishes, cutIndex);

                    // Reads any stamps already stored for this item, so repeated scans accumulate
                    // in one entry rather than overwriting it.
                    var dishExciseEntry = GetExciseStampEntryForItem(editedDish.Id.ToString(), order);

                    if (dishExciseEntry == null)
                    {
                        // ItemName and GuestName are stored because ProccessExciseStumps later
                        // matches the entry to a cheque sale by these two values.
                        dishExciseEntry = new ExciseStampsEntry
                        {
                            ItemName = editedDish.Product.Name,
                            ExciseStamps = new List<string> { stamp },
                            GuestName = editedDish.Guest.Name
                        };
                    }
                    else
                    {
                        // A stamp already on this item is not added twice; the method logs it and
                        // returns without any edit or journal entry.
                        if (!dishExciseEntry.ExciseStamps.Contains(stamp))
                        {
                            dishExciseEntry.ExciseStamps.Add(stamp);
                        }
                        else
                        {
                            PluginContext.Log.Info($"Така марка уже додана до цієї страви");
                            return true;
                        }
                    }

                    IEditSession session = os.CreateEditSession();
                    // The whole entry is written again under the item id key, so the stored JSON
                    // always holds every stamp of the item.
                    session.AddOrderExternalData(editedDish.Id.ToString(), SerializeStampsToString(dishExciseEntry), true, os.GetOrderById(order.Id));
                    os.SubmitChanges(os.AuthenticateByPin(directorPinCode), session);

                    // Runs after the submit and in its own session, so a failed journal write
                    // cannot undo the saved stamp.
                    AddEventToJournal(stamp, order.Number, editedDish.Product.Name);
                }
                else
                {
                    PluginContext.Operations.AddNotificationMessage("Марку не збережено, страву не було вибрано", "пРРО", null);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the block, including the null item from a non-product choice,
                // lands here and returns false.
                PluginContext.Log.Warn(ex.Message);
                PluginContext.Log.Warn(ex.StackTrace);
                PluginContext.Operations.AddNotificationMessage("Неможливо відсканувати акцизну марку у цьому замовленні, присутня схема модифікаторів", "пРРО", null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps the stamps in the item itself: the chosen item is deleted and re-created with the
        /// stamps appended to its custom name and tagged in its comment. Returns false only for a
        /// non-stamp barcode; errors are shown in a popup and still return true.
        /// </summary>
        public static bool OnStampScanAndAddInDishName(string barcode, IOrder order, IOperationService os, IViewManager vm, bool? replyStampWarning = null, bool? replyStampBan = null)
        {
            if (!barcode.IsExciseStamp())
            {
                PluginContext.Log.Info($"Scanned info no ExciseStamp {barcode} in order {order.Id} ");
                return false;
            }

            PluginContext.Log.Info($"ExciseStamp {barcode} in order {order.Id} ");
            IReadOnlyList<IOrderRootItem> allDishes = order.Items;

            if (allDishes.Count() == 0)
            {
                // Unlike OnStampScan, an empty order shows a blocking error popup instead of a
                // notification.
                vm.ShowErrorPopup("Немає товарів у замовленні яким можна присвоїти марку");
                return true;
            }

            List<string> dishList = GetListDishesNames(allDishes);

            string stamp = barcode.FindExciseStamp();
            if (InterruptIfRepeatStampScan(vm, stamp, replyStampBan, replyStampWarning))
            {
                return true;
            }

            int cutIndex = vm.ShowChooserPopup("Марка " + stamp + " для страви:", dishList);
            PluginContext.Log.Info($"Try set excise stamp {barcode} in order {order.Id} to dish number {cutIndex}");
            if (cutIndex == -1)
            {
                PluginContext.Log.Info($"Not set dish for stamp");
                PluginContext.Operations.AddNotificationMessage("Марку не збережено, страву не було вибрано", "РРО", null);
                return true;
            }

            try
            {
                // Every deletion, addition, comment, name and journal change goes into this one
                // session, which is submitted together further down; an exception before that
                // submit leaves the order unchanged.
                IEditSession session = os.CreateEditSession();

                IOrderProductItem editedItem = GetProductByShortedIndex(allDishes, cutIndex);

                // Takes the first active removal type that has the given name or whose write-off
                // type is None; First throws when neither exists, which ends in the generic error
                // popup.
                IRemovalType removalType = os.GetActiveRemovalTypes().First(type => type.Name == "Сканування акцизної марки у замовлення" || type.WriteoffType == WriteoffType.None);

                var needSpecialPrinting = false;
                List<INewOrderProductItemStub> allNewOrderItemStubs = new List<INewOrderProductItemStub>();
                int newOrderProductItemsCount = 0;

                // An item past WaitingCooking has already been sent to the kitchen, so it is
                // removed as a printed item without write-off, and the replacements are printed
                // again after submit.
                if (editedItem.Status != OrderItemStatus.WaitingCooking) //вже погоджено, - спец. алгоритм
                {
                    PluginContext.Log.Info($"Delete printed order item {editedItem.Id}");
                    session.DeletePrintedOrderItems("Сканування акцизної марки у замовлення", WriteoffOptions.WithoutWriteoff(removalType), order, new List<IOrderRootItem> { editedItem });
                    needSpecialPrinting = true;
                }
                else //не погоджено
                {
                    PluginContext.Log.Info($"Delete order item {editedItem.Id}");
                    session.DeleteOrderItem(order, editedItem);

                }

                PluginContext.Log.Info($"Add renew order item {editedItem.Id} x {editedItem.Amount} ");

                string stampStr = barcode.FindExciseStamp();
                // Example: stamp S1 gives the tag " АКЦЗМ: S1", which is appended to the product
                // name to form the custom name.
                string exciseStampTag = exciseStampPrefix + stampStr;
                string productName = editedItem.Product.Name;
                var productComment = editedItem.Comment?.Comment;

                // When the item already carries stamps, they are kept after the new one. Example:
                // custom name "Wine АКЦЗМ: S2, S3" splits on the comma and space characters into
                // S2 and S3, so the tag becomes " АКЦЗМ: S1, S2, S3".
                if (!string.IsNullOrEmpty(editedItem.ProductCustomName) && editedItem.ProductCustomName.Contains(exciseStampPrefix))
                {
                    var oldMarks = editedItem.ProductCustomName
                        .Substring(editedItem.ProductCustomName.IndexOf(exciseStampPrefix) + exciseStampPrefix.Length)
                        .Split(exciseStampSeperator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    exciseStampTag += exciseStampSeperator + string.Join(exciseStampSeperator, oldMarks);
                    // Strips the earlier tag, '#' markers, the technical note, old stamps,
                    // separators and line breaks from the old comment, so only the user's own text
                    // is carried into the new comment.
                    if (productComment != null)
                    {
                        if (productComment.Contains(exciseStampPrefix))
                        {
                            productComment = productComment.Replace(exciseStampPrefix, "");
                        }
                        if (productComment.Contains("#"))
                        {
                            productComment = productComment.Replace("#", "");
                        }
                        if (productComment.Contains(techInformationAboutDelete))
                        {
                            productComment = productComment.Replace(techInformationAboutDelete, "");
                        }
                        foreach (var mark in oldMarks)
                        {
                            productComment = productComment.Replace(mark, "");
                        }
                        if (productComment.Contains(exciseStampSeperator))
                        {
                            productComment = productComment.Replace(exciseStampSeperator, "");
                        }
                        if (productComment.Contains(rowSeparator))
                        {
                            productComment = productComment.Replace(rowSeparator, "");
                        }
                        productComment = productComment.Replace("  ", " ");
                    }
                }

                // Caps the custom name at maximumDishLength by shortening only the product name.
                // Example: a 20-character tag with a 70-character name totals 90, so the name is
                // cut to 55; a tag of 75 characters or more leaves an empty name.
                if ((exciseStampTag + productName).Length > maximumDishLength)
                {
                    productName = productName.Substring(0, Math.Max(0, maximumDishLength - exciseStampTag.Length));
                }

                var editedItemCustomName = productName + exciseStampTag;

                // From versionCanAddManyCountProductWithCode onward, one new item takes the whole
                // amount; below it, the amount is split into items of 1 plus a fractional rest.
                if (currentFrontVersion >= versionCanAddManyCountProductWithCode)
                {
                    var newOrderPositionItem = session.AddOrderProductItem(editedItem.Amount, editedItem.Product, os.GetOrderById(order.Id), editedItem.Guest);
                    if (editedItem.AssignedModifiers.Count() != 0)
                    {
                        foreach (var mod in editedItem.AssignedModifiers)
                        {
                            // Decimal.ToInt32 truncates toward zero, so a modifier amount of 1.5
                            // is re-added as 1.
                            session.AddOrderModifierItem(Decimal.ToInt32(mod.Amount), mod.Product, mod.ProductGroup, os.GetOrderById(order.Id), newOrderPositionItem);
                        }
                    }

                    // Replacements for printed items get a "###" comment ending with the technical
                    // note and are counted for the reprint; unprinted ones get a plain "##"
                    // comment.
                    if (needSpecialPrinting)
                    {                      
                        allNewOrderItemStubs.Add(newOrderPositionItem);
                        newOrderProductItemsCount++;
                        session.ChangeOrderItemComment("###" + exciseStampTag + rowSeparator + productComment + rowSeparator + techInformationAboutDelete , os.GetOrderById(order.Id), newOrderPositionItem);
                    }
                    else
                    {
                        session.ChangeOrderItemComment("##" + exciseStampTag + rowSeparator + productComment, os.GetOrderById(order.Id), newOrderPositionItem);
                    }

                    PluginContext.Log.Info("Set new order item name with excise stamp " + editedItemCustomName);
                    session.SetProductItemCustomName(editedItemCustomName, os.GetOrderById(order.Id), newOrderPositionItem);
                }
                else
                {
                    // Example: amount 2.5 gives remainder 0.5 and intPart 2, so the loop adds two
                    // items of 1 and the block below adds one item of 0.5.
                    decimal remainder = editedItem.Amount % 1; //дробна частина
                    decimal intPart = editedItem.Amount - remainder; //ціла частина

                    for (decimal i = intPart; i > 0; i--)
                    {
                        var newOrderPositionItem = session.AddOrderProductItem(1, editedItem.Product, os.GetOrderById(order.Id), editedItem.Guest);

                        if (needSpecialPrinting)
                        {                           
                            allNewOrderItemStubs.Add(newOrderPositionItem);
                            newOrderProductItemsCount++;
                            session.ChangeOrderItemComment("###" + exciseStampTag + rowSeparator + productComment + rowSeparator + techInformationAboutDelete, os.GetOrderById(order.Id), newOrderPositionItem);
                        }
                        else
                        {
                            session.ChangeOrderItemComment("##" + exciseStampTag + rowSeparator + " " + productComment, os.GetOrderById(order.Id), newOrderPositionItem);
                        }

                        PluginContext.Log.Info("Add new order item with excise stamp " + editedItemCustomName + " in name");

                        session.SetProductItemCustomName(editedItemCustomName, os.GetOrderById(order.Id), newOrderPositionItem);
                    }
                    // Only a fractional amount adds this last item, so whole amounts produce
                    // exactly intPart items.
                    if (remainder != 0)
                    {
                        var newOrderPositionItem = session.AddOrderProductItem(remainder, editedItem.Product, os.GetOrderById(order.Id), editedItem.Guest);

                        if (needSpecialPrinting)
                        {
                            allNewOrderItemStubs.Add(newOrderPositionItem);
                            newOrderProductItemsCount++;
                            session.ChangeOrderItemComment("###" + exciseStampTag + " " + rowSeparator + " " + productComment + ", " + techInformationAboutDelete, os.GetOrderById(order.Id), newOrderPositionItem);
                        }
                        else
                        {
                            session.ChangeOrderItemComment("##" + exciseStampTag + rowSeparator + " " + productComment, os.GetOrderById(order.Id), newOrderPositionItem);
                        }

                        PluginContext.Log.Info("Set new order item name with excise stamp " + editedItemCustomName);

                        session.SetProductItemCustomName(editedItemCustomName, os.GetOrderById(order.Id), newOrderPositionItem);
                    }

                   
                }

                // The journal event is part of the same session, so it is recorded only when the
                // order change itself is submitted.
                session.CreateJournalEvent("Плагін пРРО", Severity.Info, $"Сканування акцизної марки {stampStr} до страви {editedItem.Product.Name} у замовленні {order.Number}", null);
                os.SubmitChanges(os.AuthenticateByPin(directorPinCode), session);

                using (StampContext db = new StampContext())
                {
                    // Records the stamp in StampContext only after a successful submit, blocking
                    // until the write completes.
                    db.OnStampScannedInOrder(stampStr, order.Id.ToString(), order.Number.ToString()).Wait();
                }
                // The reprint relies on the newly added items being the last cooking items of the
                // refetched order, so it takes the last newOrderProductItemsCount of them.
                if (needSpecialPrinting)
                {
                    IOrder sourceOrder = os.GetOrderById(order.Id);
                    var allItems = sourceOrder.Items.OfType<IOrderCookingItem>();
                    var printItems = allItems.Reverse().Take(newOrderProductItemsCount).ToList();
                    os.PrintOrderItems(os.AuthenticateByPin(directorPinCode), sourceOrder, printItems);
                }
                PluginContext.Log.Info("Save excise stamp " + barcode + " to item " + editedItem.Product.Name);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
                PluginContext.Log.Error(ex.StackTrace);
                if (ex.InnerException != null) PluginContext.Log.Error(ex.InnerException.Message);
                // A ConstraintViolationException gets a popup saying the dish amount must be 1;
                // any other exception gets a generic error popup.
                if (ex is ConstraintViolationException)
                    vm.ShowErrorPopup("Не можливо додати акцизну марку, кількість страви має бути 1");
                else
                    vm.ShowErrorPopup("Помилка додавання акцизної марки");
            }

            return true;
        }

        #region Work with Excise Stamps

        public static Version versionFromPrepaymentChange = new Version("7.8.6029.0");
        /// <summary>
        /// Compared with currentFrontVersion to choose between one item for the whole amount and
        /// one item per unit.
        /// </summary>
        public static Version versionCanAddManyCountProductWithCode = new Version("8.5.7009.0");
        /// <summary>
        /// Marks where the stamps start in a custom name or cheque sale name; everything after it
        /// is read back as the stamp list.
        /// </summary>
        public static string exciseStampPrefix = " АКЦЗМ: ";
        /// <summary>
        /// Joins stamps in custom names; when splitting, its comma and space are used as separate
        /// characters.
        /// </summary>
        public static string exciseStampSeperator = ", ";
        public static string BottleBarcodeSufix = " ШК: ";
        public static string rowSeparator = "\r\n";
        /// <summary>
        /// Appended to the comment of re-created printed items and removed again when the item is
        /// scanned a second time.
        /// </summary>
        public static string techInformationAboutDelete = "Технічна операція, страву НЕ ГОТУВАТИ!";
        /// <summary>
        /// Upper bound for product name plus stamp tag in a custom name.
        /// </summary>
        private static int maximumDishLength = 75;
        /// <summary>
        /// Read once when the class is first used; Version.Parse throws if the application version
        /// string cannot be parsed.
        /// </summary>
        public static Version currentFrontVersion = Version.Parse(PluginContext.Integration.GetApplicationVersion());
        // The director's pin is a setting of the configs folder, not a part of the plugin.
        private static string pathToDirectorPin = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "DirectorPin.txt");
        /// <summary>
        /// Null when the file is absent; this value is passed to every AuthenticateByPin call in
        /// the class.
        /// </summary>
        private static string directorPinCode = File.Exists(pathToDirectorPin) ? File.ReadAllText(pathToDirectorPin).Trim() : null;

        /// <summary>
        /// Writes a single journal event in its own session; any failure is only logged as a
        /// warning, so callers continue unaffected.
        /// </summary>
        private static void AddEventToJournal(string stamp, int order, string itemName, string eventDescript = "Додавання акцизної марки")
        {
            try
            {
                var session = PluginContext.Operations.CreateEditSession();
                session.CreateJournalEvent("Плагін пРРО", Severity.Info, $"{eventDescript} {stamp} для страви {itemName} у замовленні {order}", null);
                PluginContext.Operations.SubmitChanges(PluginContext.Operations.AuthenticateByPin(directorPinCode), session);
            }
            catch (Exception e)
            {
                PluginContext.Log.Warn("Помилка додавання запису у журнал подій: " + e.Message);
            }
        }

        /// <summary>
        /// Writes indented JSON and leaves out null properties, which is the form stored as order
        /// external data.
        /// </summary>
        private static string SerializeStampsToString(ExciseStampsEntry exciseStampEntries)
        {
            return JsonConvert.SerializeObject(exciseStampEntries, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        /// <summary>
        /// Null or empty data returns null, which callers treat as an item without stamps.
        /// </summary>
        private static ExciseStampsEntry ExciseStampsFromString(string data)
        {
            if (string.IsNullOrEmpty(data)) return null;

            return JsonConvert.DeserializeObject<ExciseStampsEntry>(data);
        }

        /// <summary>
        /// The key is the item id as a string, the same key OnStampScan writes under.
        /// </summary>
        private static ExciseStampsEntry GetExciseStampEntryForItem(string key, IOrder order)
        {
            return ExciseStampsFromString(order.TryGetOrderExternalDataByKey(key));
        }

        private static ExciseStampsEntry DeleteExciseStampEntryForItem(string key, IOrder order)
        {
            return ExciseStampsFromString(order.TryGetOrderExternalDataByKey(key));
        }

        /// <summary>
        /// True when any external data exists under the item id, whatever its content.
        /// </summary>
        private static bool HasItemAlredyStamp(string itemId, IOrder order)
        {
            return order.TryGetOrderExternalDataByKey(itemId) != null;
        }

        /// <summary>
        /// Collects the JSON stamp entries of non-deleted items and writes each into a matching
        /// sale: the first barcode goes into CommodityCode and ContainerBarcode, and the stamps go
        /// into CommodityMark and MarkingCodes. Payments and journal events follow, then the name
        /// and comment pass runs on the same cheque.
        /// </summary>
        public static async Task ProccessExciseStumps(ChequeTask chequeTask, string fn = null)
        {
            var ourOrder = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);

            if (ourOrder != null)
            {
                var exciseStampsEntries = new List<ExciseStampsEntry>();

                foreach (var orderItem in ourOrder.Items.Where(x => !x.Deleted))
                {
                    var exciseStampEntryString = ourOrder.TryGetOrderExternalDataByKey(orderItem.Id.ToString());

                    if (exciseStampEntryString != null)
                    {
                        exciseStampsEntries.Add(ExciseStampsFromString(exciseStampEntryString));
                    }
                }

                foreach (var stamp in exciseStampsEntries)
                {
                    // Matching is tried three times, each less strict: a sale whose name contains
                    // the item name, has no mark yet and has the same guest; then without the mark
                    // condition; then by name only. Preferring unmarked sales spreads several
                    // entries of one dish over separate sales.
                    var dishSale = chequeTask.Sales.FirstOrDefault(sale => sale.Name.Contains(stamp.ItemName) && string.IsNullOrEmpty(sale.CommodityMark) && sale.GuestName == stamp.GuestName);
                    if(dishSale == null)
                        dishSale = chequeTask.Sales.FirstOrDefault(sale => sale.Name.Contains(stamp.ItemName) && sale.GuestName == stamp.GuestName);
                    if (dishSale == null)
                        dishSale = chequeTask.Sales.FirstOrDefault(sale => sale.Name.Contains(stamp.ItemName));

                    if (dishSale != null)
                    {
                        PluginContext.Log.Info($"For dish {dishSale.Name} x {dishSale.Amount.Value}");

                        if (!string.IsNullOrEmpty(stamp.Barcodes?[0]))
                        {
                            dishSale.CommodityCode += stamp.Barcodes[0] + ";";
                            dishSale.UkraineChequeSaleData.ContainerBarcode = stamp.Barcodes[0];
                            PluginContext.Log.Info($"Set barcode " + stamp.Barcodes[0]);
                        }

                        // Stamps are appended with ';' after each one. Example: S1 and S2 added to
                        // an empty mark give "S1;S2;".
                        dishSale.CommodityMark += stamp.ExciseStamps.Aggregate((a, b) => a + ";" + b) + ";";
                        dishSale.UkraineChequeSaleData.MarkingCodes.AddRange(stamp.ExciseStamps);

                        PluginContext.Log.Info("Set excise mark " + dishSale.CommodityMark);

                        try
                        {
                            using (StampContext db = new StampContext())
                            {
                                  // The database write starts before the journal session and is
                                  // awaited after it; a failure in either is only logged, and the
                                  // loop goes on to the next entry.
                                  Task sqlTask = db.OnStampsPayment(stamp.ExciseStamps, chequeTask.OrderId.ToString(), chequeTask.OrderNumber.ToString(), fn);
                                  IEditSession session = PluginContext.Operations.CreateEditSession();
                                  session.CreateJournalEvent("Плагін пРРО", Severity.Info, $"Друк акцизної марки {stamp.ExciseStamps.Aggregate((a, b) => a + " " + b)} до страви {dishSale.Name} у замовленні {chequeTask.OrderNumber}", null);
                                  PluginContext.Operations.SubmitChanges(PluginContext.Operations.AuthenticateByPin(directorPinCode), session);
                                  await sqlTask;
                            }
                        }
                        catch (Exception e)
                        {
                            PluginContext.Log.Error("Excise stamp payment exception " + e.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            IEditSession session = PluginContext.Operations.CreateEditSession();

                            // An entry without a matching sale is only reported in the journal;
                            // its stamps are not put on the cheque.
                            session.CreateJournalEvent("Плагін пРРО", Severity.Info, $"Страву {stamp.ItemName} не знайдено для друку акцизної марки {stamp.ExciseStamps.Aggregate((a, b) => a + " " + b)} у замовленні {chequeTask.OrderNumber}", null);
                            PluginContext.Operations.SubmitChanges(PluginContext.Operations.AuthenticateByPin(directorPinCode), session);
                        }
                        catch (Exception e)
                        {
                            PluginContext.Log.Info("Excise stamp write event exception " + e.Message);
                        }
                    }
                }
                // Runs after the JSON pass, so a sale already marked there skips the comment
                // branch in ProccessExciseStumpsInName.
                ProccessExciseStumpsInName(chequeTask, fn);
            }
            else
            {
                PluginContext.Log.Info("TryGetOrderById return null, proccess excise marks was skipped");
            }
        }

        /// <summary>
        /// Prefers CommodityMark split on ';', then MarkingCodes, and returns null when both are
        /// empty. A trailing ';' leaves an empty last element: "S1;S2;" gives S1, S2 and "".
        /// </summary>
        public static List<string> GetStampsFromSaleItem(ChequeSale sale)
        {
            if (!string.IsNullOrEmpty(sale.CommodityMark))
            {
                return new List<string>(sale.CommodityMark.Split(";".ToCharArray()));
            }
            else if (sale.UkraineChequeSaleData.MarkingCodes != null && sale.UkraineChequeSaleData.MarkingCodes.Count() > 0)
            {
                return sale.UkraineChequeSaleData.MarkingCodes;
            }
            else return null;
        }

        /// <summary>
        /// Same order of preference as GetStampsFromSaleItem, using CommodityCode and then
        /// ContainerBarcode.
        /// </summary>
        public static List<string> GetBaarcodeFromItemSale(ChequeSale sale)
        {
            if (!string.IsNullOrEmpty(sale.CommodityCode))
            {
                return new List<string>(sale.CommodityCode.Split(";".ToCharArray()));
            }
            else if (sale.UkraineChequeSaleData.ContainerBarcode != null && !string.IsNullOrEmpty(sale.UkraineChequeSaleData.ContainerBarcode))
            {
                return new List<string>() { sale.UkraineChequeSaleData.ContainerBarcode };
            }
            else return null;
        }

        /// <summary>
        /// Adds one line per non-deleted product item for its JSON entry and another for a stamp
        /// tag in its custom name, so an item holding both appears twice; returns a fixed
        /// placeholder line when nothing is found.
        /// </summary>
        public static string GetItemsExciseStampsDescriptionInOrder(IOrder order)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var orderItem in order.Items)
            {
                if (!orderItem.Deleted && orderItem is IOrderProductItem)
                {
                    IOrderProductItem productItem = (IOrderProductItem)orderItem;
                    ExciseStampsEntry entry = GetExciseStampEntryForItem(orderItem.Id.ToString(), order);
                    if (entry != null)
                    {
                        sb.AppendLine(productItem.Product.Name + " - " + string.Join(" ", entry.ExciseStamps));
                    }

                    string productCustomName = productItem.ProductCustomName;
                    if (!string.IsNullOrEmpty(productCustomName))
                    {
                        if (productCustomName.Contains(exciseStampPrefix))
                        {
                            sb.AppendLine(productItem.Product.Name + " - " + string.Join(" ", productCustomName.Substring(productCustomName.IndexOf(exciseStampPrefix) + exciseStampPrefix.Length)));
                        }
                    }
                }
            }
            if (sb.Length == 0) sb.AppendLine("Акцизні марки відсутні у замовленні");

            return sb.ToString();
        }

        /// <summary>
        /// Lets the user pick an item and removes its stamps: a tagged custom name is reset by
        /// re-creating the item, and a JSON entry is deleted from the order's external data. The
        /// chooser lists every item, deleted ones included, so the chosen index points straight
        /// into order.Items.
        /// </summary>
        public static void ClearExciseStampsToItem(IOrder order, IOperationService os, IViewManager vm)
        {
            var allDishes = order.Items;

            int countDishes = 1;
            // countDishes numbers the entries from 1; items without a JSON entry show nothing
            // after the dash because of the null-conditional.
            var dishList = allDishes.Select(orderItem => $"{countDishes++} {((IOrderProductItem)orderItem).Product.Name} x {((IOrderProductItem)orderItem).Amount} - {GetExciseStampEntryForItem(orderItem.Id.ToString(), order)?.ExciseStamps.Aggregate((a, b) => a + ", " + b)}").ToList();
            int cutIndex = vm.ShowChooserPopup("Оберіть страву для очистки акцизної марки:", dishList);

            if (cutIndex != -1)
            {
                IOrderProductItem editedItem = (IOrderProductItem)order.Items[cutIndex];
                ExciseStampsEntry dishExciseEntry = GetExciseStampEntryForItem(editedItem.Id.ToString(), order);

                if (editedItem.ProductCustomName != null && editedItem.ProductCustomName.Contains(exciseStampPrefix))
                {
                    SetDefaultDishCustomName(os, vm, order, editedItem);
                }

                // Only items with a JSON entry go on to deletion and a journal event; a name-only
                // stamp ends here after its reset.
                if (dishExciseEntry == null)
                {
                    return;
                }
                // The key is the original item's id, which is unchanged even when
                // SetDefaultDishCustomName has just replaced the item.
                os.DeleteOrderExternalData(editedItem.Id.ToString(), order, os.AuthenticateByPin(directorPinCode));
                AddEventToJournal(dishExciseEntry.ExciseStamps[0], order.Number, editedItem.Product.Name, "Видалення акцизної марки");
            }
        }

        /// <summary>
        /// Finds stamps carried in cheque sale names or comments, moves them into CommodityMark,
        /// records their payment and journals them. Sales without either are left as they are.
        /// </summary>
        public static void ProccessExciseStumpsInName(ChequeTask chequeTask, string fn = null)
        {
            for (int i = 0; i < chequeTask.Sales.Count(); i++)
            {
                bool isNameStamp = chequeTask.Sales[i].Name.IsExciseStamp();
                // `&` binds tighter than `||`, so a sale qualifies when its name holds the prefix
                // and passes IsExciseStamp, or when its comment passes IsExciseStamp.
                if (chequeTask.Sales[i].Name.Contains(exciseStampPrefix) & isNameStamp || chequeTask.Sales[i].Comment.IsExciseStamp())
                {
                    PluginContext.Log.Info($"For dish {chequeTask.Sales[i].Name} x {chequeTask.Sales[i].Amount}");
                    if (isNameStamp)
                    {
                        // Only the parts after the prefix that pass IsExciseStamp are kept.
                        // Example: " АКЦЗМ: S1, S2" yields S1 and S2, joined as "S1;S2".
                        var stamps = chequeTask.Sales[i].Name.Substring(chequeTask.Sales[i].Name.IndexOf(exciseStampPrefix) + exciseStampPrefix.Length)
                            .Split(exciseStampSeperator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Where(s => s.IsExciseStamp());
                        var stamp = string.Join(";", stamps);
                        chequeTask.Sales[i].CommodityMark += stamp + ";";
                        // Restores the catalog product name, so the sale no longer carries the
                        // stamp tag in its name.
                        chequeTask.Sales[i].Name = PluginContext.Operations.GetProductById(chequeTask.Sales[i].ProductId).Name;
                        PluginContext.Log.Info("Set excise mark(s) " + stamp + ", return name: " + chequeTask.Sales[i].Name);
                        using (StampContext db = new StampContext())
                        {
                            // Records every ';'-separated part of CommodityMark, including marks
                            // set earlier by the JSON pass, and waits for the write to finish.
                            db.OnStampsPayment(chequeTask.Sales[i].CommodityMark.Split(";".ToCharArray()), chequeTask.OrderId.ToString(), chequeTask.OrderNumber.ToString(), fn).Wait();
                        }
                        IEditSession session = PluginContext.Operations.CreateEditSession();
                        session.CreateJournalEvent("Плагін пРРО", Severity.Info, $"Друк акцизної марки {stamp} до страви {chequeTask.Sales[i].Name} у замовленні {chequeTask.OrderNumber}", null);
                        PluginContext.Operations.SubmitChanges(PluginContext.Operations.AuthenticateByPin(directorPinCode), session);
                    }
                    // The comment stamp is used only when no mark has been set yet, so it never
                    // adds to marks from the name or the JSON pass.
                    if (string.IsNullOrEmpty(chequeTask.Sales[i].CommodityMark) && chequeTask.Sales[i].Comment.IsExciseStamp())
                    {
                        string mark = chequeTask.Sales[i].Comment.FindExciseStamp();
                        using (StampContext db = new StampContext())
                        {
                            db.OnStampPayment(mark, chequeTask.OrderId.ToString(), chequeTask.OrderNumber.ToString(), fn).Wait();
                        }
                        chequeTask.Sales[i].CommodityMark += mark + ";";
                        PluginContext.Log.Info("Set excise mark from comment " + mark + ", for: " + chequeTask.Sales[i].Name);
                    }

                }
            }
        }

        /// <summary>
        /// Re-creates the item under its plain catalog name, following the same delete, re-add and
        /// reprint steps as OnStampScanAndAddInDishName. Errors are caught and shown in a popup, so
        /// the caller carries on to its external-data step.
        /// </summary>
        private static void SetDefaultDishCustomName(IOperationService os, IViewManager vm, IOrder order, IOrderProductItem editedItem)
        {
            try
            {
                IEditSession session = os.CreateEditSession();
                var removalTypes = os.GetActiveRemovalTypes();

                bool needSpecialPrinting = false;
                int newOrderProductItemsCount = 0;
                if (editedItem.Status != OrderItemStatus.WaitingCooking)
                {
                    PluginContext.Log.Info($"Delete printed order item {editedItem.Id}");
                    // Removal here uses the first active type whose write-off type is None; First
                    // throws when there is none, which ends in the error popup.
                    session.DeletePrintedOrderItems("Видалення акцизної марки", WriteoffOptions.WithoutWriteoff(removalTypes.First(type => type.WriteoffType == WriteoffType.None)), order, new List<IOrderRootItem> { editedItem });
                    needSpecialPrinting = true;
                }
                else
                {
                    PluginContext.Log.Info($"Delete order item {editedItem.Id}");
                    session.DeleteOrderItem(order, editedItem);
                }

                PluginContext.Log.Info($"Add renew order item {editedItem.Id} x {editedItem.Amount} ");

                string editedItemCustomName = editedItem.Product.Name;

                if (currentFrontVersion >= versionCanAddManyCountProductWithCode)
                { 
                    var newOrderPositionItem = session.AddOrderProductItem(editedItem.Amount, editedItem.Product, os.GetOrderById(order.Id), editedItem.Guest);
                    if (needSpecialPrinting)
                    {
                        newOrderProductItemsCount++;
                        // This fixed comment marks the reprinted replacement as a technical
                        // operation for the kitchen.
                        session.ChangeOrderItemComment("### НЕ ГОТУВАТИ! видалення акцизної марки", os.GetOrderById(order.Id), newOrderPositionItem);
                    }

                    PluginContext.Log.Info("Set new order item name without excise stamp " + editedItemCustomName);
                    session.SetProductItemCustomName(editedItemCustomName, os.GetOrderById(order.Id), newOrderPositionItem);
                }
                else
                { 
                    // Same split as when adding stamps: 2.5 becomes two items of 1 and one of 0.5.
                    decimal remainder = editedItem.Amount % 1; //дробна частина
                    decimal intPart = editedItem.Amount - remainder; //ціла частина

                    for (decimal i = intPart; i > 0; i--)
                    {
                        var newOrderPositionItem = session.AddOrderProductItem(1, editedItem.Product, os.GetOrderById(order.Id), editedItem.Guest);

                        if (needSpecialPrinting)
                        {
                            newOrderProductItemsCount++;
                            session.ChangeOrderItemComment("### НЕ ГОТУВАТИ! видалення акцизної марки", os.GetOrderById(order.Id), newOrderPositionItem);
                        }

                        PluginContext.Log.Info("Add new order item without excise stamp " + editedItemCustomName + " in name");

                        session.SetProductItemCustomName(editedItemCustomName, os.GetOrderById(order.Id), newOrderPositionItem);
                    }
                    if (remainder != 0)
                    {
                        var newOrderPositionItem = session.AddOrderProductItem(remainder, editedItem.Product, os.GetOrderById(order.Id), editedItem.Guest);

                        if (needSpecialPrinting)
                        {
                            newOrderProductItemsCount++;
                            session.ChangeOrderItemComment("### НЕ ГОТУВАТИ! видалення акцизної марки", os.GetOrderById(order.Id), newOrderPositionItem);
                        }

                        PluginContext.Log.Info("Set new order item name without excise stamp " + editedItemCustomName);

                        session.SetProductItemCustomName(editedItemCustomName, os.GetOrderById(order.Id), newOrderPositionItem);
                    }

                }

                session.CreateJournalEvent("Плагін пРРО", Severity.Info, $"Видалення акцизної марки з страви {editedItem.Product.Name} у замовленні {order.Number}", null);
                // The deletion, the re-added items, their comments and names, and the journal
                // event all take effect in this one submit.
                os.SubmitChanges(os.AuthenticateByPin(directorPinCode), session);
                if (needSpecialPrinting)
                {
                    IOrder sourceOrder = os.GetOrderById(order.Id);
                    var cookingItems = sourceOrder.Items.OfType<IOrderCookingItem>();
                    // Relies on the re-added items being the last cooking items of the refetched
                    // order.
                    IOrderCookingItem[] printItems = cookingItems.Reverse().Take(newOrderProductItemsCount).ToArray();
                    os.PrintOrderItems(os.AuthenticateByPin(directorPinCode), sourceOrder, printItems);
                }
                PluginContext.Log.Info("Delete excise stamp to item " + editedItem.Product.Name);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
                PluginContext.Log.Error(ex.StackTrace);
                if (ex is ConstraintViolationException)
                    vm.ShowErrorPopup("Не можливо додати акцизну марку: " + ex.Message);
                else
                    vm.ShowErrorPopup("Помилка додавання акцизної марки " + ex.Message);
            }
        }
        #endregion

        #region Aditional

        /// <summary>
        /// Builds chooser lines such as "1 Wine" for non-deleted items, using the custom name when
        /// set; every such item is cast to IOrderProductItem, so any other item type throws here.
        /// </summary>
        private static List<string> GetListDishesNames(IReadOnlyList<IOrderRootItem> dishList)
        {
            var availableDish = from dish in dishList.ToList()
                                where !dish.Deleted
                                select dish;

            int countDishes = 1;

            return new List<string>(from y in availableDish
                                    select $"{countDishes++} " + (String.IsNullOrEmpty(((IOrderProductItem)y).ProductCustomName) ? ((IOrderProductItem)y).Product.Name : ((IOrderProductItem)y).ProductCustomName));
        }

        /// <summary>
        /// Uses the same non-deleted filter as GetListDishesNames, so the chooser's zero-based
        /// index selects the item shown at that position.
        /// </summary>
        private static IOrderProductItem GetProductByShortedIndex(IReadOnlyList<IOrderRootItem> items, int selectedCutIndex)
        {
            var availableDish = from dish in items.ToList()
                                where !dish.Deleted
                                select dish;

            return availableDish.ElementAt(selectedCutIndex) as IOrderProductItem;
        }

        /// <summary>
        /// True when any closed-order record in StampContext has this stamp as its StampId.
        /// </summary>
        private static bool ExciseStampExistInClosed(string mark)
        {
            using (StampContext db = new StampContext())
            {
                return db.ClosedInOrderMarks.FirstOrDefault(stamp => stamp.StampId == mark) != null;
            }
        }

        /// <summary>
        /// Returns true when the scan must stop. A repeated stamp stops at once when replyStampBan
        /// is true; otherwise the user is asked to confirm unless replyStampWarning is false, and a
        /// "no" stops the scan. A stamp not yet sold always returns false.
        /// </summary>
        private static bool InterruptIfRepeatStampScan(IViewManager vm, string stamp, bool? replyStampBan = null, bool? replyStampWarning = null)
        {
            var stampIsRepeated = ExciseStampExistInClosed(stamp);
            if (stampIsRepeated && replyStampBan.HasValue && replyStampBan.Value)
            {
                vm.ShowErrorPopup("Марка " + stamp + " уже продавалась! Заборонено додавати повторно");
                PluginContext.Log.Info("Stamp " + stamp + " already was sale, interrrupt");
                return true;
            }
            else if (stampIsRepeated)
            {
                // Asking is the default: only an explicit false for replyStampWarning lets a
                // repeated stamp through without a prompt.
                var ask = !replyStampWarning.HasValue || (replyStampWarning.HasValue && replyStampWarning.Value);

                if (ask && !vm.ShowYesNoPopup("Марка " + stamp + " уже продавалась!", "Ви впевнені що хочете продати марку " + stamp + " повторно?"))
                {
                    PluginContext.Log.Info("Stamp " + stamp + " already was sale, and second scan not confirm, interrrupt");
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
