/*
 * Holds the logger's settings as one process-wide instance, LogConfig.Default, read from
 * LogConfig.xml in the application's base directory the first time the type is used, or built from
 * the field defaults and written out when that file is absent. XmlSerializer works on the public
 * underscore fields, each mapped to an XML attribute or to repeated LogType elements. The matching
 * properties are excluded from XML and serve callers and data binding: their setters store a new
 * value and raise PropertyChanged only when it differs from the stored one. Changes stay in memory
 * until Update writes Default back to the file. LogFileManager, Logger and LogReader read their
 * directory, file, quota and network settings from Default.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Enterprise
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "LogConfig", Namespace = "http://tempuri.org/LogConfig.xsd", IsNullable = false)]
    [System.SerializableAttribute()]
    public class LogConfig : System.ComponentModel.INotifyPropertyChanged
    {
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "ArchivePeriod")]
        public int _ArchivePeriod = 7;

        /// <summary>
        /// Port that Logger connects to in order to send entries; ReaderPort, below, is the one
        /// LogReader connects to in order to receive them.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "WriterPort")]
        public int _WriterPort = 2051;

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "ReaderPort")]
        public int _ReaderPort = 2050;

        /// <summary>
        /// When true, LogFileManager puts the current date in the file name and reopens the file
        /// when the day changes, and Logger leaves the date out of each entry. When false, one file
        /// is used and each entry starts with its date.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "DailyLog")]
        public bool _DailyLog = true;

        /// <summary>
        /// Byte limit that LogFileManager.Write checks before each write, compared with the running
        /// size of the current file.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "LogFileQuota")]
        public int _LogFileQuota = 100000000;

        /// <summary>
        /// Directory of the log files and of LoggerEventFile; GetCurrentLogFile creates it when it
        /// is missing.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "LogDirectory")]
        public string _LogDirectory = @"C:\";

        /// <summary>
        /// Base of the log file name; GetCurrentLogFile appends the date when DailyLog is set, then
        /// .log.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "LogFileName")]
        public string _LogFileName = "logger";

        /// <summary>
        /// File under LogDirectory to which LoggerEvent appends the library's own errors.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "LoggerEventFile")]
        public string _LoggerEventFile = "LoggerEvent.log";

        /// <summary>
        /// Host that Logger's static constructor connects to on WriterPort, passed as a string to
        /// TcpClient.Connect.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "ServiceAddress")]
        public string _ServiceAddress = "127.0.0.1";

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "SmoothScroll")]
        public bool _SmoothScroll = true;

        /// <summary>
        /// Stays null until the LogTypes getter or the serializer assigns it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "LogType")]
        public List<LogConfigLogType> _LogTypes;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public System.Collections.Generic.List<LogConfigLogType> LogTypes
        {
            get
            {
                // Creating the list on first read means the getter never returns null, so callers
                // can add to it directly; adding items raises no PropertyChanged.
                if (this._LogTypes == null)
                {
                    this._LogTypes = new System.Collections.Generic.List<LogConfigLogType>();
                }
                return this._LogTypes;
            }
            set
            {
                // Compares references, so assigning the same list instance raises nothing, even if
                // its contents changed.
                if ((this._LogTypes != value))
                {
                    this._LogTypes = value;
                    this.SendPropertyChanged("LogTypes");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public int ArchivePeriod
        {
            get
            {
                return this._ArchivePeriod;
            }
            set
            {
                // Raises PropertyChanged only on a real change; every setter below follows the
                // same pattern.
                if ((this._ArchivePeriod != value))
                {
                    this._ArchivePeriod = value;
                    this.SendPropertyChanged("ArchivePeriod");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public int WriterPort
        {
            get
            {
                return this._WriterPort;
            }
            set
            {
                if ((this._WriterPort != value))
                {
                    this._WriterPort = value;
                    this.SendPropertyChanged("WriterPort");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public int ReaderPort
        {
            get
            {
                return this._ReaderPort;
            }
            set
            {
                if ((this._ReaderPort != value))
                {
                    this._ReaderPort = value;
                    this.SendPropertyChanged("ReaderPort");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public bool DailyLog
        {
            get
            {
                return this._DailyLog;
            }
            set
            {
                if ((this._DailyLog != value))
                {
                    this._DailyLog = value;
                    this.SendPropertyChanged("DailyLog");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public int LogFileQuota
        {
            get
            {
                return this._LogFileQuota;
            }
            set
            {
                if ((this._LogFileQuota != value))
                {
                    this._LogFileQuota = value;
                    this.SendPropertyChanged("LogFileQuota");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public string LogDirectory
        {
            get
            {
                return this._LogDirectory;
            }
            set
            {
                // String != compares by value, so setting an equal string raises nothing.
                if ((this._LogDirectory != value))
                {
                    this._LogDirectory = value;
                    this.SendPropertyChanged("LogDirectory");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public string LogFileName
        {
            get
            {
                return this._LogFileName;
            }
            set
            {
                if ((this._LogFileName != value))
                {
                    this._LogFileName = value;
                    this.SendPropertyChanged("LogFileName");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public string LoggerEventFile
        {
            get
            {
                return this._LoggerEventFile;
            }
            set
            {
                if ((this._LoggerEventFile != value))
                {
                    this._LoggerEventFile = value;
                    this.SendPropertyChanged("LoggerEventFile");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public string ServiceAddress
        {
            get
            {
                return this._ServiceAddress;
            }
            set
            {
                if ((this._ServiceAddress != value))
                {
                    this._ServiceAddress = value;
                    this.SendPropertyChanged("ServiceAddress");
                }
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnore()]
        public bool SmoothScroll
        {
            get
            {
                return this._SmoothScroll;
            }
            set
            {
                if ((this._SmoothScroll != value))
                {
                    this._SmoothScroll = value;
                    this.SendPropertyChanged("SmoothScroll");
                }
            }
        }

        /// <summary>
        /// The same names the setters pass to SendPropertyChanged, for handlers that compare
        /// PropertyChangedEventArgs.PropertyName.
        /// </summary>
        public const string LogTypesProperty = "LogTypes";

        public const string ArchivePeriodProperty = "ArchivePeriod";

        public const string WriterPortProperty = "WriterPort";

        public const string ReaderPortProperty = "ReaderPort";

        public const string DailyLogProperty = "DailyLog";

        public const string LogFileQuotaProperty = "LogFileQuota";

        public const string LogDirectoryProperty = "LogDirectory";

        public const string LogFileNameProperty = "LogFileName";

        public const string LoggerEventFileProperty = "LoggerEventFile";

        public const string ServiceAddressProperty = "ServiceAddress";

        public const string SmoothScrollProperty = "SmoothScroll";

        /// <summary>
        /// Backing delegate of PropertyChanged; the custom accessors replace it as a whole instead
        /// of changing it in place.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedHandlers;

        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: combine the handler with a snapshot, then install the result
            // only if the field still holds that snapshot. If another thread changed the field in
            // the meantime, CompareExchange returns the newer value and the loop retries on it, so
            // no concurrent subscription is lost.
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
            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the list as it was.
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
        /// Invokes every current handler on the calling thread, with this instance as sender; does
        /// nothing when none are subscribed.
        /// </summary>
        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChangedHandlers != null))
            {
                this.PropertyChangedHandlers(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Set by the static constructor; the rest of the library reads settings through it.
        /// </summary>
        public static LogConfig Default;
        /// <summary>
        /// Runs before the first access to any static member of LogConfig. With no file present,
        /// the defaults are saved at once through Update, so the file exists afterwards. Otherwise
        /// the whole file is read and deserialized into Default.
        /// </summary>
        static LogConfig()
        {
            string path = GetConfigFile();
            if (!System.IO.File.Exists(path))
            {
                LogConfig.Default = new LogConfig();
                Update();
                return;
            }
            var text = System.IO.File.ReadAllText(path);
            LogConfig.Default = LogConfigUtility.Deserialize<LogConfig>(text);
        }

        /// <summary>
        /// Serializes Default with indentation and overwrites the whole file. A failed write is
        /// recorded through LoggerEvent and not thrown, so the caller gets no sign of it.
        /// </summary>
        public static void Update()
        {
            try
            {
                string content = LogConfigUtility.Serialize<LogConfig>(LogConfig.Default, true);
                File.WriteAllText(GetConfigFile(), content);
            }
            catch (System.Exception ex)
            {
                LogFileManager.LoggerEvent(ex, "Error in LogConfig.Update!");
            }
        }

        /// <summary>
        /// Path depends on the application's base directory, not on the current working directory.
        /// </summary>
        static string GetConfigFile()
        {
            return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "LogConfig.xml");
        }
    }
}
