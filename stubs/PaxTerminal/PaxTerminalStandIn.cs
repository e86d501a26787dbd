// Stand-in for the PAX card terminal: the device that the Payment library reaches through PAX's POSLink
// SDK at Ip:Port over CommunicationType. No card is read here. Every transaction is declined unless a
// test has called PaxTerminalStandIn.ApproveNext first. Each answer echoes what was asked: trans type,
// EDC type, amounts in cents and the ECR reference number. Approved transactions are kept by reference
// number, so a return or tip adjust that names one (OrigRefNum) finds its amount. A report finds a
// transaction by its ECR reference number. Batch close always succeeds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PaxTerminal
{
    /// <summary>Where the terminal is reached (POSLink's communication settings).</summary>
    public class PaxConnection
    {
        public string Ip { get; set; }
        public string Port { get; set; }
        public string CommunicationType { get; set; }
        public string TimeOut { get; set; }
        public override string ToString() => $"{CommunicationType} {Ip}:{Port}";
    }

    /// <summary>One transaction: the request (amounts in cents) and the terminal's answer.</summary>
    public class PaxTransaction
    {
        public string TransType { get; set; }
        public string EdcType { get; set; }
        public string Amount { get; set; }
        public string TipAmt { get; set; }
        public string ECRRefNum { get; set; }
        public string OrigRefNum { get; set; }
        public string ExtData { get; set; }
        public string Terminal { get; set; }
        /// <summary>"000000" approved, "000100" declined.</summary>
        public string ResultCode { get; set; }
        public string ResultTxt { get; set; }
        public string AuthCode { get; set; }
        public string RefNum { get; set; }
        public string CardType { get; set; }
        public string BogusAccountNum { get; set; }
        public string RequestedAmount { get; set; }
        public string ApprovedAmount { get; set; }
        /// <summary>XML extras of the answer: the echo and TipAmount.</summary>
        public string ExtDataOut { get; set; }
        /// <summary>Signature points ("x,y^...^~") when a signature was asked for (&lt;GetSign&gt;1) and given.</summary>
        public string SigData { get; set; }
    }

    public class PaxBatchResult
    {
        public string ResultCode { get; set; }
        public string ResultTxt { get; set; }
        public int CreditCount { get; set; }
        public string CreditAmount { get; set; }
    }

    public class PaxTerminalInfo
    {
        public string SerialNumber { get; set; }
        public string ModelName { get; set; }
        public string Terminal { get; set; }
    }

    public static class PaxTerminalStandIn
    {
        public const string Approved = "000000";
        private static readonly object gate = new object();
        private static readonly List<PaxTransaction> log = new List<PaxTransaction>();
        private static int approvals, refNum, batchStart;

        /// <summary>The merchant id the terminal reports; null: it reports none.</summary>
        public static string Mid { get; set; }

        /// <summary>For tests: approve the next <paramref name="count"/> transactions.</summary>
        public static void ApproveNext(int count = 1) { lock (gate) approvals += count; }

        /// <summary>For tests: forget transactions, approvals and the MID.</summary>
        public static void Reset() { lock (gate) { log.Clear(); approvals = batchStart = 0; Mid = null; } }

        /// <summary>Every transaction so far, oldest first.</summary>
        public static List<PaxTransaction> Transactions { get { lock (gate) return log.ToList(); } }

        public static PaxTerminalInfo Initialize(PaxConnection terminal) =>
            new PaxTerminalInfo { SerialNumber = "STANDIN00001", ModelName = "PAX terminal stand-in", Terminal = terminal.ToString() };

        /// <summary>Runs SALE, RETURN or TIPADJUST. A RETURN without an amount returns the original's approved amount;
        /// a TIPADJUST's amount is the new tip on top of the original's base amount.</summary>
        public static PaxTransaction DoTransaction(PaxConnection terminal, PaxTransaction request)
        {
            lock (gate)
            {
                long amount = Cents(request.Amount), tip = Cents(request.TipAmt);
                PaxTransaction orig = string.IsNullOrEmpty(request.OrigRefNum) ? null
                    : log.LastOrDefault(t => t.RefNum == request.OrigRefNum && t.ResultCode == Approved);
                string type = (request.TransType ?? "").ToUpperInvariant();
                if (type == "TIPADJUST" && orig != null) { tip = amount; amount = Cents(orig.Amount); }
                else if (type == "RETURN" && orig != null && string.IsNullOrEmpty(request.Amount)) amount = Cents(orig.ApprovedAmount);
                bool ok = approvals > 0;
                if (ok) approvals--;
                var t = new PaxTransaction
                {
                    TransType = request.TransType, EdcType = request.EdcType, Amount = amount.ToString(), TipAmt = tip.ToString(),
                    ECRRefNum = request.ECRRefNum, OrigRefNum = request.OrigRefNum, ExtData = request.ExtData, Terminal = terminal.ToString(),
                    ResultCode = ok ? Approved : "000100", ResultTxt = ok ? "APPROVED" : "DECLINED",
                    AuthCode = ok ? $"A{refNum + 1:D5}" : "", RefNum = (++refNum).ToString(),
                    CardType = ok ? "VISA" : "", BogusAccountNum = ok ? "1111" : "",
                    RequestedAmount = (amount + tip).ToString(), ApprovedAmount = ok ? (amount + tip).ToString() : "0",
                    ExtDataOut = $"<TransType>{request.TransType}</TransType><ECRRefNum>{request.ECRRefNum}</ECRRefNum><TipAmount>{tip}</TipAmount>",
                    SigData = ok && (request.ExtData ?? "").Contains("<GetSign>1</GetSign>") ? "10,40^60,10^110,40^160,10^~" : null,
                };
                log.Add(t);
                return t;
            }
        }

        /// <summary>The last transaction with this ECR reference number, or null.</summary>
        public static PaxTransaction Report(PaxConnection terminal, string ecrRefNum)
        {
            lock (gate) return log.LastOrDefault(t => t.ECRRefNum == ecrRefNum);
        }

        /// <summary>Settles the approved sales since the last close.</summary>
        public static PaxBatchResult CloseBatch(PaxConnection terminal)
        {
            lock (gate)
            {
                var sales = log.Skip(batchStart).Where(t => t.ResultCode == Approved && t.TransType?.ToUpperInvariant() == "SALE").ToList();
                batchStart = log.Count;
                return new PaxBatchResult { ResultCode = Approved, ResultTxt = "OK", CreditCount = sales.Count, CreditAmount = sales.Sum(t => Cents(t.ApprovedAmount)).ToString() };
            }
        }

        private static long Cents(string s) => long.TryParse(s, out long v) ? v : 0;
    }
}
