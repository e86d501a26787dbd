/*
 * Serves the void-notes table over HTTP with list, fetch-by-id, create, update and delete
 * handlers, all registered on one route path. Create, update and delete write through the FreeSql
 * ORM. When the first cloud settings row has sync enabled, they also queue the record with a sync
 * service that the constructor builds once and all of them share. After writing, they call
 * InitCacheList.InitSetting. Each handler passes its output to GZipResponse, and any exception
 * becomes a 400 response whose body is the exception message.
 */
using FreeSql;
using Newtonsoft.Json;
using static SimpleHTTP.Common.HttpMethods;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Sync;
using ralnoTia.Entity.SystemSetting;
using ralnoTia.Sync.Clients;
using ralnoTia.Sync.Interfaces;
using ralnoTia.Sync.Repositories;
using ralnoTia.Sync.Services;

namespace ralnoTia.Routes.V1.SystemSetting
{
	public class VoidNotes : BaseRoute
	{
		private string route;
		/// <summary>
		/// Built once per route object and shared by the POST, PUT and DELETE handlers.
		/// </summary>
		private readonly SystemVoidNotesSyncService _syncService;

		public VoidNotes()
		{
			// The list, create and delete-by-id handlers all hang off this one base path.
			route = GetRoutePath(this);

			var repository = new SyncRepository();
			// The cloud client is created with two null arguments and, together with the
			// repository, feeds the sync service.
			var cloudClient = new SystemEntityCloudClient<Entity.SystemSetting.SystemVoidNotes>(null, null);
			_syncService = new SystemVoidNotesSyncService(repository, cloudClient);

			Route.Add(route, (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
			{
				try
				{
					// Reads every row with no filter or paging, so the response grows with the
					// table.
					List<Entity.SystemSetting.SystemVoidNotes> myEntity = MySqlORM.DB.Select<Entity.SystemSetting.SystemVoidNotes>().ToList();
					string myData = SerializeData(myEntity);
					myResponse.WithContentType("application/json")
						.WithCORS()
						.WithCode(HttpStatusCode.OK);
					GZipResponse(myData, myRequest, myResponse);
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json")
						.WithCORS()
						.WithCode(HttpStatusCode.BadRequest);
					GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, Method.GET.ToString());

			Route.Add(route + "/{id}", (HttpListenerRequest myRequest, HttpListenerResponse myResponse, Dictionary<string, string> data) =>
			{
				try
				{
					// ulong.Parse throws on a missing or non-numeric id, which the catch turns
					// into a 400. ToOne gives null when no row matches, and that null is
					// serialized as the body.
					Entity.SystemSetting.SystemVoidNotes myEntity = MySqlORM.DB.Select<Entity.SystemSetting.SystemVoidNotes>()
						.Where(ul => ul.Id == ulong.Parse(data["id"])).ToOne();
					string myData = SerializeData(myEntity);
					myResponse.WithCORS()
						.WithCode(HttpStatusCode.OK);
					GZipResponse(myData, myRequest, myResponse);
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json")
						.WithCORS()
						.WithCode(HttpStatusCode.BadRequest);
					GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, Method.GET.ToString());

			Route.Add(route, async (myRequest, myResponse, data) =>
			{
				try
				{
					using (Stream body = myRequest.InputStream)
					using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
					{
						string stringJSON = reader.ReadToEnd();
						Entity.SystemSetting.SystemVoidNotes items = JsonConvert.DeserializeObject<Entity.SystemSetting.SystemVoidNotes>(stringJSON);
						// InsertOrUpdate inserts when no row has the key and updates otherwise;
						// the entity it returns is both queued and sent back.
						Entity.SystemSetting.SystemVoidNotes myEntity = MySqlORM.DB.GetGuidRepository<Entity.SystemSetting.SystemVoidNotes>().InsertOrUpdate(items);
						
						// The sync flag is read on each request from the first settings row; with
						// no row or a false flag, queueing is skipped but the save stands.
						var cloudSettings = MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();
						if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
						{
							// Awaited inside the try, so a queueing error yields a 400 even though
							// the row was already written.
							await _syncService.QueueForSync(myEntity, SyncOperation.Create);
						}

						InitCacheList.InitSetting();
						string json = SerializeData(myEntity);
						myResponse.WithContentType("application/json")
							.WithCORS()
							.WithCode(HttpStatusCode.OK);
						GZipResponse(json, myRequest, myResponse);
					}
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json")
						.WithCORS()
						.WithCode(HttpStatusCode.BadRequest);
					GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, Method.POST.ToString());

			Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
			{
				try
				{
					using (Stream body = myRequest.InputStream)
					using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
					{
						string stringJSON = reader.ReadToEnd();
						Entity.SystemSetting.SystemVoidNotes items = JsonConvert.DeserializeObject<Entity.SystemSetting.SystemVoidNotes>(stringJSON);

						// The stored row is found by the Id in the request body, not by the {id}
						// route value.
						var existingEntity = MySqlORM.DB.Select<Entity.SystemSetting.SystemVoidNotes>().Where(e => e.Id == items.Id).First();
						// A stored non-empty CloudId replaces whatever the body sent, so an update
						// keeps the record's link to its cloud copy.
						if (existingEntity != null && !string.IsNullOrEmpty(existingEntity.CloudId))
						{
							items.CloudId = existingEntity.CloudId;
						}

						Entity.SystemSetting.SystemVoidNotes myEntity = MySqlORM.DB.GetGuidRepository<Entity.SystemSetting.SystemVoidNotes>().InsertOrUpdate(items);

						var cloudSettings = MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();
						if (cloudSettings != null && cloudSettings.CloudSyncEnabled)
						{
							await _syncService.QueueForSync(myEntity, SyncOperation.Update);
						}

						InitCacheList.InitSetting();
						string json = SerializeData(myEntity);
						myResponse.WithContentType("application/json")
							.WithCORS()
							.WithCode(HttpStatusCode.OK);
						GZipResponse(json, myRequest, myResponse);
					}
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json")
						.WithCORS()
						.WithCode(HttpStatusCode.BadRequest);
					GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, Method.PUT.ToString());

			Route.Add(route + "/{id}", async (myRequest, myResponse, data) =>
			{
				try
				{
					using (Stream body = myRequest.InputStream)
					using (StreamReader reader = new StreamReader(body, myRequest.ContentEncoding))
					{
						// Parsed as uint here, so a value that is negative, non-numeric or above
						// uint.MaxValue throws and returns 400.
						uint id = uint.Parse(data["id"]);

						// Fetched before deletion so the full record can still be handed to the
						// sync queue; after the delete it would be gone.
						var entityToDelete = MySqlORM.DB.Select<Entity.SystemSetting.SystemVoidNotes>().Where(e => e.Id == id).First();

						var cloudSettings = MySqlORM.DB.Select<Entity.SystemSetting.SystemCloudSettings>().First();
						if (cloudSettings != null && cloudSettings.CloudSyncEnabled && entityToDelete != null)
						{
							await _syncService.QueueForSync(entityToDelete, SyncOperation.Delete);
						}

						// ExecuteAffrows returns the number of rows removed, for example 0 when no
						// row had this id, and that count is the response body.
						int myEntity = MySqlORM.DB.Delete<Entity.SystemSetting.SystemVoidNotes>().Where(e => e.Id == id).ExecuteAffrows();
						string json = SerializeData(myEntity);
						// Called after the delete so the refresh runs against the table without
						// the removed row.
						InitCacheList.InitSetting();
						myResponse.WithContentType("application/json")
							.WithCORS()
							.WithCode(HttpStatusCode.OK);
						GZipResponse(json, myRequest, myResponse);
					}
				}
				catch (Exception ex)
				{
					myResponse.WithContentType("application/json")
						.WithCORS()
						.WithCode(HttpStatusCode.BadRequest);
					GZipResponse(ex.Message, myRequest, myResponse);
				}
			}, Method.DELETE.ToString());
		}
	}
}
