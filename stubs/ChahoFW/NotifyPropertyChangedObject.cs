// Stand-in for ChahoFW, a framework library that can't be had here: only the members this
// project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ChahoFW
{
    /// <summary>
    /// Marks a property whose value is kept by NotifyPropertyChangedObject.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ChahoPropertyAttribute : Attribute
    {
        public bool IsLogChanged { get; set; }
    }

    /// <summary>
    /// Keeps property values by the calling property's name and raises PropertyChanged when one
    /// changes.
    /// </summary>
    public class NotifyPropertyChangedObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetPropertyValue<T>([CallerMemberName] string propertyName = null)
        {
            lock (values)
            {
                return values.TryGetValue(propertyName, out object value) ? (T)value : default(T);
            }
        }

        /// <summary>
        /// Returns whether the value changed; PropertyChanged is raised only then.
        /// </summary>
        protected bool SetPropertyValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            lock (values)
            {
                if (EqualityComparer<T>.Default.Equals(GetPropertyValue<T>(propertyName), value))
                    return false;
                values[propertyName] = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
