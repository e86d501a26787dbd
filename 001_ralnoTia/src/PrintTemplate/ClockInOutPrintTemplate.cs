/*
 * Builds and prints a time clock report on a receipt printer, and the printing starts as soon as
 * the object is constructed. The constructor looks up the operator's name in OperatorCache, stores
 * the printer settings, then calls InitialOrder, which runs PrintReceipt and discards any
 * exception. PrintReceipt reads optional app settings, prints a header, and then prints a section
 * for each user. Each user section lists that user's complete clock entries day by day, gives a
 * subtotal for each day, and ends with the user's totals.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using PrinterCore;
using PrinterCore.Printer.Models;
using ralnoTia.Entity.User;
using ralnoTia.GlobalCache;
using ralnoTia.Models.Report;

namespace ralnoTia.PrintTemplate
{
    public class ClockInOutPrintTemplate:BaseTemplate
    {
        /// <summary>
        /// PrintReceipt writes back to this shared settings object: a PaperSize of zero or less is
        /// replaced with 80.
        /// </summary>
        public  readonly Entity. Setting. SettingPrinterLists printer;
        /// <summary>
        /// Both fields stay null unless the cache holds an operator whose Id matches. A null
        /// operators value hides the Operator header line and the signature line.
        /// </summary>
        private readonly string operators=null;
        private readonly uint? operatorId = null;
        public ClockInOutPrintTemplate(ReportClockInOutModel clockList, Entity. Setting. SettingPrinterLists _printer,uint? operatorId=null)
        {
            var userInfo = OperatorCache.Operator.Find(o => o.Id == operatorId);
            if (userInfo != null)
            {
                this.operatorId = operatorId;
                this.operators = OperatorCache.Operator.Find(o => o.Id== operatorId).Name;
            }
            this.printer = _printer;
            // Constructing the template prints it, so creating a second instance prints a second
            // receipt.
            this.InitialOrder(clockList);
        }


        /// <summary>
        /// Any failure inside PrintReceipt is discarded here, so the caller gets no sign that
        /// nothing was printed. Causes include a malformed or missing config value and a printer
        /// error.
        /// </summary>
        private void InitialOrder(ReportClockInOutModel clockList)
        {
            try
            {
                this.PrintReceipt(clockList);
            }
            catch
            {
                
            }
        }


        private void PrintReceipt(ReportClockInOutModel clockList)
        {
            if (clockList == null) return;


            if (printer.PaperSize <= 0)
            {
                printer.PaperSize = 80; //如果为小于等于0，设置为80打印
            }


          
            // With regular_hours left at 0, the spread rule is disabled. spread_hours is a fixed
            // amount credited per qualifying day and is not measured from clock times.
            double regular_hours = 0;
            double spread_hours = 0;
            //添加自定义打印机PaperWidth
            var instance = PrintCore.PrinterFactory.GetPrinter(printer.PrinterName, printer.Model, (PrintCore.PaperWidth)(int)printer.PaperSize, printer.PaperHeight);
            // Each of these optional keys keeps its default when it is absent. A value that is
            // present but does not parse throws, and InitialOrder swallows that exception.
            if (System.Configuration.ConfigurationManager.AppSettings["PrinterContentWarpFix"]!=null)
                instance.ContentWarpFix = float.Parse(System.Configuration.ConfigurationManager.AppSettings["PrinterContentWarpFix"]);
            if (System.Configuration.ConfigurationManager.AppSettings["regular_hours"] != null)
                 regular_hours = double.Parse(System.Configuration.ConfigurationManager.AppSettings["regular_hours"]);
            if (System.Configuration.ConfigurationManager.AppSettings["spread_hours"] != null)
                spread_hours = double.Parse(System.Configuration.ConfigurationManager.AppSettings["spread_hours"]);
            instance.SetCustomFonts(bool.Parse(System.Configuration.ConfigurationManager.AppSettings["customFont"]));

            instance.PrintText("Time Clock Report", FontSize.title, StringAlignment.Center, 1, 0, FontStyle.Bold);
            instance.NewRow(80);

            if (this.operators != null)
            {
                instance.PrintLineNoWrap($"Operator:{this.operators}", FontSize.secondary, StringAlignment.Near, 1);
                instance.NewRow();
            }

            instance.PrintLineNoWrap($"Print Date:{DateTime.Now.ToString("MM/dd/yyyy hh:mm tt")}", FontSize.secondary, StringAlignment.Near, 1);
            instance.NewRow();
            instance.PrintLineNoWrap($"Start Date:{clockList.StartDate.ToString("MM/dd/yyyy hh:mm tt")}", FontSize.secondary, StringAlignment.Near, 1);
            instance.NewRow();
            instance.PrintLineNoWrap($"End Date:{clockList.EndDate.ToString("MM/dd/yyyy hh:mm tt")}", FontSize.secondary, StringAlignment.Near, 1);
            instance.NewRow();
            instance.PrintDoubleLine(FontSize.secondary);
            instance.NewRow();

            //明细标题
            instance.PrintLineNoWrap($"Date", FontSize.third, StringAlignment.Near, 1);
            // The offsets 0.45 and 0.75 place the ClockIn and ClockOut columns. The entry rows
            // below use the same offsets so the columns line up.
            instance.PrintLineNoWrap($"ClockIn", FontSize.third, StringAlignment.Near, 1, 0.45f);
            instance.PrintLineNoWrap($"ClockOut", FontSize.third, StringAlignment.Near, 1, 0.75f);
            instance.NewRow();
            instance.PrintDoubleLine(FontSize.secondary);
            instance.NewRow();
            // Days counts calendar days between the two dates, so a range from 1st 18:00 to 3rd
            // 09:00 gives 2 and the loop below lists the 1st to the 3rd, each carrying the start
            // time of day; matching is by Date only, so that time does not filter entries.
            var totalDays = clockList.EndDate.Date.Subtract(clockList.StartDate.Date).Days;
            List<DateTime> dates = new List<DateTime>();
            for (int i = 0; i <= totalDays; i++)
            {
                dates.Add(clockList.StartDate.AddDays(i));
            }

            // A user with no entry that has both a clock-in and a clock-out is skipped entirely,
            // including the name line and the totals.
            foreach (var user in clockList.UserLists)
            {
                double totalWorkHour = 0;
                double WorkHour1 = 0;
                // cll is used only to test whether the user has anything to print. The per-day
                // query below filters the list again.
                var cll = clockList.ClockInOutList.Where(u => u.OperatorId == user.Id).Where(u => u.ClockOut.HasValue&& u.ClockIn != null).ToList();
                if (!cll.Any()) continue;
                
                instance.PrintTextNoWrap($"{user.Name}", FontSize.secondary, StringAlignment.Near, 1);
                instance.NewRow();
                foreach (var date in dates)
                {
                    //增加一个总的下标，单项和总工时
                    double WorkHour = 0;
                    double totalTime = 0;
                    // Each entry is assigned to the day of its ClockIn, so a shift that crosses
                    // midnight counts entirely on its start day. Ordering by Id descending makes
                    // First the highest Id and Last the lowest.
                    var dt = clockList.ClockInOutList.Where(u => u.OperatorId == user.Id).Where(u => u.ClockOut.HasValue&& u.ClockIn != null).Where(u => u.ClockIn.Date == date.Date).ToList().OrderByDescending(u => u.Id);//当天但时间点，默认是按照id排列
                    if (!dt.Any()) continue;
                    //产生当天下标
                    foreach (var kv in dt)
                    {
                        if (kv.ClockIn == null || !kv.ClockOut.HasValue) continue;
                        var t = kv.ClockOut.Value.Subtract(kv.ClockIn);
                        // Work Hours is the sum of the individual entry durations, so any gaps
                        // between entries are not counted.
                        totalTime += t.TotalHours;
                        
                        instance.PrintTextNoWrap($"{kv.ClockIn.ToString("MM/dd/yyyy")}", FontSize.third, StringAlignment.Near, 1);
                        instance.PrintTextNoWrap($"{kv.ClockIn.ToString("hh:mm tt")}", FontSize.third, StringAlignment.Near, 1, 0.45f);
                        instance.PrintTextNoWrap($"{kv.ClockOut.Value.ToString("hh:mm tt")}", FontSize.third, StringAlignment.Near, 1, 0.75f);
                        instance.NewRow();
                    }

                    instance.PrintTextNoWrap($"---------------------------------------------", FontSize.third, StringAlignment.Far, 1);
                    instance.NewRow();

                    // Hour In runs from the clock-out of the highest-Id entry to the clock-in of
                    // the lowest-Id entry. It matches the day's real span only when Ids rise with
                    // time. Example: Id 5 runs 09:00–12:00 and Id 6 runs 13:00–17:00. Hour In is
                    // 17:00 − 09:00 = 8.00, while Work Hours is 3 + 4 = 7.00.
                    var t1 = dt.First().ClockOut.Value;
                    var t2 = dt.Last().ClockIn;
                    var TimeSpan = t1.Subtract(t2);
                    //产生当天下标统计
                    instance.PrintTextNoWrap($"{"Hour In"}", FontSize.third, StringAlignment.Near, 1, 0.45f);
                    instance.PrintTextNoWrap($"{TimeSpan.TotalHours.ToString("F2")}", FontSize.third, StringAlignment.Far, 1);
                    instance.NewRow();
                    instance.PrintTextNoWrap($"{"Work Hours"}", FontSize.third, StringAlignment.Near, 1, 0.45f);
                    instance.PrintTextNoWrap($"{totalTime.ToString("F2")}", FontSize.third, StringAlignment.Far, 1);
                    instance.NewRow();
                    // Suppose regular_hours is 8 and spread_hours is 1. A day with 8.50 work hours
                    // prints "Spread Hours 1 Hour" and adds 1 to the user's spread total. A day
                    // with 7.90 adds nothing.
                    if (regular_hours > 0 && totalTime >= regular_hours)
                    {
                        WorkHour = spread_hours;
                        instance.PrintTextNoWrap($"{"Spread Hours"}", FontSize.third, StringAlignment.Near, 1, 0.45f);
                        instance.PrintTextNoWrap($"{WorkHour} Hour", FontSize.third, StringAlignment.Far, 1);
                        instance.NewRow();
                    }
                    instance.PrintTextNoWrap($"=========================", FontSize.third, StringAlignment.Far, 1);
                    instance.NewRow();

                    // These accumulate across all listed days for the current user and reset when
                    // the next user starts.
                    totalWorkHour += totalTime;
                    WorkHour1 += WorkHour;
                }

                if (user != null)
                {
                    instance.PrintLineNoWrap($"Total Work Hours:{(totalWorkHour.ToString("F2")):F}", FontSize.secondary, StringAlignment.Near, 1);
                    instance.NewRow();
                    instance.PrintLineNoWrap($"Total Spread Hours:{(WorkHour1.ToString("F2")):F}", FontSize.secondary, StringAlignment.Near, 1);
                    instance.NewRow();
                    // Total Hrs is the sum of worked hours and spread credits. For example, 7.00
                    // worked plus 1 spread hour prints 8.00.
                    instance.PrintLineNoWrap($"Total Hrs:{((totalWorkHour + WorkHour1).ToString("F2")):F}", FontSize.secondary, StringAlignment.Near, 1);
                    instance.NewRow();
                    instance.PrintDottedLine(FontSize.secondary);
                    instance.NewRow();

                    // A signature line is added only when an operator was resolved in the
                    // constructor.
                    if (this.operators != null)
                    {
                        instance.NewRow();
                        instance.PrintLineNoWrap($"Signature:___________________________", FontSize.secondary, StringAlignment.Near, 1);
                        instance.NewRow();
                    }

                }
            }

            // Finish is called once, after every user section has been written.
            instance.Finish();


        }








    }
}
