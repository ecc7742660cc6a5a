using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Daltetec.Framework.Server.Core.Infrastructure.DataAccess;

namespace Daltetec.Framework.Shared.Core.BasicServices.Settings {

    /// <summary>
    /// Base of the setting pocos: keeps the values of the properties that were set (a property is valid once set)
    /// and the filter conditions of a template.
    /// </summary>
    [DataContract, Serializable]
    public abstract class PocoBase : IFilterConditions {
        private Dictionary<string, object> _Values;
        private List<FilterConditionPoco> _FilterConditions;

        /// <summary>The names of the properties set so far; null while none is set.</summary>
        public ICollection<string> ValidProperties {
            // A live view of the keys that grows as properties are set.
            get { return _Values == null ? null : _Values.Keys; }
        }

        [DataMember]
        public List<FilterConditionPoco> FilterConditions {
            // Never returns null: after the setter stores null, the next read creates an empty
            // list.
            get { return _FilterConditions ?? (_FilterConditions = new List<FilterConditionPoco>()); }
            set { _FilterConditions = value; }
        }

        public bool GetIsValidFast(string propertyName) {
            return _Values != null && _Values.ContainsKey(propertyName);
        }

        /// <summary>True when the other poco has the same properties set, so that a command shaped by one fits the other.</summary>
        public bool HasSameValidProperties(PocoBase other) {
            if (other == null)
                return false;
            // A poco with nothing set counts as an empty set, and order doesn't matter: {A,B}
            // matches {B,A}.
            ICollection<string> mine = ValidProperties ?? new string[0], others = other.ValidProperties ?? new string[0];
            return mine.Count == others.Count && mine.All(others.Contains);
        }

        protected T Get<T>([CallerMemberName] string propertyName = null) {
            object value;
            // The value must be read as the type it was set with; an int stored by Set<int> can't
            // be unboxed as long.
            return _Values != null && _Values.TryGetValue(propertyName, out value) ? (T)value : default(T);
        }

        /// <summary>
        /// Setting null or a default value still marks the property valid.
        /// </summary>
        protected void Set<T>(T value, [CallerMemberName] string propertyName = null) {
            (_Values ?? (_Values = new Dictionary<string, object>()))[propertyName] = value;
        }
    }
}
