/*
 * Converts the cached menu into a ChowlyMenu document and uploads it with an HTTP PUT, inside the
 * POST handler registered here. The handler walks MenuListCache.MenuGroups and maps each online
 * group to a section, each online category to a subsection, and each online item to an item with
 * its option sections. It then sends the result to ChowlyOrderSettingCache.Url with an api-key
 * header. Prices follow the "cdp" setting, and tax rates, section limits and option names are read
 * from the database while the tree is built. The JSON that was sent is echoed back with 200, and a
 * failed upload or any other exception answers 400 with its message.
 */
using FreeSql.Extensions.JsonMap;
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models.JsonObject.Chowly.Menu;
using Cuture.Http;

namespace ralnoTia.Routes.V1.Chowly
{
    public class Menu : BaseRoute
    {
        private string route;
        public Menu()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {

            }, HttpMethods.Method.Get.ToString());
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {

            }, HttpMethods.Method.Get.ToString());
            Route.Add(route, async (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var body = myRequest.InputStream) // here we have data
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                        {
                            string stringJSON = reader.ReadToEnd();
                            var chowlyMenu = new ChowlyMenu();
                            chowlyMenu.sections = new List<Section>();
                            // If no setting titled "cdp" exists (matched case-insensitively),
                            // settingConfig stays null and items are sent at their base price.
                            SettingConfigOptions settingConfig = SettingListCache.SettingConfigOptions.Find(o => o.Title != null && o.Title.ToLower() == "cdp".ToLower());

                            // foreach
                            foreach (var group in MenuListCache.MenuGroups)
                            {
                                // Only groups whose IsOnline is exactly 1 are sent. The same test
                                // filters categories and items below, so any other value, such as
                                // 0 or 2, hides the entry.
                                if (group.IsOnline != 1)
                                    continue;

                                // Stores on the group the language rows whose RefId is the group's
                                // Id and whose FormSlug is 1.
                                group.Language = CommonCache.LanguageList.Where(c => c.RefId == group.Id).Where(c => c.FormSlug == 1).ToList();
                                // The list from GetCategory is both stored on the group and walked
                                // below to build the subsections.
                                var categoryLists = GetCategory(group.Id);
                                group.CategoryLists = categoryLists;
                                var section = new Section();
                                section.title = group.Name;
                                // Ids carry a type prefix: G- for groups, C- for categories, I-
                                // for items, S- for option sections and OI- or OM- for options. A
                                // group with Id 5 becomes "G-5", so equal numeric ids from
                                // different tables give different strings.
                                section.id = $"G-{group.Id}";
                                // The group name serves as both title and subtitle.
                                section.subtitle = group.Name;
                                var subsections = new List<Subsection>();
                                // Foreach category
                                foreach (var category in categoryLists)
                                {
                                    if (category.IsOnline != 1)
                                        continue;

                                    var subsection = new Subsection();
                                    subsection.title = category.Name;
                                    subsection.id = $"C-{category.Id}";
                                    var items = new List<Item>();
                                    // A null Items list still yields a subsection, with an empty
                                    // items list.
                                    if (category.Items != null)
                                    {
                                        // foreach item
                                        foreach (var cItem in category.Items)
                                        {
                                            if (cItem.IsOnline != 1)
                                                continue;

                                            var item = new Item();
                                            item.title = cItem.Name;
                                            item.description = cItem.Description;
                                            // When the "cdp" setting's Option is exactly "true",
                                            // both prices include ExtraPrice: a Price of 10 and an
                                            // ExtraPrice of 1.5 give 11.5. Any other Option value
                                            // sends 10, and so does a missing setting. The
                                            // comparison is case-sensitive, so "True" counts as
                                            // off.
                                            item.price = item.pickup_price = settingConfig?.Option == "true" ? (cItem.Price + cItem.ExtraPrice) : cItem.Price;
                                            // Currency, the alcohol flag and the starting tax rate
                                            // of 0 are the same for every item.
                                            item.currency_code = "USD";
                                            item.is_alcohol = false;
                                            item.tax_rate = 0;
                                            item.plu = $"I-{cItem.Id}";
                                            if (!string.IsNullOrEmpty(cItem.Tax))
                                            {
                                                // Tax is the lookup condition for a SettingTaxLists
                                                // row, fetched with one query per taxed item. When
                                                // no row matches, tax_rate stays 0. A Rate that
                                                // Convert.ToDecimal cannot read throws and fails the
                                                // whole upload with 400.
                                                SettingTaxLists tax = MySqlORM.DB.Select<SettingTaxLists>(cItem.Tax).ToOne();
                                                if (tax != null)
                                                    item.tax_rate = Convert.ToDecimal(tax.Rate);
                                            }

                                            item.suspend_until = "";
                                            // An out-of-stock item is suspended for one year from
                                            // now, sent as Unix seconds in a string. Items in
                                            // stock get an empty string.
                                            if (cItem.OutOfStock == 1)
                                            {
                                                item.suspend_until = DateTimeOffset.UtcNow.AddYears(1).ToUnixTimeSeconds().ToString();
                                            }
                                            item.image_url = cItem.Icon;
                                            var customizations = new List<Customization>();
                                            // foreach section
                                            if (cItem.Sections != null)
                                            {
                                                foreach (var chowlySection in cItem.Sections)
                                                {
                                                    var customization = new Customization();
                                                    customization.id = $"S-{chowlySection.Id}";
                                                    customization.title = chowlySection.Name;

                                                    // The limits come from the MenuItemToSections row
                                                    // that matches both this item and this section,
                                                    // fetched with one query per section. Without such a
                                                    // row, min and max both stay 1.
                                                    var sectionSetting = MySqlORM.DB.Select<MenuItemToSections>()
                                                        .Where(s => s.ItemId == cItem.Id).Where(s => s.SectionId == chowlySection.Id).ToOne();
                                                    customization.max_permitted = 1;
                                                    customization.min_permitted = 1;
                                                    if (sectionSetting != null)
                                                    {
                                                        // A Max or Min that Convert.ToInt32 cannot convert
                                                        // throws and fails the whole request.
                                                        customization.max_permitted = Convert.ToInt32(sectionSetting.Max);
                                                        customization.min_permitted = Convert.ToInt32(sectionSetting.Min);
                                                    }
                                                    var optionList = new List<CustomizationOption>();

                                                    if (chowlySection.SectionItemLists != null)
                                                    {
                                                        foreach (var chowlySectionOption in chowlySection.SectionItemLists)
                                                        {
                                                            var customizationOption = new CustomizationOption();
                                                            // The plu uses the referenced item's Id, so the same
                                                            // item offered in two sections gets the same plu.
                                                            customizationOption.plu = $"OI-{chowlySectionOption.ItemId}";
                                                            // A missing menu item row leaves optionItem null and
                                                            // the option is left out. Modifiers are handled the
                                                            // same way.
                                                            var optionItem = MySqlORM.DB.Select<MenuItems>().Where(s => s.Id == chowlySectionOption.ItemId).ToOne();
                                                            if (optionItem == null)
                                                                continue;
                                                            customizationOption.title = optionItem.Name;
                                                            // Option prices come from the section's list row,
                                                            // not from the referenced item, so one item can cost
                                                            // differently in different sections. Price and
                                                            // pickup price are always equal for options.
                                                            customizationOption.price = (decimal)chowlySectionOption.Price;
                                                            customizationOption.pickup_price = (decimal)chowlySectionOption.Price;
                                                            customizationOption.suspend_until = "";
                                                            // Options carry an empty customizations list, so
                                                            // nesting stops at one level.
                                                            customizationOption.customizations = new List<Customization>();
                                                            optionList.Add(customizationOption);
                                                        }
                                                    }

                                                    if (chowlySection.SectionModifyLists != null)
                                                    {
                                                        foreach (var chowlySectionOption in chowlySection.SectionModifyLists)
                                                        {
                                                            var customizationOption = new CustomizationOption();
                                                            // Modifier options use the OM- prefix and are looked
                                                            // up in ModifyItems, so an item and a modifier with
                                                            // the same Id still get distinct plus.
                                                            customizationOption.plu = $"OM-{chowlySectionOption.ItemId}";
                                                            var optionModiy = MySqlORM.DB.Select<ModifyItems>().Where(s => s.Id == chowlySectionOption.ItemId).ToOne();
                                                            if (optionModiy == null)
                                                                continue;
                                                            customizationOption.title = optionModiy.Name;
                                                            customizationOption.price = (decimal)chowlySectionOption.Price;
                                                            customizationOption.pickup_price = (decimal)chowlySectionOption.Price;
                                                            customizationOption.suspend_until = "";
                                                            customizationOption.customizations = new List<Customization>();
                                                            optionList.Add(customizationOption);
                                                        }
                                                    }
                                                    // Item options come first in the combined list,
                                                    // followed by modifier options. A section whose
                                                    // options all fail lookup is still sent, with an
                                                    // empty list.
                                                    customization.customization_options = optionList;
                                                    customizations.Add(customization);

                                                }
                                            }
                                            item.customizations = customizations;
                                            items.Add(item);
                                        }
                                    }

                                    subsection.items = items;
                                    subsections.Add(subsection);
                                }
                                section.subsections = subsections;
                                // Availability is stored as JSON text. When it is null or empty,
                                // the section gets no service_availability, and malformed JSON
                                // throws and fails the request.
                                if (!string.IsNullOrEmpty(group.Availability))
                                    section.service_availability = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ServiceAvailability>>(group.Availability);
                                chowlyMenu.sections.Add(section);
                            }

                            // The serialized menu is both the PUT body and, on success, the reply
                            // to the caller.
                            var json = SerializeData(chowlyMenu);
                            // The target URL and the api-key are read from ChowlyOrderSettingCache
                            // on each request.
                            var request = ChowlyOrderSettingCache.Url.CreateHttpRequest();
                            request.Method = System.Net.Http.HttpMethod.Put;
                            request.Headers.Add("api-key", ChowlyOrderSettingCache.ApiKey);
                            request.WithJsonContent(json);
                            var response = await request.TryGetAsStringAsync();
                            // Any status outside 200–299 becomes "Upload Failed", which the catch
                            // below answers with 400.
                            if (!response.ResponseMessage.IsSuccessStatusCode)
                                throw new InvalidOperationException("Upload Failed");

                            myResponse.WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);

                            base.GZipResponse(json, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from building, serializing or uploading all end here with 400 and the
                    // message, and nothing is retried.
                    myResponse.WithContentType("application/json")
                          .WithCORS()
                          .WithCode(HttpStatusCode.BadRequest);

                    base.GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.Post.ToString());

            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
            }, HttpMethods.Method.Delete.ToString());
        }
    }
}
