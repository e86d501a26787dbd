/*
 * Newtonsoft.Json contract resolver that serializes a type like the default resolver but drops any
 * property named Id, ParentId, CreatedAt or UpdatedAt.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralnoTia.PrintTemplate
{
    public class CustomContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization);
            // Matching is on the serialized JSON name, exact and case-sensitive, so a renamed or
            // differently cased property is kept.
            properties = properties.Where(p => p.PropertyName != "Id"
                                            && p.PropertyName != "ParentId"
                                            && p.PropertyName != "CreatedAt"
                                            && p.PropertyName != "UpdatedAt").ToList();
            return properties;
        }
    }
}
