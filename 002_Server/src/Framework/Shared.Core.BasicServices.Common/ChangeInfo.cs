using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Daltetec.Framework.Shared.Core.BasicServices.Common {

    [Flags]
    public enum ChangeKind {
        None = 0,
        Insert = 1,
        Update = 2,
        Delete = 4,
        AdministrationMode = 8
    }

    public static class ChangeKindExtensions {

        /// <summary>
        /// True for a change kind that is set and lacks the given flag (the insert/update branch beside HasFlag(Delete)).
        /// </summary>
        public static bool IsFlag(this ChangeKind changeKind, ChangeKind flag) {
            return changeKind != ChangeKind.None && (changeKind & flag) == 0;
        }
    }

    [DataContract]
    public class IdInfo {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public bool HasValue { get; set; }
        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// One change: its kind, the ids it concerns, the row version and the changed object itself (serialized with its type).
    /// </summary>
    [DataContract]
    public class ChangeInfo {
        [DataMember]
        public ChangeKind ChangeKind { get; set; }
        [DataMember]
        public List<IdInfo> Ids { get; set; }
        [DataMember]
        public byte[] RowVersion { get; set; }
        [DataMember]
        public string DataType { get; set; }
        [DataMember]
        public string Data { get; set; }

        public void Serialize(object value) {
            DataType = value.GetType().AssemblyQualifiedName;
            var builder = new StringBuilder();
            using (var writer = new StringWriter(builder))
            using (var xmlWriter = System.Xml.XmlWriter.Create(writer)) {
                new DataContractSerializer(value.GetType()).WriteObject(xmlWriter, value);
            }
            Data = builder.ToString();
        }

        public object Deserialize() {
            using (var reader = System.Xml.XmlReader.Create(new StringReader(Data))) {
                return new DataContractSerializer(Type.GetType(DataType, true)).ReadObject(reader);
            }
        }
    }
}
