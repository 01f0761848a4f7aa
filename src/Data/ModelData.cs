using System;
using System.ComponentModel;

namespace TallaNix.Data
{
    /// <summary>
    /// Base class for all data classes.
    /// </summary>
    public class ModelData : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        /// <summary>
        /// A private backing field behind explicit accessors, so derived classes raise the event
        /// only through the Notify methods.
        /// </summary>
        private event PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        /// <summary>
        /// Raises the <see cref="INotifyPropertyChanged.PropertyChanged"/>
        /// event and specifies the name of the property that has changed.
        /// </summary>
        protected void NotifyPropertyChanged(string propName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler tmp = _propertyChanged;
            if (tmp != null)
                tmp(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Takes prebuilt arguments, so shared instances such as those in Utils can be raised
        /// without a new allocation each time.
        /// </summary>
        protected void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChangedEventHandler tmp = _propertyChanged;
            if (tmp != null)
                tmp(this, args);
        }

        protected void NotifyValueChanged()
        {
            NotifyPropertyChanged(Utils.ValueChangedEventArgs);
        }

        protected void NotifyIsModifiedChanged()
        {
            NotifyPropertyChanged(Utils.IsModifiedChangedEventArgs);
        }

        /// <summary>
        /// Sets the specified field's value and raises the <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <typeparam name="TValue">Type of the property.</typeparam>
        /// <param name="field">The property's backing field.</param>
        /// <param name="value">Value to be set.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <seealso cref="INotifyPropertyChanged.PropertyChanged"/>
        protected void SetPropertyValue<TValue>(ref TValue field, TValue value, string propertyName)
        {
            // object.Equals handles null on either side and boxes value types. An equal value
            // neither assigns nor raises the event.
            if (Equals(field, value))
                return;
            field = value;
            NotifyPropertyChanged(propertyName);
        }

        #endregion
    }
}
