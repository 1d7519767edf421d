using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// A state per key, kept in memory; a key never set has the default state.
    /// </summary>
    public class StateMap<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _states = new Dictionary<TKey, TValue>();
        private readonly TValue _defaultValue;

        public StateMap(TValue defaultValue)
        {
            _defaultValue = defaultValue;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                return _states.TryGetValue(key, out value) ? value : _defaultValue;
            }
            set
            {
                _states[key] = value;
            }
        }
    }
}
