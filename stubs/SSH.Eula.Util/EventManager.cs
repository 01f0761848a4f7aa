// Stand-in for the maker's SSH.Eula.Util library: only the members TallaNix calls.
using System;
using System.Collections.Generic;

namespace SSH.Eula.Util.Events
{
    /// <summary>Holds the listeners of an event with two arguments.</summary>
    public class EventManager<T1, T2>
    {
        private readonly List<Action<T1, T2>> _listeners = new List<Action<T1, T2>>();
        private readonly bool _isCaching;

        public EventManager(bool isCaching)
        {
            _isCaching = isCaching;
        }

        public void AddListener(Action<T1, T2> action)
        {
            _listeners.Add(action);
        }
    }
}
