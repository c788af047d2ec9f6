#region [ using(s) ]

using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Xml.Serialization;

#endregion

namespace BelveTor.Model
{
    /// <summary>
    /// Snapshot of the favourite groups and their sensors, taken when it is built, written to a file
    /// as XML. Only the members below are kept, so a change to any other sensor property does not
    /// alter the file.
    /// </summary>
    public class SerializedFavoritesList
    {
        #region [ nested type(s) ]

        public class SerializedSensor
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string IPAddress { get; set; }
            [XmlAttribute]
            public string MACAddress { get; set; }
            [XmlAttribute]
            public string SerialNumber { get; set; }
        }

        public class SerializedGroup
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlElement("Sensor")]
            public List<SerializedSensor> Sensors { get; set; }
        }

        #endregion

        #region [ static variable(s) ]

        /// <summary>
        /// Names of the properties the file holds, of groups and sensors alike; a change notice for
        /// any other property needs no new save.
        /// </summary>
        public static readonly string[] PropertyNames =
            typeof(SerializedSensor).GetProperties().Concat(typeof(SerializedGroup).GetProperties()).Select(p => p.Name).Distinct().ToArray();

        #endregion

        #region [ constructor(s) ]

        public SerializedFavoritesList()
        {
            Groups = new List<SerializedGroup>();
        }

        public SerializedFavoritesList(IEnumerable<SensorFavoriteGroup> favorites)
        {
            Groups = favorites.Select(g => new SerializedGroup
            {
                Name = g.Name,
                Sensors = g.Sensors.Select(s => new SerializedSensor
                {
                    Name = s.Name,
                    IPAddress = s.IPAddress == null ? null : s.IPAddress.ToString(),
                    MACAddress = s.MACAddress == null ? null : s.MACAddress.ToString(),
                    SerialNumber = s.SerialNumber
                }).ToList()
            }).ToList();
        }

        #endregion

        #region [ property/properties: public ]

        [XmlElement("Group")]
        public List<SerializedGroup> Groups { get; set; }

        #endregion

        #region [ other method(s) ]

        /// <summary>
        /// Replaces the file with this snapshot. A bad path or missing write access throws
        /// ArgumentException, IOException or UnauthorizedAccessException.
        /// </summary>
        public void WriteFile(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SerializedFavoritesList));
            using (StreamWriter writer = new StreamWriter(filename, false))
            {
                serializer.Serialize(writer, this);
            }
        }

        #endregion
    }
}
