/*
 * Stores a row's payload as JSON text in Value and exposes it as a typed Item, deserialized on
 * first read and cached until Value changes.
 */
using System;
using Newtonsoft.Json;

namespace Elvilia.Data {
    public class SQLiteStorageItem<T> where T : class {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public string Key { get; set; }
        private T m_item = default(T);
        private string m_value;

        public string Value {
            get { return m_value; }
            set {
                if (m_value != value) {
                    // Drops the cached Item only when the text really changes, so reassigning the
                    // same JSON keeps it.
                    m_item = null;
                }
                m_value = value;
            }
        }

        public T Item {
            get {
                if (m_item == null && Value != null) {
                    m_item = JsonConvert.DeserializeObject<T>(Value);
                }
                return m_item;
            }
            set {
                Value = JsonConvert.SerializeObject(value);
                m_item = null;
            }
        }
    }
}
