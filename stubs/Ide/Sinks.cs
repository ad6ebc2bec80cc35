// The IDE stand-in's own part: the listeners that an IDE object keeps for its Advise.../Unadvise... methods (each
// under the cookie that Advise handed out), and the enumerator over a list behind the IDE's IEnum... interfaces.
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio;

namespace IdeStandIn
{
    public class Sinks<T>
    {
        readonly Dictionary<uint, T> _sinks = new Dictionary<uint, T>();
        uint _nextCookie = 1;

        /// <summary>The listeners advised now (a copy, so that a listener may unadvise while it is told).</summary>
        public List<T> Listeners { get { return _sinks.Values.ToList(); } }

        public int Advise(T sink, out uint cookie)
        {
            cookie = _nextCookie++;
            _sinks[cookie] = sink;
            return VSConstants.S_OK;
        }

        public int Unadvise(uint cookie)
        {
            _sinks.Remove(cookie);
            return VSConstants.S_OK;
        }

        public void Clear()
        {
            _sinks.Clear();
        }
    }

    /// <summary>Hands out a list's items in turn; a subclass names the IEnum... interface that this Next implements.</summary>
    public class ListEnum<T>
    {
        readonly List<T> _items;
        int _next;

        public ListEnum(List<T> items)
        {
            _items = items;
        }

        public int Next(uint celt, T[] rgelt, out uint pceltFetched)
        {
            pceltFetched = 0;
            while (pceltFetched < celt && _next < _items.Count)
                rgelt[pceltFetched++] = _items[_next++];
            return pceltFetched == celt ? VSConstants.S_OK : VSConstants.S_FALSE;
        }
    }
}
