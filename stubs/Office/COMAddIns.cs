// Stand-in for Office's shared interop assembly (Microsoft.Office.Core): the host program cannot
// be had here. The COM add-ins the host has registered, each with its ProgId, description and
// whether it is loaded now.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public interface COMAddIns : IEnumerable
    {
        int Count { get; }
    }

    public interface COMAddIn
    {
        string Description { get; set; }

        string ProgId { get; }

        /// <summary>Whether the add-in is loaded.</summary>
        bool Connect { get; set; }
    }

    public class COMAddInsClass : COMAddIns, IEnumerable<COMAddInClass>
    {
        private readonly List<COMAddInClass> _addIns = new List<COMAddInClass>();

        public int Count
        {
            get { lock (_addIns) return _addIns.Count; }
        }

        /// <summary>Registers an add-in with the host (as its installer would); a ProgId already there is replaced.</summary>
        public COMAddInClass Register(string progId, string description, bool connect = true)
        {
            var addIn = new COMAddInClass(progId) { Description = description, Connect = connect };
            lock (_addIns)
            {
                _addIns.RemoveAll(a => a.ProgId == progId);
                _addIns.Add(addIn);
            }
            return addIn;
        }

        public IEnumerator<COMAddInClass> GetEnumerator()
        {
            lock (_addIns) return ((IEnumerable<COMAddInClass>)_addIns.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class COMAddInClass : COMAddIn
    {
        internal COMAddInClass(string progId)
        {
            ProgId = progId;
        }

        public string Description { get; set; }

        public string ProgId { get; }

        public bool Connect { get; set; }
    }
}
