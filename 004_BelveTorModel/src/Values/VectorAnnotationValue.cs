/*
 * Holds a VectorAnnotationList received as binary data and exposes it as a data value. There is no
 * separate pending copy: ActualValue, PendingValue and VectorAnnotations all return the same list
 * instance. Incoming binary streams are parsed by the list itself. ASCII reads and all writes
 * throw, and both synchronisation overrides are empty. ToString writes a text dump of each entry,
 * choosing the fields to print from the entry's shape type.
 */
using System;
using System.IO;
using log4net;
using System.Reflection;
using BelveTor.Common.Extensions;
using BelveTor.Model.Annotations;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;
using BelveTor.Networking;

namespace BelveTor.Model.Values
{
    public class VectorAnnotationValue : DataValue, iVectorAnnotatable
    {
        #region Fields

        private readonly VectorAnnotationObject _VectorAnnotationObject;
        /// <summary>
        /// The only store of annotation data. It is created once and never reassigned; it is only
        /// cleared or refilled in place, so references handed out by the properties stay valid.
        /// </summary>
        private VectorAnnotationList _StoredValue = new VectorAnnotationList();

        #endregion // Fields

        #region Constructors

        public VectorAnnotationValue( bool isLocked, VectorAnnotationObject vectorAnnotationObject, uint instanceIndex, ushort instanceLifeTimeID, TransformSettings transformSettings )
            : base( isLocked, vectorAnnotationObject, instanceIndex, instanceLifeTimeID, transformSettings )
        {
            // The base constructor has already been called with this object when the null check
            // runs.
            if ( vectorAnnotationObject == null )
            {
                throw new ArgumentNullException( "vectorAnnotationObject" );
            }

            _VectorAnnotationObject = vectorAnnotationObject;
        }

        #endregion // Constructors

        #region Overrides and Event Handlers

        /// <summary>
        /// Empties the shared list in place and then raises ActualValue, so bound views redraw with
        /// no annotations.
        /// </summary>
        protected override void OnDataUnavailable()
        {
            _StoredValue.Clear();
            FirePropertyChanged( "ActualValue" );
        }


        /// <summary>
        /// Only the binary form is accepted. The list parses itself from the reader;
        /// streamLengthBytes is not used here. After a read, ActualValue is raised once and true is
        /// returned.
        /// </summary>
        protected override bool OnSetValueFromStream( BinaryReader streamReader, int streamLengthBytes, bool isBinary )
        {
            if ( isBinary )
            {
                _StoredValue.Read( streamReader );
                FirePropertyChanged( "ActualValue" );
                return true;
            }
            else
            {
                // Any non-binary stream throws instead of returning false.
                throw new Exception( "ASCII access to VectorAnnotationValue is undefined" );
            }
        }


        public override bool OnGetValueToStream( BinaryWriter streamWriter )
        {
            // Every write attempt throws, so this value can only be received, never sent.
            throw new Exception( "VectorAnnotationValue.OnGetValueToStream is not supported" );
        }


        protected override void OnSynchPendingToActual()
        {
            // Making a VectorAnnotationList operation 'Pending' doesn't make sense.
            // They are either acting on the actual value, transaction, or xml file.
        }


        protected override void OnSynchActualToPending()
        {
            // Should never get here.
        }
        #endregion // Overrides and Event Handlers

        #region Public Properties

        /// <summary>
        /// ActualValue, PendingValue and VectorAnnotations all return this same instance, so a
        /// change through any one of them is seen through the others.
        /// </summary>
        public VectorAnnotationList ActualValue
        {
            get { return _StoredValue; }
        }


        public VectorAnnotationList PendingValue
        {
            get { return _StoredValue; }
        }


        public VectorAnnotationList VectorAnnotations
        {
            get { return _StoredValue; }
        }

        #endregion // Public Properties


        #region Data Accessors

        public override string ToString()
        {
            // The header line carries the list's tool type and entry count, for example "Vector
            // Annotation Tool:… Count:2". Each entry then adds its own indented lines.
            System.Text.StringBuilder stringValue = new System.Text.StringBuilder();

            stringValue.Append( "Vector Annotation" );
            stringValue.AppendFormat( " Tool:{0} Count:{1}", _StoredValue.ToolType, _StoredValue.Count );

            foreach ( AnnotationEntry entry in _StoredValue.Entries )
            {
                // The switch is on ShapeType, and each case casts the entry to the matching
                // subclass. An entry whose ShapeType does not match its class would throw
                // InvalidCastException. Shape types with no case add nothing to the text.
                switch ( entry.ShapeType )
                {
                // Point-to-point prints six lines: the angle's vertex with its start and end
                // angles, the major line, the dx and dy lines, the projection line as a segment
                // and as a point and theta, and the major point.
                case VectorAnnotationList.SHAPE_TYPE_POINT_TO_POINT:
                    AnnotationEntryPointToPoint entryPointToPoint = (AnnotationEntryPointToPoint)entry;
                    // The "_/" notation puts the vertex in parentheses, followed by the angles,
                    // for example "(1,2)_/10-80".
                    stringValue.AppendFormat( "  Point to Point\r\n  Angle:({0},{1})_/{2}-{3}\r\n",
                        entryPointToPoint.Point2PointAnnotation.angle.point.x, entryPointToPoint.Point2PointAnnotation.angle.point.y,
                        entryPointToPoint.Point2PointAnnotation.angle.startAngle, entryPointToPoint.Point2PointAnnotation.angle.endAngle );
                    stringValue.AppendFormat( "  Major:({0},{1})-({2},{3})\r\n",
                        entryPointToPoint.Point2PointAnnotation.majorLine.startPoint.x, entryPointToPoint.Point2PointAnnotation.majorLine.startPoint.y,
                        entryPointToPoint.Point2PointAnnotation.majorLine.endPoint.x, entryPointToPoint.Point2PointAnnotation.majorLine.endPoint.y );
                    stringValue.AppendFormat( "  Dx:({0},{1})-({2},{3}) Dy:({4},{5})-({6},{7})\r\n",
                        entryPointToPoint.Point2PointAnnotation.dxLine.startPoint.x, entryPointToPoint.Point2PointAnnotation.dxLine.startPoint.y,
                        entryPointToPoint.Point2PointAnnotation.dxLine.endPoint.x, entryPointToPoint.Point2PointAnnotation.dxLine.endPoint.y,
                        entryPointToPoint.Point2PointAnnotation.dyLine.startPoint.x, entryPointToPoint.Point2PointAnnotation.dyLine.startPoint.y,
                        entryPointToPoint.Point2PointAnnotation.dyLine.endPoint.x, entryPointToPoint.Point2PointAnnotation.dyLine.endPoint.y );
                    stringValue.AppendFormat( "  Projection Line - Line Segment:({0},{1})-({2},{3})\r\n",
                        entryPointToPoint.Point2PointAnnotation.projectionLine.lineSegment.startPoint.x, entryPointToPoint.Point2PointAnnotation.projectionLine.lineSegment.startPoint.y,
                        entryPointToPoint.Point2PointAnnotation.projectionLine.lineSegment.endPoint.x, entryPointToPoint.Point2PointAnnotation.projectionLine.lineSegment.endPoint.y );
                    stringValue.AppendFormat( "  Projection Line - Line:({0},{1})_/{2}\r\n",
                        entryPointToPoint.Point2PointAnnotation.projectionLine.line.point.x, entryPointToPoint.Point2PointAnnotation.projectionLine.line.point.y,
                        entryPointToPoint.Point2PointAnnotation.projectionLine.line.theta );
                    stringValue.AppendFormat( "  Major Point:({0},{1})\r\n",
                        entryPointToPoint.Point2PointAnnotation.majorPoint.x, entryPointToPoint.Point2PointAnnotation.majorPoint.y );
                    break;

                // Point-to-line prints the same six point-to-point lines from its nested
                // point2PointAnnotation. It then adds the input line as a segment, the input line
                // as a point and theta, and the input line's shape state.
                case VectorAnnotationList.SHAPE_TYPE_POINT_TO_LINE:
                    AnnotationEntryPointToLine entryPointToLine = (AnnotationEntryPointToLine)entry;
                    stringValue.AppendFormat( "  Point to Line\r\n  Angle:({0},{1})_/{2}-{3}\r\n",
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.angle.point.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.angle.point.y,
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.angle.startAngle, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.angle.endAngle );
                    stringValue.AppendFormat( "  Major:({0},{1})-({2},{3})\r\n",
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.majorLine.startPoint.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.majorLine.startPoint.y,
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.majorLine.endPoint.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.majorLine.endPoint.y );
                    stringValue.AppendFormat( "  Dx:({0},{1})-({2},{3}) Dy:({4},{5})-({6},{7})\r\n",
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.dxLine.startPoint.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.dxLine.startPoint.y,
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.dxLine.endPoint.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.dxLine.endPoint.y,
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.dyLine.startPoint.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.dyLine.startPoint.y,
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.dyLine.endPoint.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.dyLine.endPoint.y );
                    stringValue.AppendFormat( "  Projection Line - Line Segment:({0},{1})-({2},{3})\r\n",
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.startPoint.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.startPoint.y,
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.endPoint.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.projectionLine.lineSegment.endPoint.y );
                    stringValue.AppendFormat( "  Projection Line - Line:({0},{1})_/{2}\r\n",
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.projectionLine.line.point.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.projectionLine.line.point.y,
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.projectionLine.line.theta );
                    stringValue.AppendFormat( "  Major Point:({0},{1})\r\n",
                        entryPointToLine.Point2LineAnnotation.point2PointAnnotation.majorPoint.x, entryPointToLine.Point2LineAnnotation.point2PointAnnotation.majorPoint.y );
                    // The input line is printed both as its measured segment endpoints and as its
                    // infinite-line form, a point and a theta.
                    stringValue.AppendFormat( "  Input Line - Line Segment:({0},{1})-({2},{3})\r\n",
                        entryPointToLine.Point2LineAnnotation.inputLine.lineSegment.startPoint.x, entryPointToLine.Point2LineAnnotation.inputLine.lineSegment.startPoint.y,
                        entryPointToLine.Point2LineAnnotation.inputLine.lineSegment.endPoint.x, entryPointToLine.Point2LineAnnotation.inputLine.lineSegment.endPoint.y );
                    stringValue.AppendFormat( "  Input Line - Line:({0},{1})_/{2}\r\n",
                        entryPointToLine.Point2LineAnnotation.inputLine.line.point.x, entryPointToLine.Point2LineAnnotation.inputLine.line.point.y,
                        entryPointToLine.Point2LineAnnotation.inputLine.line.theta );
                    stringValue.AppendFormat( "  Input Line - ShapeState:({0})\r\n",
                        entryPointToLine.Point2LineAnnotation.inputLineShapeState );
                    break;

                // Angle prints only the vertex and one angle value on a single line.
                case VectorAnnotationList.SHAPE_TYPE_ANGLE:
                    AnnotationEntryAngle entryAngle = (AnnotationEntryAngle)entry;
                    stringValue.AppendFormat( "  Angle ({0},{1})_/{2}\r\n",
                        entryAngle.AngleAnnotation.point.x, entryAngle.AngleAnnotation.point.y,
                        entryAngle.AngleAnnotation.startAngle, entryAngle.AngleAnnotation.endAngle );
                    break;

                // Line-to-line prints the start line and the end line, each as a segment, as a
                // point with theta, and with its shape state. The angle's vertex comes last.
                case VectorAnnotationList.SHAPE_TYPE_LINE_TO_LINE:
                    AnnotationEntryLineToLine entryAngle5Pt = (AnnotationEntryLineToLine)entry;
                    // The first line of this case starts with the "Line To Line" label, followed
                    // by the start line's segment.
                    stringValue.AppendFormat( "  Line To Line\r\nStart Line - Line Segment:({0},{1})-({2},{3})\r\n",
                        entryAngle5Pt.Line2LineAnnotation.startLine.lineSegment.startPoint.x, entryAngle5Pt.Line2LineAnnotation.startLine.lineSegment.startPoint.y,
                        entryAngle5Pt.Line2LineAnnotation.startLine.lineSegment.endPoint.x, entryAngle5Pt.Line2LineAnnotation.startLine.lineSegment.endPoint.y );
                    stringValue.AppendFormat( "  Start Line - Line:({0},{1})_/{2}\r\n",
                        entryAngle5Pt.Line2LineAnnotation.startLine.line.point.x, entryAngle5Pt.Line2LineAnnotation.startLine.line.point.y,
                        entryAngle5Pt.Line2LineAnnotation.startLine.line.theta );
                    stringValue.AppendFormat( "  Start Line - ShapeState:({0})\r\n",
                        entryAngle5Pt.Line2LineAnnotation.startLineShapeState );
                    stringValue.AppendFormat( "  End Line - Line Segment:({0},{1})-({2},{3})\r\n",
                        entryAngle5Pt.Line2LineAnnotation.endLine.lineSegment.startPoint.x, entryAngle5Pt.Line2LineAnnotation.endLine.lineSegment.startPoint.y,
                        entryAngle5Pt.Line2LineAnnotation.endLine.lineSegment.endPoint.x, entryAngle5Pt.Line2LineAnnotation.endLine.lineSegment.endPoint.y );
                    stringValue.AppendFormat( "  End Line - Line:({0},{1})_/{2}\r\n",
                        entryAngle5Pt.Line2LineAnnotation.endLine.line.point.x, entryAngle5Pt.Line2LineAnnotation.endLine.line.point.y,
                        entryAngle5Pt.Line2LineAnnotation.endLine.line.theta );
                    stringValue.AppendFormat( "  End Line - ShapeState:({0})\r\n",
                        entryAngle5Pt.Line2LineAnnotation.endLineShapeState );
                    // Prints the vertex and the start angle on one line in the same "(x,y)_/angle"
                    // form.
                    stringValue.AppendFormat( "  Angle ({0},{1})_/{2}\r\n",
                        entryAngle5Pt.Line2LineAnnotation.point.x, entryAngle5Pt.Line2LineAnnotation.point.y,
                        entryAngle5Pt.Line2LineAnnotation.startAngle, entryAngle5Pt.Line2LineAnnotation.midAngle, entryAngle5Pt.Line2LineAnnotation.endAngle );
                    break;
                }
            }

            return stringValue.ToString();
        }


        /// <summary>
        /// Nothing is done here, because an empty list is already a valid value and clearing it
        /// raises its own notification.
        /// </summary>
        public override void ForceNotificationEmptyValue()
        {
            // This type supports empty value.  No need to force notification.
        }
        #endregion

        #region Logging
        /// <summary>
        /// a static logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
        #endregion // Logging
    }
}
