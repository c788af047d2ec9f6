/*
 * Parses a binary stream of pixel annotations into a list whose concrete kind is fixed by the
 * shape type in the stream's 12-byte header: streaks, points, or points with angle and quality.
 * The first successful read creates the list and later reads refill that same instance, so the
 * shape type has to stay the same across reads. There is no pending side: writing to a stream
 * throws, both sync hooks are empty, and losing data clears the list.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    public class PixelAnnotationValue : DataValue, iPixelAnnotatable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly PixelAnnotationObject _PixelAnnotationObject;

        public PixelAnnotationValue(bool isLocked, PixelAnnotationObject pixelAnnotationObject,
            uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings)
            : base(isLocked, pixelAnnotationObject, instanceIndex, instanceLifeTimeID, transformSettings)
        {
            if (pixelAnnotationObject == null)
                throw new ArgumentNullException("pixelAnnotationObject");

            _PixelAnnotationObject = pixelAnnotationObject;
        }

        /// <summary>
        /// Null until the first binary read; ActualValue and PixelAnnotations return the same
        /// reference.
        /// </summary>
        public PixelAnnotationList ActualValue
        {
            get { return _ActualValue; }
        }

        private PixelAnnotationList _ActualValue = null;

        /// <summary>
        /// Clears the existing list and notifies; before the first read there is nothing to clear
        /// and no notification.
        /// </summary>
        protected override void OnDataUnavailable()
        {
            if (_ActualValue != null)
            {
                _ActualValue.Clear();
                FirePropertyChanged("ActualValue");
            }

        }

        /// <summary>
        /// Only binary input is accepted; text input throws. The header is hdr, tool type, reserved
        /// and shape type as 16-bit values plus a 32-bit entry count, 12 bytes, so any shorter
        /// length throws before reading.
        /// </summary>
        protected override bool OnSetValueFromStream(BinaryReader streamReader, int streamLengthBytes, bool isBinary)
        {

            if (isBinary)
            {
                if (streamLengthBytes < 12)
                    throw new Exception("Invalid stream Length for PixelAnnotationValue (invalid header)");

                UInt16 hdr = streamReader.ReadUInt16();
                Int16 toolType = streamReader.ReadInt16();
                UInt16 reserved = streamReader.ReadUInt16();
                UInt16 shapeType = streamReader.ReadUInt16();
                UInt32 numEntries = streamReader.ReadUInt32();

                // Each case checks that the length covers the header plus numEntries times its
                // entry size, then picks or creates the list and calls Open, one AddEntry per
                // entry and Close, in that order.
                switch (shapeType)
                {
                    case VectorAnnotationList.SHAPE_TYPE_STREAKS:
                    {
                        StreakAnnotationList annotationList = null;

                        UInt16 x = 0;
                        UInt16 y = 0;
                        UInt16 length = 0;

                        // Streak entries are three UInt16s, 6 bytes, so 10 entries need at least
                        // 12 + 60 = 72 bytes.
                        if (streamLengthBytes < 12 + numEntries*6)
                            throw new Exception(
                                "Invalid stream Length for PixelAnnotationValue (invalid entries)");

                        // The first read decides the list kind; afterwards a different shape type
                        // throws instead of replacing the list.
                        if (_ActualValue == null)
                        {
                            annotationList = new StreakAnnotationList();
                            _ActualValue = annotationList;
                        }
                        else
                        {
                            if (!(_ActualValue is StreakAnnotationList))
                                throw new Exception("ActualValue changed types when not allowed");
                            annotationList = _ActualValue as StreakAnnotationList;
                        }

                        annotationList.Open(hdr, (ToolType) toolType, reserved, shapeType, numEntries);

                        for (int i = 0; i < numEntries; i++)
                        {
                            x = streamReader.ReadUInt16();
                            y = streamReader.ReadUInt16();
                            length = streamReader.ReadUInt16();
                            annotationList.AddEntry(x, y, length);
                        }
                        annotationList.Close();
                        break;
                    }
                    case (UInt16) VectorAnnotationList.SHAPE_TYPE_POINTS:
                    {
                        PointAnnotationList annotationList = null;
                        Int16 x = 0;
                        Int16 y = 0;
                        // Point entries are two Int16s, 4 bytes, signed unlike the streak
                        // coordinates.
                        if (streamLengthBytes < 12 + numEntries*4)
                            throw new Exception(
                                "Invalid stream Length for PixelAnnotationValue (invalid entries)");
                        if (_ActualValue == null)
                        {
                            annotationList = new PointAnnotationList();
                            _ActualValue = annotationList;
                        }
                        else
                        {
                            if (!(_ActualValue is PointAnnotationList))
                                throw new Exception("ActualValue changed types when not allowed");
                            annotationList = _ActualValue as PointAnnotationList;
                        }
                        annotationList.Open(hdr, (ToolType) toolType, reserved, shapeType, numEntries);

                        for (int i = 0; i < numEntries; i++)
                        {
                            x = streamReader.ReadInt16();
                            y = streamReader.ReadInt16();
                            annotationList.AddEntry(x, y);
                        }
                        annotationList.Close();

                        break;
                    }
                    case VectorAnnotationList.SHAPE_TYPE_POINTS_ANGLE_QUALITY:
                    {
                        PointAngleAnnotationList annotationList = null;
                        // Three Singles and an Int32 give 16 bytes per entry.
                        int bytesPerEntry = 16; //(just what we expect)
                        Single x = 0;
                        Single y = 0;
                        Single angle = 0;
                        Int32 quality = 0;

                        if (streamLengthBytes < 12 + numEntries*bytesPerEntry)
                            throw new Exception("Invalid stream Length for PixelAnnotationValue (invalid entries)");

                        if (_ActualValue == null)
                        {
                            annotationList = new PointAngleAnnotationList();
                            _ActualValue = annotationList;
                        }
                        else
                        {
                            if (!(_ActualValue is PointAngleAnnotationList))
                                throw new Exception("ActualValue changed types when not allowed");

                            annotationList = _ActualValue as PointAngleAnnotationList;
                        }

                        annotationList.Open(hdr, (ToolType) toolType, reserved, shapeType, numEntries);

                        for (int i = 0; i < numEntries; i++)
                        {
                            x = streamReader.ReadSingle();
                            y = streamReader.ReadSingle();
                            angle = streamReader.ReadSingle();
                            quality = streamReader.ReadInt32();
                            annotationList.AddEntry(x, y, angle, quality);
                        }
                        annotationList.Close();
                        break;
                    }
                    default:
                        throw new Exception("PixelAnnotationValue ShapeType Not Supported");
                }
            }
            else
            {
                throw new Exception("PixelAnnotationValue ValueFromStream(ASCII) Not Supported");
            }

            // Reached only after a supported shape was read in full; every failure path throws
            // before this notification.
            FirePropertyChanged("ActualValue");
            return true;
        }

        /// <summary>
        /// Annotations are only read into this value, so writing always throws.
        /// </summary>
        public override bool OnGetValueToStream(BinaryWriter streamWriter)
        {
            throw new Exception("VectorAnnotationValue.OnGetValueToStream is not supported");
        }

        /// <summary>
        /// No pending copy exists, so both sync directions are empty.
        /// </summary>
        protected override void OnSynchPendingToActual()
        {
        }

        protected override void OnSynchActualToPending()
        {
        }

        public PixelAnnotationList PixelAnnotations
        {
            get { return _ActualValue; }
        }

        /// <summary>
        /// Reports the list's version, tool type and total entry count, or &lt;empty&gt; before the
        /// first read; FriendlyString uses the list's own ToString instead.
        /// </summary>
        public override string ToString()
        {
            if (_ActualValue != null)
                return string.Format("version {0}, tool {1}, count {2}", _ActualValue.Version, _ActualValue.ToolType,
                    _ActualValue.TotalEntries);
            return "<empty>";
        }

        public override string FriendlyString
        {
            get
            {
                if (_ActualValue != null)
                    return ActualValue.ToString();
                return "<empty>";
            }
        }
    }
}
