// Stand-in for the Yuansfer payment gateway SDK (a paid service). Creating a mixed QR code succeeds
// with a record number "STUB" + reference and a QR URL on a loopback listener of its own, which
// answers a placeholder PNG (the gateway hosts the QR image; the POS downloads it to print). Every
// record stays unpaid: a query answers NotPaidCode, unless a test has called
// YuanpayV3Client.SetPaid(recordNo); a cancel answers success with recordStatus "closed". Nothing
// is ever paid by this code itself.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Yuansfer_SDK.request.offline;
using Yuansfer_SDK.src.config;
using Yuansfer_SDK.src.response.offline;

namespace Yuansfer_SDK.src.config
{
    public class YuanpayConfig
    {
        public string merchantNo { get; set; }
        public string storeNo { get; set; }
        public string token { get; set; }
        public string env { get; set; }
    }
}

namespace Yuansfer_SDK.src.enums
{
    public sealed class EnvironmentEnums
    {
        public static readonly EnvironmentEnums SANDBOX = new("sandbox");
        public static readonly EnvironmentEnums PRODUCT = new("product");

        private EnvironmentEnums(string value) { Value = value; }

        public string Value { get; }
    }
}

namespace Yuansfer_SDK.request.offline
{
    public abstract class YuanpayRequest { }

    public class GenerateMixedQrcodeRequest : YuanpayRequest
    {
        public string saleAmount { get; set; }
        public string currency { get; set; }
        public string settleCurrency { get; set; }
        public string needQrcode { get; set; }
        public string reference { get; set; }
        public string note { get; set; }
        public string description { get; set; }
        public string ipnUrl { get; set; }
        public string tax { get; set; }
        public string tip { get; set; }
        public string needTip { get; set; }
    }

    public class MixedQueryRequest : YuanpayRequest
    {
        public string recordNo { get; set; }
    }

    public class MixedCancelRequest : YuanpayRequest
    {
        public string recordNo { get; set; }
    }
}

namespace Yuansfer_SDK.src.response.offline
{
    public class YuanpayResponse
    {
        public string retCode { get; set; }
        public JObject result { get; set; }
    }

    public class GenerateMixedQrcodeResponse : YuanpayResponse { }

    public class MixedQueryResponse : YuanpayResponse { }

    public class MixedCancelResponse : YuanpayResponse { }
}

// Namespaces the caller imports and uses nothing from.
namespace Yuansfer_SDK.src.response.execption { internal static class Unused { } }
namespace Yuansfer_SDK.src.request.transaction { internal static class Unused { } }
namespace Yuansfer_SDK.src.request.wallet { internal static class Unused { } }
namespace Yuansfer_SDK.src.response.transaction { internal static class Unused { } }
namespace Yuansfer_SDK.src.response.wallet { internal static class Unused { } }

namespace Yuansfer_SDK.src.client
{
    public interface YuanpayClient
    {
        T execute<T>(YuanpayRequest request) where T : YuanpayResponse, new();
    }

    public class YuanpayV3Client : YuanpayClient
    {
        public const string SuccessCode = "000100";
        public const string NotPaidCode = "000020";

        private static readonly ConcurrentDictionary<string, bool> paid = new();
        private static readonly Lazy<string> imageHost = new(ServeImages);

        /// <summary>
        /// The config is ignored, and no request leaves the process. The SDK's client instead signs
        /// each call with the merchant number, store number and token and sends it to the gateway.
        /// </summary>
        public YuanpayV3Client(YuanpayConfig config) { }

        /// <summary>For tests only: from now on a query of recordNo answers paid.</summary>
        public static void SetPaid(string recordNo) => paid[recordNo] = true;

        /// <summary>Starts the loopback listener that answers every GET with a 1x1 PNG; returns its prefix.</summary>
        private static string ServeImages()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/qrcode/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg==");
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.ContentType = "image/png";
                    await context.Response.OutputStream.WriteAsync(png);
                    context.Response.Close();
                }
            });
            return prefix;
        }

        public T execute<T>(YuanpayRequest request) where T : YuanpayResponse, new()
        {
            switch (request)
            {
                case GenerateMixedQrcodeRequest create:
                    string recordNo = "STUB" + create.reference;
                    return new T
                    {
                        retCode = SuccessCode,
                        result = new JObject
                        {
                            ["qrcodeUrl"] = imageHost.Value + recordNo + ".png",
                            ["recordNo"] = recordNo,
                            ["reference"] = create.reference,
                            ["saleAmount"] = create.saleAmount ?? "",
                            ["tip"] = create.tip ?? "",
                            ["recordStatus"] = "pending",
                        },
                    };
                case MixedQueryRequest query when query.recordNo != null && paid.ContainsKey(query.recordNo):
                    return new T { retCode = SuccessCode, result = new JObject { ["recordNo"] = query.recordNo, ["recordStatus"] = "success" } };
                case MixedQueryRequest query:
                    return new T { retCode = NotPaidCode, result = new JObject { ["recordNo"] = query.recordNo, ["recordStatus"] = "pending" } };
                case MixedCancelRequest cancel:
                    return new T { retCode = SuccessCode, result = new JObject { ["recordNo"] = cancel.recordNo, ["recordStatus"] = "closed" } };
                default:
                    throw new NotSupportedException(request?.GetType().Name + " is not served by the stand-in");
            }
        }
    }
}
