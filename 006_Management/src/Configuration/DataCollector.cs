/*
 * Holds the configuration shared by every data collector: its type, name, output file name,
 * file-name format and three log-mode flags, each flag defaulting to No. Instances are read and
 * written as XML, with the file-name format enum stored as its integer value. Concrete collectors
 * implement Clone and can call CloneBaseTo to copy these shared properties onto the new instance.
 */
using System;
using System.Xml.Serialization;
using LanroLia.PerformanceManagement.Configuration.Counters;
using LanroLia.Utils.Serialization;

namespace LanroLia.PerformanceManagement.Configuration
{
    public abstract class DataCollector : ICloneable
    {
        // ***************
        // Log parameters
        // ***************

        public ECfgBoolean LogAppend { get; set; } = ECfgBoolean.No;

        public ECfgBoolean LogCircular { get; set; } = ECfgBoolean.No;

        public ECfgBoolean LogOverwrite { get; set; } = ECfgBoolean.No;

        protected DataCollector(string name, string fileName)
        {
            Name = name;
            FileName = fileName;
        }

        /// <summary>
        /// Lets derived classes have parameterless constructors, which XmlSerializer needs to
        /// create instances while reading XML.
        /// </summary>
        protected DataCollector()
        {
        }

        [XmlElement(ElementName = "DataCollectorType")]
        public EDataCollectorType Type { get; set; }

        public string Name { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Left out of the XML; the integer property below is written in its place under the
        /// element name FileNameFormat.
        /// </summary>
        [XmlIgnore]
        public EAutoPathFormat FileNameFormat { get; set; }

        /// <summary>
        /// The enum goes to and from XML as its underlying number, so a value of 3 is written as 3
        /// and read back as the member with that value.
        /// </summary>
        [XmlElement(ElementName = "FileNameFormat")]
        public int FileNameFormatXml
        {
            get => (int) FileNameFormat;
            set => FileNameFormat = (EAutoPathFormat) value;
        }

        public string FileNameFormatPattern { get; set; }

        public string LatestOutputLocation { get; set; }

        public abstract object Clone();

        /// <summary>
        /// Copies all nine base properties onto an instance that already exists; properties
        /// declared by derived classes are left for the caller to copy.
        /// </summary>
        protected void CloneBaseTo(DataCollector newInstance)
        {
            if (newInstance == null)
            {
                throw new ArgumentNullException(nameof(newInstance));
            }

            newInstance.Type = this.Type;
            newInstance.Name = this.Name;
            newInstance.FileName = this.FileName;
            newInstance.FileNameFormat = this.FileNameFormat;
            newInstance.FileNameFormatPattern = this.FileNameFormatPattern;
            newInstance.LatestOutputLocation = this.LatestOutputLocation;
            newInstance.LogAppend = this.LogAppend;
            newInstance.LogCircular = this.LogCircular;
            newInstance.LogOverwrite = this.LogOverwrite;
        }
    }
}
