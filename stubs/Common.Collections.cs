// Stand-in for the maker's LorsaRa.Common.Collections (no registry serves it): only the members the viewers call.
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Minimal channels and property bag: a missing key gives null, and every assignment to the bag
    /// calls the change callback with the property's name.
    /// </summary>
    public class Channel<TId, T>
    {
        public Channel(TId id, IList<T> values)
        {
            Id = id;
            Values = values;
        }

        public TId Id { get; }

        public IList<T> Values { get; }
    }

    public class ChannelCollection<T> : List<Channel<string, T>>
    {
        public Channel<string, T> this[string id] => Find(channel => channel.Id == id);

        public int Remove(Predicate<Channel<string, T>> match)
        {
            return RemoveAll(match);
        }
    }

    public class DynamicProperty
    {
        public DynamicProperty(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class DynamicPropertyBag
    {
        private readonly Dictionary<DynamicProperty, object> _values = new Dictionary<DynamicProperty, object>();
        private readonly Action<string> _changed;

        public DynamicPropertyBag(Action<string> changed)
        {
            _changed = changed;
        }

        public bool Contains(DynamicProperty property)
        {
            return _values.ContainsKey(property);
        }

        public object this[DynamicProperty property]
        {
            get => _values.TryGetValue(property, out var value) ? value : null;
            set
            {
                _values[property] = value;
                _changed?.Invoke(property.Name);
            }
        }
    }
}
