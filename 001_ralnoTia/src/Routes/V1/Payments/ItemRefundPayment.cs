/*
 * Handles refunds of order items over HTTP. A GET on the route plus an id lists the refund
 * summaries for that order, with their items. A POST reads one refund summary as JSON and looks up
 * the station named in the StationID header. It then either sends a RETURN to the station's
 * payment terminal or records the refund directly, saving the result through paxProcessing or
 * returnProcessing. Any exception is answered with status 400 and the exception message as the
 * body.
 */
using Newtonsoft.Json;
using Payment;
using Payment.Common.Pax;
using Payment.Enum.Pax;
using Payment.Models;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.Setting;

namespace ralnoTia.Routes.V1.Payments
{
    public class ItemRefundPayment: BaseRoute
    {

		string route;

		public ItemRefundPayment()
		{
			// Both handlers are registered on this path: the GET adds an id segment and the POST
			// uses the bare path.
			route = GetRoutePath(this);

			Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
			{
				try
				{
					// A non-numeric id makes ulong.Parse throw, which the catch turns into a 400.
					// An order without summaries gives an empty list, not an error.
					List<OrderItemRefundSummary> entity = MySqlORM.DB.Select<OrderItemRefundSummary>()
					.Where(ul => ul.OrderId == ulong.Parse(data["id"]))
					.IncludeMany(item => item.Items)
					.ToList();

					string myData = SerializeData(entity);

					myResponse.WithCORS().WithCode(HttpStatusCode.OK);
					GZipResponse(myData, myRequest, myResponse);
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
					GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, HttpMethods.Method.GET.ToString());

			Route.Add(route, (myRequest, myResponse, data) =>
			{
				try
				{
					using (System.IO.Stream body = myRequest.InputStream) // here we have data
					{
						using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
						{
							string json = reader.ReadToEnd();

							OrderItemRefundSummary entity = JsonConvert.DeserializeObject<OrderItemRefundSummary>(json);

							PaymentModel myPayment = new PaymentModel();
							TerminalConfigModel myConfig = new TerminalConfigModel();

							// The token read here is later parsed with uint.Parse as the operator
							// id, so a non-numeric token ends in a 400.
							string auth = myRequest.Headers.Get("Authorization");
							string authToken = JWT_Token.GetToken(auth);

							string stationID = myRequest.Headers.Get("StationID");

							SettingStationLists myStationProfile = null;
							SettingTerminalLists myTerminalProfile = null;

							// A missing StationID header fails before any database lookup.
							if (stationID == null)
							{
								throw new InvalidOperationException("No Station Selected!");
							}

							myStationProfile = MySqlORM.DB.Select<SettingStationLists>()
							.Where(s => s.Id == uint.Parse(stationID))
							.ToOne();


							OrderItemRefundSummary myPaymentItem = entity;

							if (myPaymentItem == null)
							{
								throw new InvalidOperationException("No Payment Item!");
							}

							PaymentResponseModel myPaymentResponse = null;
							PaymentRefundLists myPaymentRefund = null;

							// Only payment method 1 on a station whose Terminal is above zero goes
							// to the terminal. Every other case, including method 1 on a station
							// with no terminal, takes the else branch.
							if (myPaymentItem.PaymentMethod == 1 && myStationProfile.Terminal > 0)
							{
								myTerminalProfile = MySqlORM.DB.Select<SettingTerminalLists>()
								.Where(t => t.Id == myStationProfile.Terminal)
								.ToOne();

								if (myTerminalProfile.Manufacturer == null || myTerminalProfile.Manufacturer == string.Empty)
								{
									throw new InvalidOperationException("No Manufacturer Selected!");
								}

								myConfig.Ip = myTerminalProfile.Ip;
								myConfig.Port = myTerminalProfile.Port;
								// The communication type is upper-cased before it is handed to the
								// terminal config.
								myConfig.CommunicationType = myTerminalProfile.CommunicationType.ToUpper();
								myConfig.TimeOut = myTerminalProfile.TimeOut;
								myConfig.Manufacturer = myTerminalProfile.Manufacturer;

								myPayment.config = myConfig;

								myPayment.Amount = entity.Total.ToString();
								// Underscores in the enum names would become spaces. ALL and
								// RETURN contain none, so the strings sent are "ALL" and "RETURN".
								myPayment.EdcType = PaxEnums.EdcType.ALL.ToString("G").Replace('_', ' ');
								myPayment.TransType = PaxEnums.TransType.RETURN.ToString("G").Replace('_', ' ');
								myPayment.ECRRefNum = "1";

								var soTerminal = new Payment.TerminalPayment(myPayment, myConfig.Manufacturer, "");
								// If getTerminal returns null, no refund is built and the
								// serialized null result is still answered with 200.
								dynamic myTerminal = soTerminal.getTerminal("payment");

								if (myTerminal != null)
								{
									// Order, station, operator and notes are copied onto the
									// terminal's response so that paxProcessing can build the
									// refund record from that one object.
									myPaymentResponse = myTerminal.MakePayment();
									myPaymentResponse.PaymentId = entity.Id;

									myPaymentResponse.OrderId = entity.OrderId;
									myPaymentResponse.StationId = int.Parse(myRequest.Headers.Get("StationID"));
									myPaymentResponse.TerminalId = myTerminalProfile.Id;
									myPaymentResponse.OperatorId = uint.Parse(authToken);
									myPaymentResponse.Notes = entity.Notes;

									// Only the "PAX" manufacturer is handled here. Any other value
									// leaves myPaymentRefund null.
									switch (myConfig.Manufacturer)
									{
										case "PAX":
											myPaymentRefund = paxProcessing(myPaymentResponse);
											break;
									}
								}
							}
							else
							{
								// With no terminal, the requested Total is passed through
								// unchanged as the amount to record.
								myPaymentResponse = new PaymentResponseModel();
								myPaymentResponse.PaymentId = entity.Id;

								myPaymentResponse.OrderId = entity.OrderId;
								myPaymentResponse.StationId = int.Parse(myRequest.Headers.Get("StationID"));
								myPaymentResponse.OperatorId = uint.Parse(authToken);
								myPaymentResponse.Total = entity.Total;
								myPaymentResponse.Notes = entity.Notes;


								myPaymentRefund = returnProcessing(myPaymentResponse);
							}

							string myData = SerializeData(myPaymentRefund);

							myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
							GZipResponse(myData, myRequest, myResponse);
						};
					};
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
					GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, HttpMethods.Method.POST.ToString());
		}

		/// <summary>
		/// Saves a terminal refund only when ResponseCode is "1". Any other code throws with the
		/// terminal's ResponseMessage, which the POST handler sends back as a 400. The approved
		/// amount goes through PaxHelper.commaAmount before storage.
		/// </summary>
		PaymentRefundLists paxProcessing(PaymentResponseModel myEntity)
		{
			if (myEntity.ResponseCode == "1")
			{
				PaymentRefundLists refund = new PaymentRefundLists
				{
					OrderId = myEntity.OrderId,
					PaymentId = myEntity.PaymentId,
					PaymentMethod = 1,
					Station = myEntity.StationId,
					OperatorId = myEntity.OperatorId,
					ApprovedAmount = PaxHelper.commaAmount(myEntity.ResponseData.ApprovedAmount),
					Notes = myEntity.Notes,
					RefNum = myEntity.ResponseData.RefNum,
					AuthCode = myEntity.ResponseData.AuthCode,
					CardNum = myEntity.ResponseData.BogusAccountNum,
					CardType = myEntity.ResponseData.CardType
				};

				// InsertOrUpdate runs inside a database transaction, so the refund row is either
				// fully written or not written at all.
				MySqlORM.DB.Transaction(() =>
				{
					MySqlORM.DB.GetGuidRepository<PaymentRefundLists>().InsertOrUpdate(refund);
				});

				return refund;
			}
			else
			{
				throw new InvalidOperationException(myEntity.ResponseMessage);
			}
		}

		/// <summary>
		/// Records a refund with payment method 2 and the requested total, with no external
		/// approval step, so the record is saved whenever this is called.
		/// </summary>
		PaymentRefundLists returnProcessing(PaymentResponseModel myEntity)
		{
			PaymentRefundLists refund = new PaymentRefundLists
			{
				OrderId = myEntity.OrderId,
				PaymentId = myEntity.PaymentId,
				PaymentMethod = 2,
				Station = myEntity.StationId,
				OperatorId = myEntity.OperatorId,
				ApprovedAmount = myEntity.Total,
				Notes = myEntity.Notes
			};

			MySqlORM.DB.Transaction(() =>
			{
				MySqlORM.DB.GetGuidRepository<PaymentRefundLists>().InsertOrUpdate(refund);
			});

			return refund;
		}
	}
}
