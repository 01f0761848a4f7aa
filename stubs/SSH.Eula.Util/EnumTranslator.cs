// Stand-in for the maker's SSH.Eula.Util library: only the members TallaNix calls.
using System;
using System.Collections.Generic;

namespace SSH.Eula.Util
{
    /// <summary>Display names for enum values, listed per enum type.</summary>
    public class EnumTranslator
    {
        private static readonly EnumTranslator _instance = new EnumTranslator();

        private readonly Dictionary<Enum, string> _names = new Dictionary<Enum, string>();
        private readonly Dictionary<Type, List<Enum>> _registered = new Dictionary<Type, List<Enum>>();
        private readonly Dictionary<Type, Func<Enum[]>> _orders = new Dictionary<Type, Func<Enum[]>>();

        public static EnumTranslator Instance
        {
            get { return _instance; }
        }

        /// <summary>Sets the name of a value; registering a value again replaces its name.</summary>
        public void Register(Enum value, string name)
        {
            List<Enum> list;
            if (!_registered.TryGetValue(value.GetType(), out list))
            {
                list = new List<Enum>();
                _registered.Add(value.GetType(), list);
            }
            if (!_names.ContainsKey(value)) list.Add(value);
            _names[value] = name;
        }

        /// <summary>Sets the order CreateList uses for T; the function is called by each CreateList.</summary>
        public void RegisterOrder<T>(Func<Enum[]> func)
        {
            _orders[typeof(T)] = func;
        }

        /// <summary>
        /// The values of T with their names, in the order RegisterOrder gave, else in the order
        /// of registration. A value without a registered name gets its ToString().
        /// </summary>
        public List<KeyValuePair<T, string>> CreateList<T>() where T : struct
        {
            IEnumerable<Enum> values;
            Func<Enum[]> func;
            List<Enum> registered;
            if (_orders.TryGetValue(typeof(T), out func))
                values = func();
            else if (_registered.TryGetValue(typeof(T), out registered))
                values = registered;
            else
                values = new Enum[0];

            var result = new List<KeyValuePair<T, string>>();
            foreach (Enum value in values)
            {
                string name;
                if (!_names.TryGetValue(value, out name)) name = value.ToString();
                result.Add(new KeyValuePair<T, string>((T)(object)value, name));
            }
            return result;
        }
    }
}
