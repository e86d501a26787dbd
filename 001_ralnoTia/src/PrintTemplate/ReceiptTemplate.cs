/*
 * Prints a customer receipt for an order on one configured printer, all from the constructor.
 * InitialOrder takes the printer's template from the cached template list and, if configured,
 * merges identical order lines through GroupItems and ComputeHash. It then calls PrintReceipt once
 * for the whole order or once per line, depending on the template's Separate value. PrintReceipt
 * works out the copy count from order-type settings and the template, then renders each format
 * record through the inherited SetFormat. InitialOrder swallows every exception raised along the
 * way, so a failed print never reaches the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PrintCore;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public class ReceiptTemplate : BaseTemplate
    {
        public readonly SettingPrinterLists printer;

        public ReceiptTemplate(OrderListModel order, SettingPrinterLists _printer)
        {
            printer = _printer;
            InitialOrder(order);
        }

        /// <summary>
        /// Initial order template receipt process
        /// </summary>
        private void InitialOrder(OrderListModel order)
        {

            try
            {
                // Getting format templates
                styleFormats = SettingListCache.SettingPrinterTemplates.Find(t => t.Id == printer.FormatId);

                try
                {
                    // A missing or non-boolean MergeReceiptItemQuantity setting throws here, and
                    // the empty catch simply skips merging.
                    var isMergeQuantity = bool.Parse(ConfigurationManager.AppSettings["MergeReceiptItemQuantity"]);
                    if (isMergeQuantity)
                    {
                        // GroupItems replaces order.Items on the same model, so the returned value
                        // does not need to be used.
                        GroupItems(order);
                    }
                }
                catch
                {
                }


                /*0:PrintReceiptAsOneForm 1:PrintOrderItemAsSeperateForm */
                if (styleFormats.Separate == 0)
                {
                    PrintReceipt(order);
                }
                if (styleFormats.Separate == 1)
                {
                    // One model is reused for every line: each pass swaps in a single-item list,
                    // while the order header, payments, change and paid amount stay shared.
                    OrderListModel separateOrderModel = new OrderListModel();
                    separateOrderModel.IsSepareteOrder = true;
                    separateOrderModel.Order = order.Order;
                    separateOrderModel.Payments = order.Payments;
                    separateOrderModel.Change = order.Change;
                    separateOrderModel.Paid = order.Paid;

                    foreach (OrderItems item in order.Items)
                    {
                        separateOrderModel.Items = new List<OrderItems>() { item };
                        PrintReceipt(separateOrderModel);
                    }

                }

            }
            catch { }
        }


        /// <summary>
        /// Lines are bucketed by their ComputeHash key, and each bucket collapses into its first
        /// item, which is changed in place to hold the summed quantity and total. For example, two
        /// identical lines of quantity 1 and total 5 become one line of quantity 2 and total 10.
        /// Add-on quantities are summed by index; equal hashes mean equal serialized add-ons, so
        /// every line in a bucket has the same add-on count.
        /// </summary>
        private OrderListModel GroupItems(OrderListModel orderModel)
        {
            // A null model or a null item list is returned unchanged.
            if (orderModel?.Items == null) return orderModel;

            // 使用自定义字典分组
            var groupDict = new Dictionary<string, List<OrderItems>>();
            foreach (var item in orderModel.Items)
            {
                string key = ComputeHash(item);
                if (!groupDict.ContainsKey(key))
                {
                    groupDict[key] = new List<OrderItems>();
                }
                groupDict[key].Add(item);
            }

            // 聚合重复项
            var finalItems = groupDict.Values.Select(group =>
            {
                var primaryItem = group.First();
                if (group.Count > 1)
                {
                    primaryItem.Quantity = group.Sum(item => item.Quantity);
                    primaryItem.Total = group.Sum(item => item.Total);
                    for (int i = 0; i < primaryItem.Additionals.Count; i++)
                    {
                        var additional = primaryItem.Additionals[i];
                        additional.Quantity = group.Sum(g => g.Additionals[i].Quantity);
                    }
                }
                return primaryItem;
            }).ToList();

            orderModel.Items = finalItems;
            return orderModel;
        }

        /// <summary>
        /// 计算产品唯一标识的哈希值
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static string ComputeHash(OrderItems item)
        {
            // Add-ons are serialized without Id, ParentId, CreatedAt and UpdatedAt, so the same
            // add-on on different lines gives the same text.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CustomContractResolver(),
                Formatting = Formatting.Indented
            };

            // Only these fields feed the hash, so lines that differ just in quantity or total
            // still fall into one group.
            var original = new OrderItemsComparison
            {
                ItemId = item.ItemId,
                ItemName = item.ItemName,
                ItemType = item.ItemType,
                OrderId = item.OrderId,
                Price = item.Price,
                Additionals = JsonConvert.SerializeObject(item.Additionals, settings),
            };

            string input = JsonConvert.SerializeObject(original);
            using (var sha256 = SHA256.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = sha256.ComputeHash(inputBytes);
                // The result is the 64-character lowercase hex form of the SHA-256 digest, used as
                // the grouping key.
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// What has to be printed on the receipt
        /// </summary>
        private void PrintReceipt(OrderListModel order)
        {
            // A non-positive paper size falls back to 80 and is written back to the shared printer
            // settings, so later calls see it too.
            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80;
            }
            IPrinter p = PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PaperWidth)(int)printer.PaperSize, printer.PaperHeight);
            if (ConfigurationManager.AppSettings["PrinterContentWarpFix"] != null) p.ContentWarpFix = float.Parse(ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            p.SetCustomFonts(bool.Parse(ConfigurationManager.AppSettings["customFont"]));
            // Getting copies
            var copies = 0;
            // Order types 1 to 5 each add their matching count setting. A missing setting or a
            // non-numeric value throws, and the empty catch leaves copies as counted so far.
            try
            {
                if (order.Order.OrderType == 1)
                {
                    copies = copies + int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "dineInCount".ToLower()).Value);
                }
                if (order.Order.OrderType == 2)
                {
                    copies = copies + int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "toGoCount".ToLower()).Value);

                }
                if (order.Order.OrderType == 3)
                {
                    copies = copies + int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "pickUpCount".ToLower()).Value);

                }
                if (order.Order.OrderType == 4)
                {
                    copies = copies + int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "deliveryCount".ToLower()).Value);

                }
                if (order.Order.OrderType == 5)
                {
                    copies = copies + int.Parse(SettingListCache.SettingConfigOptions.Find(o => o.Title.ToLower() == "walkInCount".ToLower()).Value);

                }
            }
            catch { }

            // A template copy count of 1 or less adds nothing. For example, dine-in with
            // dineInCount 2 and template Copies 3 gives 5.
            if (styleFormats.Copies > 1)
            {
                copies = copies + styleFormats.Copies;
            }
            // A positive Print value overrides the count above and forces exactly one copy.
            if (order.Order.Print > 0)
            {
                copies = 1;
            }


            // Copying If required
            if (copies > 1) p.Copies((short)copies);

            if (order.PaymentType != 1 && copies == 0) copies = 1; // Staff orders
            // A zero count releases the printer without rendering anything.
            if (copies == 0)
            {
                p.Dispose();
            }
            else
            {
                // The template Language field is a comma-separated list of integers passed to
                // every SetFormat call; an empty or non-numeric entry throws.
                var langauages = styleFormats.Language.Split(',').Select(int.Parse).ToArray();
                // Getting all formats and display order in their order
                foreach (var record in styleFormats.Formats)
                {
                    SetFormat(p, record, order, langauages);
                }
                p.Finish();
            }
        }



    }
}
