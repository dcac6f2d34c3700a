// Stand-in for a Dynamics CRM organization (a host that is not rebuilt here): its records in memory, loaded
// from an XML file (organization.xml shows the form) or added by a test. It does the work of the calls the
// code makes: RetrieveMultiple of a QueryExpression (Equal conditions, orders) or of fetch XML (only the
// fetch element's page and count and the entity's name are read; filters, orders, attributes and
// link-entities are not evaluated, and records come back with all their stored attributes and no formatted
// values), the Merge request, and the Web API's GET of an entity set and PATCH of one record.
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Xml.Linq;

namespace TelriNia.Xrm.OrganizationService
{
    public class Organization
    {
        private const string WebApi = "/api/data/v8.0/";
        private readonly List<Entity> _records = new List<Entity>();

        static Organization()
        {
            Current = new Organization();
        }

        /// <summary>The organization that every service and request of the page reaches.</summary>
        public static Organization Current { get; set; }

        /// <summary>
        /// Reads an organization element: each child is a record named by its entity, with an optional id,
        /// and each of its children an attribute. An attribute's type is text unless its type says int,
        /// bool, OptionSetValue or EntityReference (whose entity names the referenced entity).
        /// </summary>
        public static Organization Load(XElement organization)
        {
            Organization loaded = new Organization();
            foreach (XElement element in organization.Elements())
            {
                Entity record = new Entity { LogicalName = element.Name.LocalName, Id = (Guid?)element.Attribute("id") ?? Guid.Empty };
                foreach (XElement attribute in element.Elements())
                    record.Attributes[attribute.Name.LocalName] = Value(attribute);
                loaded.Add(record);
            }
            return loaded;
        }

        public Guid Add(Entity record)
        {
            if (record.Id == Guid.Empty)
                record.Id = Guid.NewGuid();
            lock (_records)
                _records.Add(record);
            return record.Id;
        }

        /// <summary>A copy of the record as it is stored now, or null when there is none.</summary>
        public Entity Retrieve(string logicalName, Guid id)
        {
            lock (_records)
            {
                Entity record = Find(logicalName, id);
                return record == null ? null : Copy(record);
            }
        }

        internal EntityCollection RetrieveMultiple(QueryBase query)
        {
            EntityCollection result = new EntityCollection();
            lock (_records)
            {
                QueryExpression expression = query as QueryExpression;
                if (expression != null)
                {
                    IEnumerable<Entity> found = _records.Where(r => r.LogicalName == expression.EntityName
                        && expression.Criteria.Conditions.All(c => Equals(Plain(r.Attributes[c.AttributeName]), Plain(c.Values[0]))));
                    foreach (OrderExpression order in expression.Orders.Reverse())
                        found = order.OrderType == OrderType.Ascending
                            ? found.OrderBy(r => Plain(r.Attributes[order.AttributeName]))
                            : found.OrderByDescending(r => Plain(r.Attributes[order.AttributeName]));
                    result.Entities.AddRange(found.Select(Copy));
                    return result;
                }
                XElement fetch = XElement.Parse(((FetchExpression)query).Query);
                int page = (int?)fetch.Attribute("page") ?? 1;
                int count = (int?)fetch.Attribute("count") ?? 5000;
                string entityName = (string)fetch.Element("entity").Attribute("name");
                List<Entity> all = _records.Where(r => r.LogicalName == entityName).ToList();
                result.Entities.AddRange(all.Skip((page - 1) * count).Take(count).Select(Copy));
                result.MoreRecords = all.Count > page * count;
                if (result.MoreRecords)
                    result.PagingCookie = string.Format("<cookie page=\"{0}\"><{1}id last=\"{2}\" /></cookie>", page, entityName, result.Entities.Last().Id);
                return result;
            }
        }

        /// <summary>
        /// Merge: the Target record takes UpdateContent's attributes and the SubordinateId record becomes
        /// inactive. Any other request faults.
        /// </summary>
        internal OrganizationResponse Execute(OrganizationRequest request)
        {
            if (request.RequestName != "Merge")
                throw new InvalidOperationException("The organization does not support the request '" + request.RequestName + "'.");
            EntityReference target = (EntityReference)request["Target"];
            lock (_records)
            {
                Entity survivor = Find(target.LogicalName, target.Id);
                Entity subordinate = Find(target.LogicalName, (Guid)request["SubordinateId"]);
                if (survivor == null || subordinate == null)
                    throw new InvalidOperationException("The records to merge do not exist.");
                foreach (KeyValuePair<string, object> attribute in ((Entity)request["UpdateContent"]).Attributes)
                    survivor.Attributes[attribute.Key] = attribute.Value;
                subordinate.Attributes["statecode"] = new OptionSetValue { Value = 1 };
            }
            return new OrganizationResponse();
        }

        /// <summary>
        /// The Web API under any address's /api/data/v8.0/: GET of an entity set ("contacts") answers every
        /// record with its id under the entity's name + "id"; PATCH of one record ("contacts(id)") sets the
        /// body's attributes. Returns the HTTP status.
        /// </summary>
        internal int Rest(string method, string url, string body, out string response)
        {
            int at = url.IndexOf(WebApi, StringComparison.Ordinal);
            string path = at < 0 ? "" : url.Substring(at + WebApi.Length);
            int open = path.IndexOf('(');
            string entitySet = open < 0 ? path : path.Substring(0, open);
            string entityName = entitySet.EndsWith("s") ? entitySet.Substring(0, entitySet.Length - 1) : entitySet;
            lock (_records)
            {
                if (method == "GET" && open < 0)
                {
                    JsonArray value = new JsonArray();
                    foreach (Entity record in _records.Where(r => r.LogicalName == entityName))
                    {
                        JsonObject item = new JsonObject();
                        foreach (KeyValuePair<string, object> attribute in record.Attributes)
                            item[attribute.Key] = Json(attribute.Value);
                        item[entityName + "id"] = record.Id.ToString();
                        value.Add(item);
                    }
                    response = new JsonObject { { "value", value } }.ToString();
                    return 200;
                }
                if (method == "PATCH" && open > 0)
                {
                    Guid id = new Guid(path.Substring(open + 1, path.Length - open - 2));
                    Entity record = Find(entityName, id);
                    if (record == null)
                    {
                        response = new JsonObject { { "error", new JsonObject { { "message", entityName + " With Id = " + id + " Does Not Exist" } } } }.ToString();
                        return 404;
                    }
                    foreach (var attribute in (JsonObject)JsonValue.Parse(body))
                        record.Attributes[attribute.Key] = attribute.Value != null && attribute.Value.JsonType == JsonType.String ? (string)attribute.Value : (object)attribute.Value;
                    response = "";
                    return 204;
                }
            }
            response = new JsonObject { { "error", new JsonObject { { "message", "Not supported: " + method + " " + path } } } }.ToString();
            return 400;
        }

        private Entity Find(string logicalName, Guid id)
        {
            return _records.FirstOrDefault(r => r.LogicalName == logicalName && r.Id == id);
        }

        private static Entity Copy(Entity record)
        {
            Entity copy = new Entity { LogicalName = record.LogicalName, Id = record.Id };
            foreach (KeyValuePair<string, object> attribute in record.Attributes)
                copy.Attributes.Add(new KeyValuePair<string, object> { Key = attribute.Key, Value = attribute.Value });
            return copy;
        }

        /// <summary>What a condition or an order compares: an option's value, a reference's id.</summary>
        private static object Plain(object value)
        {
            if (value is OptionSetValue)
                return ((OptionSetValue)value).Value;
            if (value is EntityReference)
                return ((EntityReference)value).Id;
            return value;
        }

        private static JsonValue Json(object value)
        {
            if (value == null || value is JsonValue)
                return (JsonValue)value;
            if (value is int || value is OptionSetValue)
                return (int)Plain(value);
            if (value is bool)
                return (bool)value;
            return Plain(value).ToString();
        }

        private static object Value(XElement attribute)
        {
            switch ((string)attribute.Attribute("type"))
            {
                case "int":
                    return (int)attribute;
                case "bool":
                    return (bool)attribute;
                case "OptionSetValue":
                    return new OptionSetValue { Value = (int)attribute };
                case "EntityReference":
                    return new EntityReference { LogicalName = (string)attribute.Attribute("entity"), Id = (Guid)attribute };
                default:
                    return attribute.Value;
            }
        }
    }
}
