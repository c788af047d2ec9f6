using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using BelveTor.Common.Extensions;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// Holds the edges an edge tool found. Binary form: a 32-bit count, then per edge the image
    /// position as two floats; positions are converted into real-world units unless the sensor
    /// already did. The members (1: X, 2: Y) are named by the EdgeList type definition.
    /// </summary>
    public class EdgeListValue : AggregateDataValue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public struct Edge_T
        {
            public float locationInImageCoordsX;
            public float locationInImageCoordsY;
        }

        public EdgeListValue(bool isLocked, EdgeListObject edgeListObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, edgeListObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (edgeListObject == null)
            {
                throw new ArgumentNullException("edgeListObject");
            }

            IsList = true;
        }

        #region Values

        public List<Edge_T> ActualValue
        {
            get { return _ActualValue; }
        }

        public List<Edge_T> PendingValue
        {
            get { return _PendingValue; }
            set
            {
                // Copied first, so the list taken from the getter can be set back.
                List<Edge_T> entries = value.ToList();
                _PendingValue.Clear();
                _PendingValue.AddRange(entries);
                FirePropertyChanged("PendingValue");
            }
        }

        protected override void OnSynchPendingToActual()
        {
            PendingValue = _ActualValue.ToList();
        }

        protected override void OnSynchActualToPending()
        {
            _ActualValue.Clear();
            _ActualValue.AddRange(_PendingValue);
            FirePropertyChanged("ActualValue");
        }

        protected override void OnDataUnavailable()
        {
            _ActualValue.Clear();
            _PendingValue.Clear();
            FirePropertyChanged("ActualValue");
            FirePropertyChanged("PendingValue");
        }

        #endregion

        #region Stream

        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {
            if (!isBinary)
            {
                throw new Exception("Unsupported ASCII channel get for EdgeListValue");
            }

            int count = streamReader.ReadInt32();
            if (count < 0 || 4 + (long)count * 8 > streamLengthBytes)
            {
                throw new Exception(string.Format("EdgeListValue unexpected count: {0} for {1} bytes", count, streamLengthBytes));
            }

            _ActualValue.Clear();
            for (int i = 0; i < count; i++)
            {
                Edge_T edge = new Edge_T();
                edge.locationInImageCoordsX = streamReader.ReadSingle();
                edge.locationInImageCoordsY = streamReader.ReadSingle();
                if (!IsTransformed && !IsRWCCorrectedValue)
                {
                    XYPoint position = _TransformSettings.ForwardTransformPosition(new XYPoint(edge.locationInImageCoordsX, edge.locationInImageCoordsY));
                    edge.locationInImageCoordsX = (float)position.X;
                    edge.locationInImageCoordsY = (float)position.Y;
                }
                _ActualValue.Add(edge);
            }
            FirePropertyChanged("ActualValue");
            return true;
        }

        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("({0})", _PendingValue.Count);
            foreach (Edge_T edge in _PendingValue)
            {
                builder.AppendFormat("({0}:{1})",
                    edge.locationInImageCoordsX.ToString("F" + Precision, CultureInfo.InvariantCulture),
                    edge.locationInImageCoordsY.ToString("F" + Precision, CultureInfo.InvariantCulture));
            }
            streamWriter.Write(builder.ToString().ToCharArray());
            return true;
        }

        #endregion

        #region Members

        protected override AggregateValue? MemberMapFunction(int memberId, int index)
        {
            if (index >= _ActualValue.Count)
            {
                return null;
            }

            Edge_T edge = _ActualValue[index];
            string memberName = DictionaryObject.TypeDefs.SecondaryKey(memberId);
            switch (memberId)
            {
                case 1:
                    return AggregateValue.FromFloat(edge.locationInImageCoordsX, memberId, memberName, index);
                case 2:
                    return AggregateValue.FromFloat(edge.locationInImageCoordsY, memberId, memberName, index);
                default:
                    Log.ErrorFormat("Unknown member type: {0}", memberId);
                    return null;
            }
        }

        #endregion

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Edge List:{0} values\r\n", _ActualValue.Count);
            foreach (Edge_T edge in _ActualValue.Take(10))
            {
                builder.AppendFormat("X:{0:s} Y:{1:s}\r\n",
                    edge.locationInImageCoordsX.ToStringForDisplay(GroupSeparator.OMIT, Precision),
                    edge.locationInImageCoordsY.ToStringForDisplay(GroupSeparator.OMIT, Precision));
            }
            return builder.ToString();
        }

        #region Member Variables

        private readonly List<Edge_T> _ActualValue = new List<Edge_T>();
        private readonly List<Edge_T> _PendingValue = new List<Edge_T>();

        #endregion
    }
}
