// Stand-in for the Dynamics CRM client (a host that is not rebuilt here): the types of the CRM's
// organization service that the built code calls, and ServiceUtility, which hands out a service bound to
// the in-memory organization (Organization.cs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace TelriNia.Xrm.OrganizationService
{
    public class KeyValuePair<TKey, TValue>
    {
        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }

    public class AttributeCollection : List<KeyValuePair<string, object>>
    {
        public bool ContainsKey(string key)
        {
            return this.Any(a => a.Key == key);
        }

        /// <summary>The value stored under the key, null when there is none; setting adds or replaces it.</summary>
        public object this[string key]
        {
            get
            {
                KeyValuePair<string, object> found = this.FirstOrDefault(a => a.Key == key);
                return found == null ? null : found.Value;
            }
            set
            {
                RemoveAll(a => a.Key == key);
                Add(new KeyValuePair<string, object> { Key = key, Value = value });
            }
        }
    }

    public class Entity
    {
        private readonly List<KeyValuePair<string, string>> _formattedValues = new List<KeyValuePair<string, string>>();

        public Entity()
        {
            Attributes = new AttributeCollection();
        }

        public Guid Id { get; set; }

        public string LogicalName { get; set; }

        public AttributeCollection Attributes { get; set; }

        public List<KeyValuePair<string, string>> FormattedValues
        {
            get { return _formattedValues; }
        }

        public T GetAttributeValue<T>(string attributeLogicalName)
        {
            object value = Attributes[attributeLogicalName];
            return value == null ? default(T) : (T)value;
        }
    }

    public class EntityCollection
    {
        private readonly List<Entity> _entities = new List<Entity>();

        public List<Entity> Entities
        {
            get { return _entities; }
        }

        public bool MoreRecords { get; set; }

        public string PagingCookie { get; set; }
    }

    public class EntityReference
    {
        public Guid Id { get; set; }

        public string LogicalName { get; set; }

        public string Name { get; set; }
    }

    public class Money
    {
        public decimal Value { get; set; }
    }

    public class OptionSetValue
    {
        public int Value { get; set; }
    }

    public class AliasedValue
    {
        public object Value { get; set; }
    }

    public abstract class QueryBase
    {
    }

    public class QueryExpression : QueryBase
    {
        public QueryExpression()
        {
            Criteria = new FilterExpression();
            ColumnSet = new ColumnSet();
            Orders = new ObservableCollection<OrderExpression>();
        }

        public string EntityName { get; set; }

        public FilterExpression Criteria { get; set; }

        public ColumnSet ColumnSet { get; set; }

        public ObservableCollection<OrderExpression> Orders { get; set; }
    }

    public class FetchExpression : QueryBase
    {
        public string Query { get; set; }
    }

    public class FilterExpression
    {
        private readonly List<ConditionExpression> _conditions = new List<ConditionExpression>();

        public List<ConditionExpression> Conditions
        {
            get { return _conditions; }
        }
    }

    /// <summary>
    /// Only Equal exists here, while the CRM's ConditionOperator has many operators; the in-memory
    /// organization compares every condition by equality, whatever its Operator says.
    /// </summary>
    public enum ConditionOperator { Equal }

    public class ConditionExpression
    {
        private readonly List<object> _values = new List<object>();

        public string AttributeName { get; set; }

        public ConditionOperator Operator { get; set; }

        public List<object> Values
        {
            get { return _values; }
        }
    }

    public class ColumnSet
    {
        private readonly List<string> _columns = new List<string>();

        public List<string> Columns
        {
            get { return _columns; }
        }
    }

    public enum OrderType { Ascending, Descending }

    public class OrderExpression
    {
        public string AttributeName { get; set; }

        public OrderType OrderType { get; set; }
    }

    public class OrganizationRequest
    {
        private readonly AttributeCollection _parameters = new AttributeCollection();

        public string RequestName { get; set; }

        public object this[string parameterName]
        {
            get { return _parameters[parameterName]; }
            set { _parameters[parameterName] = value; }
        }
    }

    public class OrganizationResponse
    {
        private readonly AttributeCollection _results = new AttributeCollection();

        public AttributeCollection Results
        {
            get { return _results; }
        }
    }

    /// <summary>
    /// Only Attributes exists here, while the CRM's EntityFilters also has Entity, Privileges,
    /// Relationships and All.
    /// </summary>
    public enum EntityFilters { Attributes }

    /// <summary>
    /// Only Lookup exists here, while the CRM's AttributeTypeCode names every attribute type, such
    /// as String, Integer and Picklist.
    /// </summary>
    public enum AttributeTypeCode { Lookup }

    public class EntityMetadata
    {
        public AttributeMetadata[] Attributes { get; set; }
    }

    public class AttributeMetadata
    {
        public string LogicalName { get; set; }

        public AttributeTypeCode? AttributeType { get; set; }

        public bool? IsValidForUpdate { get; set; }
    }

    public interface IOrganizationService
    {
        IAsyncResult BeginExecute(OrganizationRequest request, AsyncCallback callback, object asyncState);

        OrganizationResponse EndExecute(IAsyncResult result);

        IAsyncResult BeginRetrieveMultiple(QueryBase query, AsyncCallback callback, object asyncState);

        EntityCollection EndRetrieveMultiple(IAsyncResult result);
    }

    public static class ServiceUtility
    {
        public static IOrganizationService GetSoapService()
        {
            return new OrganizationServiceClient();
        }

        /// <summary>The exception's message followed by those of its inner exceptions, a line each.</summary>
        public static string ConvertToString(Exception exception)
        {
            StringBuilder text = new StringBuilder();
            for (; exception != null; exception = exception.InnerException)
                text.AppendLine(exception.Message);
            return text.ToString();
        }
    }

    /// <summary>Does each call's work off the caller's thread on Organization.Current, then calls the callback.</summary>
    internal class OrganizationServiceClient : IOrganizationService
    {
        public IAsyncResult BeginExecute(OrganizationRequest request, AsyncCallback callback, object asyncState)
        {
            Organization organization = Organization.Current;
            return Begin(() => organization.Execute(request), callback, asyncState);
        }

        public OrganizationResponse EndExecute(IAsyncResult result)
        {
            return (OrganizationResponse)((AsyncResult)result).End();
        }

        public IAsyncResult BeginRetrieveMultiple(QueryBase query, AsyncCallback callback, object asyncState)
        {
            Organization organization = Organization.Current;
            return Begin(() => organization.RetrieveMultiple(query), callback, asyncState);
        }

        public EntityCollection EndRetrieveMultiple(IAsyncResult result)
        {
            return (EntityCollection)((AsyncResult)result).End();
        }

        private static IAsyncResult Begin(Func<object> work, AsyncCallback callback, object asyncState)
        {
            AsyncResult result = new AsyncResult(asyncState);
            Deployment.Current.Dispatcher.RunInBackground(() =>
            {
                try { result.Value = work(); }
                catch (Exception ex) { result.Fault = ex; }
                result.Done.Set();
                callback(result);
            });
            return result;
        }

        private class AsyncResult : IAsyncResult
        {
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
            internal object Value;
            internal Exception Fault;

            internal AsyncResult(object asyncState)
            {
                AsyncState = asyncState;
            }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return Done; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return Done.WaitOne(0); }
            }

            internal object End()
            {
                Done.WaitOne();
                if (Fault != null)
                    throw Fault;
                return Value;
            }
        }
    }
}
