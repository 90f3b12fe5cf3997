/*
 * Generic data-contract result holding a list of items, a caller-set Total and a list of errors,
 * with Success derived from whether any error was recorded; Item, Entity and Entities all read the
 * same item list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DranoVel.Web.Common
{
    [Serializable]
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class OperationResult<T>
    {
        #region Public properties

        /// <summary>
        /// Accessor for the Single Item
        /// </summary>
        [DataMember]
        public T Item
        {
            // Items must be non-null here and in Entity, since Count() is called on it; an empty
            // list yields default(T), e.g. null for a class.
            get
            {
                return (items.Count() != 0) ? Items[0] : default(T);
            }
            // Writes slot 0: on an empty list the value is appended, otherwise the first item is
            // replaced and the rest are left as they are.
            set
            {
                if (Items.Count() == 0)
                    Items.Add(value);
                else
                    Items[0] = value;
            }
        }

        /// <summary>
        /// Item Collection
        /// </summary>
        [DataMember]
        public List<T> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }

        /// <summary>
        /// Use this to provide "Total"
        /// Use cases: Results of a search operation, retreival of all items, etc
        /// </summary>
        [DataMember]
        public int Total { get; set; }

        public object Entity
        {
            get
            {
                return (items.Count() != 0) ? Items[0] : default(T);
            }
        }

        /// <summary>
        /// The cast relies on IEnumerable&lt;T&gt; covariance, so it works only for reference-type
        /// T; for a value type such as int it throws InvalidCastException.
        /// </summary>
        public System.Collections.Generic.IEnumerable<object> Entities
        {
            get
            {
                return (IEnumerable<object>)(object)items;
            }
        }

        /// <summary>
        /// Error Collection
        /// </summary>
        [DataMember]
        public List<OperationError> OperationErrors
        {
            get
            {
                return operationErrors;
            }
            set
            {
                operationErrors = value;
            }
        }

        /// <summary>
        /// Is Operation Sucsess
        /// </summary>
        [DataMember]
        public bool Success
        {
            get
            {
                return OperationErrors.Count() == 0;
            }
            // Empty so the serializer can treat Success as a data member; an incoming value is
            // discarded and Success is recomputed from OperationErrors.
            private set
            {

            }
        }

        #endregion

        #region Deserializing
        /// <summary>
        /// DataContractSerializer skips constructors and field initializers, so both lists are
        /// created here before members are read; otherwise Success would throw when the errors list
        /// is absent.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            this.OperationErrors = new List<OperationError>();
            this.Items = new List<T>();

        }
        #endregion

        #region KnownType

        public static IEnumerable<Type> GetKnownTypes(System.Reflection.ICustomAttributeProvider provider)
        {
            List<Type> knownTypes = new List<Type>();
            knownTypes.Add(typeof(TextTypes));
            return knownTypes;
        }
        #endregion

        #region Private Data members

        private List<OperationError> operationErrors = new List<OperationError>();
        private List<T> items = new List<T>();

        #endregion Private Data members
    }
}
