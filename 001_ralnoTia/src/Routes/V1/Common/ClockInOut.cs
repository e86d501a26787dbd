/*
 * Serves clock-in and clock-out records over HTTP through four handlers: a paged, filtered GET
 * list, a POST that switches a user between clocked in and clocked out, a PUT that edits a record
 * and a DELETE by id. The user's Punch field holds the id of their open record, or 0 when there is
 * none, and POST reads and rewrites it. Each write goes to the database first. When a settings row
 * has cloud sync enabled, the write is then queued on the shared sync service. Replies are gzipped
 * JSON with CORS headers, or the exception message with status 400.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using SimpleHTTP.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Entity.User;
using ralnoTia.Models;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Services;


namespace ralnoTia.Routes.V1.Common
{
  public class ClockInOut : BaseRoute
  {
        private string route;
        /// <summary>
        /// Built once in the constructor and shared by the POST, PUT and DELETE handlers.
        /// </summary>
        private readonly ClockInOutSyncService _syncService;

    public ClockInOut()
    {
      route = GetRoutePath(this);
      var _syncRepository = new SyncRepository();
      var _clockInOutCloudClient = new ClockInOutCloudClient(null, null);
      _syncService = new ClockInOutSyncService(_syncRepository, _clockInOutCloudClient);

      // {page}/{perpage} : Filtered By Date
      SimpleHttp.Route.Add($"{route}/{{page}}/{{perpage}}/filter?{{query}}", (request, response, data) =>
      {
        try
        {
          // Drops the leading '?' and lowercases the whole query, so both keys and values reach
          // the filters in lower case. An empty query makes Remove throw, and the request ends in
          // the 400 branch.
          string rawQuery = request.Url.Query.Remove(0, 1).ToLower();// 'StartDate=2025/3/16&EndDate=2025/4/1&'
          NameValueCollection query_str = HttpUtility.ParseQueryString(rawQuery);
          var query = query_str.Cast<String>().ToDictionary(k => k, v => query_str[v]);

          // These defaults cover today from midnight to 23:59:59. They only take effect when a
          // date key arrives, because dateset gates the date filter.
          var startDate = DateTime.Now.Date;
          var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
          uint? operatorId = null;
          bool dateset = false;
          var filter = new JObject
          {
            { "Logic", "And" },
          };
          var jArray = new JArray();

          // startDate, endDate and operatorId are used here. Every other key becomes an equality
          // filter on the field of that name, and the filters are combined with And.
          foreach (var item in query)
          {
            if (item.Key.ToLower() == "startDate".ToLower())
            {
              dateset = true;
              startDate = DateTime.Parse(item.Value);
              continue;
            }
            if ((item.Key.ToLower() == "endDate".ToLower()))
            {
              dateset = true;
              // An end date with no time part parses as midnight, so it is stretched to 23:59:59
              // of that day to include the whole day. A value that carries a time is used as is.
              if (DateTime.Parse(item.Value).TimeOfDay == TimeSpan.Parse("00:00:00"))
              {
                endDate = DateTime.Parse(item.Value).AddDays(1).AddSeconds(-1);
              }
              else
              {
                endDate = DateTime.Parse(item.Value);
              }
              continue;
            }
            if ((item.Key.ToLower() == "operatorId".ToLower()))
            {
              operatorId = uint.Parse(item.Value);
              continue;
            }

            JObject json = new JObject
            {
              { "Field", item.Key },
              { "Operator", "EQ" },
              { "Value", item.Value}
            };
            jArray.Add(json);
          }

          filter.Add("Filters", jArray);

          // Round-trips the JObject through JSON to get FreeSql's DynamicFilterInfo. With no extra
          // keys, Filters is empty and the dynamic filter below is skipped.
          var obj = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter.ToString());


          // The FreeSql select builder is changed in place by Where, Page and OrderByDescending,
          // so their return values are not reassigned.
          var myEntities = MySqlORM.DB.Select<ClockInOutList>();
          if (dateset)
          {
            myEntities.Where(d => d.ClockIn.Between(startDate, endDate));
          }
          if (obj.Filters.Count > 0)
          {
            myEntities.WhereDynamicFilter(obj);
          }
          if (operatorId != null)
          {
            myEntities.Where(c => c.OperatorId == operatorId);
          }

          // Counting before paging gives the total number of matching rows, not just the size of
          // one page.
          myEntities.Count(out var count);
          // A perpage of zero or less skips paging and returns every match. Pages are 1-based, so
          // page 2 with perpage 20 returns rows 21 to 40.
          if (int.Parse(data["perpage"]) > 0)
          {
            myEntities.Page(int.Parse(data["page"]), int.Parse(data["perpage"]));
          }

          myEntities.OrderByDescending(c => c.Id);

          List<ClockInOutList> item2 = myEntities.ToList();

          var list = new ListPageModel()
          {
            List = item2,
            Count = count
          };

          string json1 = SerializeData(list);
          response.WithContentType("application/json");
          response.WithCORS();
          response.WithCode(HttpStatusCode.OK);
          GZipResponse(json1, request, response);
        }
        catch (Exception ex)
        {
          response.WithContentType("application/json");
          response.WithCORS();
          response.WithCode(HttpStatusCode.BadRequest);
          GZipResponse(ex.Message, request, response);
        }
      }, HttpMethods.Method.GET.ToString());


      // Switches the caller's state: with no open record it clocks in, and otherwise it closes the
      // open record.
      SimpleHttp.Route.Add($"{route}", async (request, response, data) =>
      {
        try
        {
          using (Stream body = request.InputStream)
          {
            using (StreamReader reader = new StreamReader(body, request.ContentEncoding))
            {
              string stringJSON;

              stringJSON = reader.ReadToEnd();

              var items = JsonConvert.DeserializeObject<ClockInOutList>(stringJSON);

              UserList user = null;

              // The user is found by barcode when the body has one, and otherwise by the user id
              // read from the Authorization token.
              if (string.IsNullOrEmpty(items.Barcode))
              {
                // No barcode given, find the user by their token.
                var authHeader = request.Headers.Get("Authorization");
                var token = JWT_Token.GetToken(authHeader);
                var userID = token;
                user = MySqlORM.DB.Select<UserList>().Where(u => (u.Id == uint.Parse(userID))).ToOne();
              }
              else
              {
                // Find the user by their barcode.
                user = MySqlORM.DB.Select<UserList>().Where(u => (u.Barcode == items.Barcode)).ToOne();
              }

              // Either lookup can miss. In that case this message is returned with status 400.
              if (user == null) throw new InvalidOperationException("User Error!");

              ClockInOutList myEntity = null;
              // Clock-in needs a body with no Id and a user with no open record. A body with an Id
              // while Punch is 0 matches neither branch, and the reply has a null ClockList.
              if ((items.Id == 0 && user.Punch== 0))
              {
                // Clock In
                if (user.PunchTime != null)
                {
                  // PunchTime is a time of day, and clocking in more than 10 minutes before it is
                  // refused. With PunchTime 09:00, a clock-in at 08:45 gives 15 and is rejected,
                  // 08:55 gives 5 and is allowed, and any time after 09:00 gives a negative value
                  // and is allowed.
                  var punchtime = user.PunchTime.Value - (DateTime.Now).TimeOfDay;
                  double tsminutes = punchtime.TotalMinutes;
                  if (tsminutes > 10) throw new InvalidOperationException("Clock In Not Allowed!");
                }

                items.ClockIn = DateTime.Now;
                items.ClockOut = null;
                myEntity = MySqlORM.DB.GetGuidRepository<ClockInOutList>().InsertOrUpdate(items);
                // Stores the new record's id in Punch, which the next POST uses to find the record
                // to close.
                MySqlORM.DB.Update<UserList>().Set(u => u.Punch, myEntity.Id).Where(u => u.Id == user.Id).ExecuteAffrows();
                
                // Queue for cloud sync if cloud sync is enabled
                var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                // Sync is queued only after the local write succeeds, and only when a settings row
                // exists with sync enabled.
                if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                {
                  await _syncService.QueueForSync(myEntity, ralnoTia.Entity.Sync.SyncOperation.Create);
                }
              }
              else if (user.Punch != 0)
              {
                // Clock Out
                items = MySqlORM.DB.Select<ClockInOutList>().Where(c => (c.Id == user.Punch)).First();
                // If Punch points to a record that no longer exists, Punch is reset to 0 before
                // failing. The user's next POST then clocks in instead of failing again.
                if (items == null)
                {
                  MySqlORM.DB.Update<UserList>().Set(u => u.Punch, 0u).Where(u => u.Id == user.Id).ExecuteAffrows();
                  throw new InvalidOperationException("Clock In Record Not Found!");
                }
                items.ClockOut = DateTime.Now;
                // Only the ClockOut column of the open record is written. Its other columns stay
                // as stored.
                MySqlORM.DB.Update<ClockInOutList>().Set(c => c.ClockOut, items.ClockOut)
                  .Where(c => c.Id == user.Punch).ExecuteAffrows();
                MySqlORM.DB.Update<UserList>().Set(u => u.Punch, 0u).Where(u => u.Id == user.Id).ExecuteAffrows();
                myEntity = items;
                
                // Queue for cloud sync if cloud sync is enabled
                var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                {
                  await _syncService.QueueForSync(myEntity, ralnoTia.Entity.Sync.SyncOperation.Update);
                }
              }

              ClockInOutModel clock = new ClockInOutModel();
              clock.ClockList = myEntity;
              clock.User = user;


              string json = SerializeData(clock);

              response.WithContentType("application/json");
              response.WithCORS();
              response.WithCode(HttpStatusCode.OK);
              GZipResponse(json, request, response);
            }
          }
        }
        catch (Exception ex)
        {
          response.WithContentType("application/json");
          response.WithCORS();
          response.WithCode(HttpStatusCode.BadRequest);
          GZipResponse(ex.Message, request, response);
        }
      }, HttpMethods.Method.POST.ToString());


      // Edits a record by its Id. A body with Id 0 writes nothing, and the reply is the serialized
      // null.
      SimpleHttp.Route.Add($"{route}", async (request, response, data) =>
      {
        try
        {
          using (Stream body = request.InputStream)
          {
            using (StreamReader reader = new StreamReader(body, request.ContentEncoding))
            {
              string stringJSON;

              stringJSON = reader.ReadToEnd();

              var items = JsonConvert.DeserializeObject<ClockInOutList>(stringJSON);

              ClockInOutList myEntity = null;
              if (items.Id != 0)
              {             
                
                // Preserve CloudId before database operation
                var existingEntity = MySqlORM.DB.Select<ClockInOutList>().Where(e => e.Id == items.Id).First();
                // When the body has no CloudId, the stored one is kept instead of being
                // overwritten with null.
                if (existingEntity != null && existingEntity.CloudId != null && items.CloudId == null)
                {
                  items.CloudId = existingEntity.CloudId; // Preserve existing CloudId
                }
                
                items.ClockIn = items.ClockIn;
                items.ClockOut = items.ClockOut;

                myEntity = MySqlORM.DB.GetGuidRepository<ClockInOutList>().InsertOrUpdate(items);
                
                // Queue for cloud sync if cloud sync is enabled
                var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
                if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
                {
                  await _syncService.QueueForSync(myEntity, ralnoTia.Entity.Sync.SyncOperation.Update);
                }
              }


              string json = SerializeData(myEntity);

              response.WithContentType("application/json");
              response.WithCORS();
              response.WithCode(HttpStatusCode.OK);
              GZipResponse(json, request, response);
            }
          }
        }
        catch (Exception ex)
        {
          response.WithContentType("application/json");
          response.WithCORS();
          response.WithCode(HttpStatusCode.BadRequest);
          GZipResponse(ex.Message, request, response);
        }
      }, HttpMethods.Method.PUT.ToString());


      SimpleHttp.Route.Add($"{route}/{{id}}", async (request, response, data) =>
      {
        try
        {
          using (Stream body = request.InputStream)
          {
            using (StreamReader reader = new StreamReader(body, request.ContentEncoding))
            {
              // The id comes from the route path. A non-numeric id makes uint.Parse throw, and the
              // request ends with 400.
              uint entityId = uint.Parse(data["id"]);

              // First, fetch the entity before deletion for sync tracking
              var entityToDelete = MySqlORM.DB.Select<ClockInOutList>().Where(c => (c.Id == entityId)).ToOne();

              // Loading the row first gives a 404 for an unknown id. It also keeps a copy of the
              // entity, which is queued as the Delete sync item after the row is gone.
              if (entityToDelete == null)
              {
                response.WithContentType("application/json");
                response.WithCORS();
                response.WithCode(HttpStatusCode.NotFound);
                GZipResponse("Entity not found", request, response);
                return;
              }

              // Delete the entity
              int affectedRows = MySqlORM.DB.Delete<ClockInOutList>().Where(c => (c.Id == entityId)).ExecuteAffrows();

              // Queue for cloud sync if cloud sync is enabled  
              var cloudSettings = MySqlORM.DB.Select<SystemCloudSettings>().First();
              if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
              {
                await _syncService.QueueForSync(entityToDelete, ralnoTia.Entity.Sync.SyncOperation.Delete);
              }

              // The reply body is the number of rows deleted.
              string json = SerializeData(affectedRows);

              response.WithContentType("application/json");
              response.WithCORS();
              response.WithCode(HttpStatusCode.OK);
              GZipResponse(json, request, response);
            }
          }
        }
        catch (Exception ex)
        {
          response.WithContentType("application/json");
          response.WithCORS();
          response.WithCode(HttpStatusCode.BadRequest);
          GZipResponse(ex.Message, request, response);
        }
      }, HttpMethods.Method.DELETE.ToString());
    }
  }
}
