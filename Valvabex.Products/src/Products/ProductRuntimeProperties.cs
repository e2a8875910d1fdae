/*
 * Runtime parameters for a product, held as named entries in the underlying parameter list. Typed
 * properties read their entry with a fallback when it is missing and write it back with
 * AddAsParameter. Discovery messages, errors and protocol audits are stored as string arrays.
 * Every append reads the stored array, builds a new one and writes it back whole, so the stored
 * parameter is the only state. Errors added as exceptions are stored as XML and parsed back on
 * read, while plain error strings are kept as text. Session parameters are tagged with the
 * IsSessionRequested bit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Extensions;

namespace Valvabex.Products
{
    [CollectionDataContract(Namespace = "")]
    [Contains(Key = "PortName", Type = typeof(string))]
    [Contains(Key = "Errors", Type = typeof(string[]), Optional = true)]
    [Contains(Key = "Discovery", Type = typeof(string[]), Optional = true)]
    [Contains(Key = "RuntimeAlias", Type = typeof(string), Optional = true)]
    [Contains(Key = "ChannelAttributes", Type = typeof(int), Optional = true)]
    [Contains(Key = "SessionAttributes", Type = typeof(int), Optional = true)]
    [Contains(Key = "IdleTaskIntervalMSec", Type = typeof(int), Optional = true)]
    [Contains(Key = "ProtocolsExecuted", Type = typeof(string[]), Optional = true)]
    public class ProductRuntimeProperties : RuntimeParameters
    {
        #region private
        /// <summary>
        /// Cap on stored audits; once it is exceeded, the oldest entry is dropped.
        /// </summary>
        private int m_MaxProtocolsExecuted = 100;
        /// <summary>
        /// Working copy of the audit history, reloaded from the stored ProtocolsExecuted array
        /// before each new audit is added.
        /// </summary>
        private List<string> m_ProtocolsExecuted = new List<string>();

        public class ExecutionAudit
        {
            public string name;
            public string status;
            public string message;
            public string timeStamp;
            public string ID;
            public bool result;

            /// <summary>
            /// The timestamp is stored as DateTime.ToString(), so its text format follows the
            /// current culture.
            /// </summary>
            public ExecutionAudit(string nm, string st, string ms, string id, System.DateTime ts, bool rs)
            {
                this.name = nm;
                this.status = st;
                this.message = ms;
                this.timeStamp = ts.ToString();
                this.ID = id;
                this.result = rs;
            }

            public override string ToString()
            {
                // AddExecutionAudit stores this JSON text.
                return Serialization.ToJSON(this);
            }
        }
        #endregion

        /// <summary>
        /// Accepts any object and stores its ToString() result, so callers pass an ExecutionAudit
        /// to get a JSON entry.
        /// </summary>
        public void AddExecutionAudit(Object audit)
        {
            string jdata = audit.ToString();

            // Reloading from the stored array means changes made directly to the ProtocolsExecuted
            // parameter are kept, and a missing key starts an empty history.
            m_ProtocolsExecuted = new List<string>(this.TryGetTypeByName("ProtocolsExecuted", new string[] { }));
            m_ProtocolsExecuted.Add(jdata);

            // Only one entry is removed per call. With 100 stored, adding one gives 101, and the
            // entry at index 0 (the oldest) is dropped, leaving 100.
            if (m_ProtocolsExecuted.Count > m_MaxProtocolsExecuted)
                m_ProtocolsExecuted.RemoveAt(0);

            AddAsParameter("ProtocolsExecuted", m_ProtocolsExecuted.ToArray());
        }

        #region Discovery/Error Handling
        /// <summary>
        /// Appends to the string array held under Key, creating it when missing.
        /// </summary>
        private void AddToStringArray(string Key, IEnumerable<string> Messages)
        {
            // A new array is built from the stored one plus the messages and stored under Key,
            // replacing the previous parameter.
            AddAsParameter(Key, this.TryGetTypeByName(Key, new string[] { }).Concat(Messages).ToArray());
        }

        private void AddToStringArray(string Key, string Message)
        {
            AddToStringArray(Key, new[] { Message });
        }

        public void AddDiscoveryMessage(string Message)
        {
            AddToStringArray("Discovery", Message);  // key=Discovery
        }

        public void AddDiscoveryMessages(IEnumerable<string> Messages)
        {
            AddToStringArray("Discovery", Messages);
        }

        public void AddErrorMessage(string Message)
        {
            AddToStringArray("Errors", Message);  // key=Errors
        }

        public void AddErrorMessages(IEnumerable<string> Messages)
        {
            AddToStringArray("Errors", Messages);
        }

        public void AddErrorMessages(IEnumerable<Exception> Exceptions)
        {
            foreach (var ex in Exceptions)
            {
                // Only the innermost exception is kept, wrapped with a timestamp and stored as one
                // XML string per exception.
                var timestamped = new TimeStampedException(ex.GetInnerMostException());
                AddToStringArray("Errors", Serialization.ToXML(timestamped));
            }
        }

        public string[] DiscoveryMessages
        {
            get { return this.TryGetTypeByName("Discovery", new string[] { }); }
        }

        public void ClearDiscoveryMessages()
        {
            if (ContainsKey("Discovery"))
                Remove("Discovery");
        }

        public void ClearErrorMessages()
        {
            if (ContainsKey("Errors"))
                Remove("Errors");
        }

        public string[] ErrorMessages
        {
            get 
            {
                // When any entry parses as XML, only the parsed entries are returned. For example,
                // ["disk full", <xml>] yields one verbose string and no "disk full". When none
                // parse, the raw strings are returned.
                if (Errors.Length > 0)
                    return Errors.Select(timestamped => timestamped.ToStringVerbose(false)).ToArray();

                return this.TryGetTypeByName("Errors", new string[] { });
            }
        }

        public TimeStampedException[] Errors
        {
            get
            {
                List<TimeStampedException> list = new List<TimeStampedException>();
                var sources = this.TryGetTypeByName("Errors", new string[] { });

                foreach (var source in sources)
                {
                    // Entries that fail to parse, such as text added by AddErrorMessage, are
                    // skipped without error.
                    try
                    {
                        list.Add(Serialization.FromXML<TimeStampedException>(source));
                    }
                    catch { }
                }
                return list.ToArray();
            }
        }
        #endregion

        #region Consistency and Validation
        public string PortName
        {
            // PortName is the only key in the Contains list not marked optional, and it is read
            // without a fallback.
            get { return this["PortName"].AsString; }
            set { AddAsParameter("PortName", value); }
        }
        
        public string RuntimeAlias
        {
            // Reads null when the key is missing.
            get { return this.TryGetTypeByName<string>("RuntimeAlias", null); }
            set { AddAsParameter("RuntimeAlias", value); }
        }        
        
        public int ChannelAttributes
        {
            // Reads 0 when missing; the same applies to SessionAttributes.
            get { return this.TryGetValueTypeByName<int>("ChannelAttributes", 0); }
            set { AddAsParameter("ChannelAttributes", value); }
        }
        
        public int SessionAttributes
        {
            get { return this.TryGetValueTypeByName<int>("SessionAttributes", 0); }
            set { AddAsParameter("SessionAttributes", value); }
        }
        
        public TimeSpan IdleTaskIntervalMSec
        {
            // A missing entry reads as TimeSpan.Zero.
            get { return TimeSpan.FromMilliseconds(this.TryGetValueTypeByName<int>("IdleTaskIntervalMSec", 0)); }
            // Stored as whole milliseconds, and the cast drops any fraction: 1.5 s is stored as
            // 1500, and 2.0004 s as 2000.
            set { AddAsParameter("IdleTaskIntervalMSec", (int)value.TotalMilliseconds); }
        }

        public void SetSessionParameter(string Name, object SessionValue)
        {
            // The ProductAttributes bit IsSessionRequested (0x0200) is reused as the parameter's
            // attribute value through a numeric cast.
            var param = new Parameter()
            {
                Name = Name,
                Value = SessionValue,
                Attributes = (ParameterAttributes)ProductAttributes.IsSessionRequested
            };
      
            // A parameter already stored under the same name is replaced rather than duplicated.
            AddOrReplace(param);
        }

        public object GetSessionParameter(string Name)
        {
            // Returns null both when no parameter has this name and when the stored value is null.
            // Any parameter with the name matches, whether or not it was set through
            // SetSessionParameter.
            object value = null;

            if (TryGetValue(Name, out IParameter param))
                value = param.Value;

            return value;
        }
        #endregion
    }
}
