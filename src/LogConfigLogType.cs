/*
 * Describes one item of LogConfig's LogTypes list: a Name and a Color string, each serialized as
 * an XML attribute. As in LogConfig, the public underscore fields carry the XML mapping. The
 * properties are excluded from XML and raise PropertyChanged only when a new value differs from
 * the stored one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Enterprise
{
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "LogConfigLogType", Namespace = "http://tempuri.org/LogConfig.xsd")]
    [System.SerializableAttribute()]
    public class LogConfigLogType : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// No initializer, so Name is null until it is set or loaded.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Name")]
        public string _Name;

        /// <summary>
        /// Kept when the XML omits Color, since XmlSerializer leaves a missing attribute at the
        /// field initializer.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Color")]
        public string _Color = "Black";

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                // Strings compare by value here, so an equal value raises no event.
                if ((this._Name != value))
                {
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public string Color
        {
            get
            {
                return this._Color;
            }
            set
            {
                if ((this._Color != value))
                {
                    this._Color = value;
                    this.SendPropertyChanged("Color");
                }
            }
        }

        /// <summary>
        /// Match the names the setters send.
        /// </summary>
        public const string NameProperty = "Name";

        public const string ColorProperty = "Color";

        /// <summary>
        /// Replaced as a whole by the accessors below.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedHandlers;

        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            // Retries the combine until CompareExchange finds the field unchanged since the
            // snapshot, so subscriptions made from several threads are all kept.
            add
            {
                System.ComponentModel.PropertyChangedEventHandler current = this.PropertyChangedHandlers;
                System.ComponentModel.PropertyChangedEventHandler snapshot;
                do
                {
                    snapshot = current;
                    System.ComponentModel.PropertyChangedEventHandler updated = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(snapshot, value)));
                    current = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref PropertyChangedHandlers, updated, snapshot);
                }
                while ((current != snapshot));
            }
            // Same loop with Delegate.Remove; a handler that is not subscribed changes nothing.
            remove
            {
                System.ComponentModel.PropertyChangedEventHandler current = this.PropertyChangedHandlers;
                System.ComponentModel.PropertyChangedEventHandler snapshot;
                do
                {
                    snapshot = current;
                    System.ComponentModel.PropertyChangedEventHandler updated = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(snapshot, value)));
                    current = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref PropertyChangedHandlers, updated, snapshot);
                }
                while ((current != snapshot));
            }
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChangedHandlers != null))
            {
                this.PropertyChangedHandlers(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
