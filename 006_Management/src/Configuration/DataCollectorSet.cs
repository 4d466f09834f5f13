/*
 * Describes a data collector set as an XML document: run status, duration, naming, output paths,
 * segmenting limits, task settings, its collectors and a data-management block. The Order
 * attributes fix the sequence of elements from 1 to 28. Collectors live in a dictionary keyed by
 * collector name, filled through the two Add methods. They are exposed to the serializer as an
 * array and to callers as a live sequence. Clone builds a deep copy, cloning each collector and
 * the DataManager rather than sharing them.
 */
using System.Linq;
using System.Xml.Serialization;
using LanroLia.PerformanceManagement.Configuration.Counters;
using LanroLia.Utils.Serialization;
using System.Collections.Generic;

namespace LanroLia.PerformanceManagement.Configuration
{
    [XmlRoot]
    public class DataCollectorSet : System.ICloneable
    {
        // ***************
        // Static members
        // ***************
        public const ulong DurationNotStopAutomatically = 0;
        /// <summary>
        /// Zero is the sentinel for "no limit" in Duration, SegmentMaxDuration and SegmentMaxSize,
        /// so these three constants share the value 0.
        /// </summary>
        public const ulong DurationSegmentTimeNoLimit = 0;
        public const ulong SegmentSizeUnlimited = 0;
        public const ulong FirstSerialNumber = 1;

        [XmlElement(Order = 1)] public EDataCollectorSetStatus Status { get; set; } = EDataCollectorSetStatus.Stopped;

        [XmlElement(Order = 2)] public ulong Duration { get; set; } = DurationNotStopAutomatically;

        [XmlElement(Order = 3, IsNullable = false)]
        public string Description { get; set; }

        /// <summary>
        /// With IsNullable false, a null string is left out of the XML instead of being written as
        /// a nil element; the empty-string defaults make the element appear even when no value was
        /// set.
        /// </summary>
        [XmlElement(Order = 4, IsNullable = false)]
        public string DescriptionUnresolved { get; set; } = "";

        [XmlElement(Order = 5, IsNullable = false)]
        public string DisplayName { get; set; } = "";

        [XmlElement(Order = 6, IsNullable = false)]
        public string DisplayNameUnresolved { get; set; } = "";

        [XmlElement(Order = 7)] public ECfgBoolean SchedulesEnabled { get; set; } = ECfgBoolean.Yes;

        [XmlElement(Order = 8)] public string LatestOutputLocation { get; set; }

        [XmlElement(Order = 9)] public string Name { get; set; }

        [XmlElement(Order = 10)] public string OutputLocation { get; set; }

        [XmlElement(Order = 11)] public string RootPath { get; set; }

        [XmlElement(Order = 12)] public ECfgBoolean Segment { get; set; } = ECfgBoolean.No;

        [XmlElement(Order = 13)] public ulong SegmentMaxDuration { get; set; } = DurationSegmentTimeNoLimit;

        [XmlElement(Order = 14)] public ulong SegmentMaxSize { get; set; } = SegmentSizeUnlimited;

        [XmlElement(Order = 15)] public ulong SerialNumber { get; set; } = FirstSerialNumber;

        [XmlElement(Order = 16)] public string Server { get; set; }

        [XmlElement(Order = 17)] public string Subdirectory { get; set; }


        [XmlElement(Order = 18)]
        [XmlIgnore]
        public EAutoPathFormat SubdirectoryFormat { get; set; } = EAutoPathFormat.None;

        /// <summary>
        /// Writes SubdirectoryFormat as its integer value under the element name
        /// SubdirectoryFormat, in the same slot as the ignored enum property.
        /// </summary>
        [XmlElement(Order = 18, ElementName = "SubdirectoryFormat")]
        public int SubdirectoryFormatXml
        {
            get => (int) SubdirectoryFormat;
            set => SubdirectoryFormat = (EAutoPathFormat) value;
        }

        [XmlElement(Order = 19)] public string SubdirectoryFormatPattern { get; set; }

        [XmlElement(Order = 20)] public string Task { get; set; }

        [XmlElement(Order = 21)] public ECfgBoolean TaskRunAsSelf { get; set; } = ECfgBoolean.No;

        [XmlElement(Order = 22)] public string TaskArguments { get; set; }

        [XmlElement(Order = 23)] public string TaskUserTextArguments { get; set; }

        [XmlElement(Order = 24)] public string UserAccount { get; set; }

        [XmlElement(Order = 25)] public ECfgBoolean StopOnCompletion { get; set; } = ECfgBoolean.No;

        [XmlElement(Order = 26)] public string Security { get; set; }

        /// <summary>
        /// The Type mapping writes each PerformanceCounterDataCollector under an element of that
        /// name. The getter returns a fresh array of the dictionary's values, so changing the array
        /// does not change the set.
        /// </summary>
        [XmlElement(Type = typeof(PerformanceCounterDataCollector), ElementName = "PerformanceCounterDataCollector")]
        [XmlElement(Order = 27)]
        public DataCollector[] DataCollectorsXml
        {
            get => _dataCollectors.Values.ToArray();
            set => ParseDataCollectors(value);
        }

        [XmlElement(Order = 28)] public DataManager DataManager { get; set; }

        /// <summary>
        /// A live view over the dictionary values, not a copy; adding a collector while it is being
        /// enumerated makes the enumeration throw InvalidOperationException.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<DataCollector> Collectors => _dataCollectors.Values;

        /// <summary>
        /// Keyed by collector Name. Dictionary.Add throws ArgumentException when the name is
        /// already present and ArgumentNullException when the name is null.
        /// </summary>
        private Dictionary<string, DataCollector> _dataCollectors =
            new Dictionary<string, DataCollector>();

        /// <summary>
        /// Only this constructor creates a DataManager. The parameterless one leaves DataManager
        /// null until the XML reader sets it.
        /// </summary>
        public DataCollectorSet(string setName, string description = null)
        {
            Name = setName;
            Description = description;
            this.DataManager = new DataManager();
        }

        public DataCollectorSet()
        {
        }

        #region public methods

        /// <summary>
        /// The collector is built first and then added. A duplicate name throws and the new
        /// collector is discarded, so the set is not changed.
        /// </summary>
        public PerformanceCounterDataCollector AddPerformanceCollector(string name, string fileName)
        {
            var newCounter = new PerformanceCounterDataCollector(name, fileName);
            _dataCollectors.Add(newCounter.Name, newCounter);
            return newCounter;
        }

        /// <summary>
        /// Stores the caller's instance itself, not a copy, so later changes to it show in the set.
        /// A duplicate name throws as above.
        /// </summary>
        public DataCollector AddDataCollector(DataCollector newDataCollector)
        {
            _dataCollectors.Add(newDataCollector.Name, newDataCollector);
            return newDataCollector;
        }

        #endregion

        #region Input \ Output

        /// <summary>
        /// Both output methods hand the whole object to XmlSerializationHelper, so the element
        /// order and names come from the attributes above.
        /// </summary>
        public void SaveToXmlFile(string filePath)
        {
            XmlSerializationHelper.ToFile(filePath, this);
        }

        public string ToXmlString()
        {
            return XmlSerializationHelper.ToCompactXmlString(this);
        }

        /// <summary>
        /// Flattens the counter names of every performance-counter collector. Any other collector
        /// type, or a null Counters list, adds nothing. Distinct uses ordinary string equality, so
        /// if two collectors both list the same name it is returned once, while names that differ
        /// only in case are both kept.
        /// </summary>
        public IEnumerable<string> GetPerformanceCountersList()
        {
            return _dataCollectors.SelectMany(p => (p.Value as PerformanceCounterDataCollector)?.Counters
                                                   ?? Enumerable.Empty<string>())
                .Distinct();
        }

        private void ParseDataCollectors(IEnumerable<DataCollector> collectors)
        {
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// The dictionary is rebuilt with the same keys and each collector's own Clone, so a null
        /// entry stays null. DataManager is cloned too, and the as-cast yields null if its Clone
        /// returns some other type. The remaining properties are copied by value.
        /// </summary>
        public virtual object Clone()
        {
            return new DataCollectorSet
            {
                _dataCollectors = new Dictionary<string, DataCollector>(_dataCollectors
                    .Select(pair => new KeyValuePair<string, DataCollector>(pair.Key,
                        (DataCollector) pair.Value?.Clone()))),
                DataManager = this.DataManager?.Clone() as DataManager,
                Status = this.Status,
                Duration = this.Duration,
                Description = this.Description,
                DescriptionUnresolved = this.DescriptionUnresolved,
                DisplayName = this.DisplayName,
                DisplayNameUnresolved = this.DisplayNameUnresolved,
                SchedulesEnabled = this.SchedulesEnabled,
                LatestOutputLocation = this.LatestOutputLocation,
                Name = this.Name,
                OutputLocation = this.OutputLocation,
                RootPath = this.RootPath,
                Segment = this.Segment,
                SegmentMaxDuration = this.SegmentMaxDuration,
                SegmentMaxSize = this.SegmentMaxSize,
                SerialNumber = this.SerialNumber,
                Server = this.Server,
                Subdirectory = this.Subdirectory,
                SubdirectoryFormat = this.SubdirectoryFormat,
                SubdirectoryFormatPattern = this.SubdirectoryFormatPattern,
                Task = this.Task,
                TaskRunAsSelf = this.TaskRunAsSelf,
                TaskArguments = this.TaskArguments,
                TaskUserTextArguments = this.TaskUserTextArguments,
                UserAccount = this.UserAccount,
                StopOnCompletion = this.StopOnCompletion,
                Security = this.Security
            };
        }

        #endregion
    }
}
