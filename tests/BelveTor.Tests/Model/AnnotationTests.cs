/*
 * Writes annotation data byte by byte with BinaryWriter in the layouts the helpers describe, then
 * checks the typed entries the model reads from it. Publish passes the bytes through a published
 * DataValue, as a capture does. Read feeds them straight to a VectorAnnotationList. Tests cover
 * vector entries and their derived polygon segments, pixel point bounds, and the grouping of
 * consecutive transition-point records into one edge entry. They also check that malformed
 * polygons are refused, that gradient and streak lists compute their bounds, and that a gradient
 * list refuses entries beyond its expected count or after Close.
 */
using System;
using System.IO;
using System.Linq;
using BelveTor.Model.Annotations;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// Vector annotation data read into its typed entries, and pixel annotation data into
    /// its pixel lists. Drawing them is WPF and is not run here.
    /// </summary>
    public class AnnotationTests
    {
        /// <summary>List header: UInt16 version, UInt16 tool type, UInt32 entry count.</summary>
        private static void WriteListHeader(BinaryWriter writer, ToolType toolType, uint count)
        {
            // Every list is written as version 1, with the tool type narrowed to UInt16.
            writer.Write((ushort)1);
            writer.Write((ushort)toolType);
            writer.Write(count);
        }

        /// <summary>Shape header: UInt32 index, UInt16 state, Single rotation, UInt16 shape type.</summary>
        private static void WriteShapeHeader(BinaryWriter writer, uint index, ushort state, ushort shapeType)
        {
            writer.Write(index);
            writer.Write(state);
            // Rotation is always written as 0.
            writer.Write(0f);
            writer.Write(shapeType);
        }

        private static void WritePoints(BinaryWriter writer, params float[] coordinates)
        {
            // The count is the number of x,y pairs. With no arguments it writes a count of 0 and
            // no points.
            writer.Write((uint)(coordinates.Length / 2));
            foreach (float coordinate in coordinates)
            {
                writer.Write(coordinate);
            }
        }

        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                write(writer);
            }
            // Disposing the writer closes the stream, but MemoryStream.ToArray still returns its
            // bytes after close.
            return stream.ToArray();
        }

        private static VectorAnnotationList Read(Action<BinaryWriter> write)
        {
            var list = new VectorAnnotationList();
            list.Read(new BinaryReader(new MemoryStream(Bytes(write))));
            return list;
        }

        /// <summary>The values take the data as a capture publishes it.</summary>
        private static DataValue Publish(DictionaryObject dictionaryObject, byte[] deviceBytes)
        {
            DataValue value = new DataValueSet().MakeValue(false, dictionaryObject, 0, 0, new TransformSettings());
            // The byte count is passed along with the reader.
            value.CompleteServerPublish(new BinaryReader(new MemoryStream(deviceBytes)), deviceBytes.Length);
            return value;
        }

        [Fact]
        public void ReadsVectorAndPixelAnnotationDataIntoTheirEntries()
        {
            var vector = (VectorAnnotationValue)Publish(
                new VectorAnnotationObject(AccessType.READ_ONLY, "Sensor.Inspection.Tools.LineDetect.Results.Annotation", 201, 0),
                Bytes(writer =>
                {
                    // Two records follow. The first is a line detect with start (1,2), end
                    // (11,12), fit points (1,2) and (6,7), and one ignored point (3,9). The second
                    // is a polygon with corners (0,0), (10,10), (10,20) and (0,20).
                    WriteListHeader(writer, ToolType.LINE_DETECT_TOOL, 2);

                    WriteShapeHeader(writer, 0, VectorAnnotationList.SHAPE_STATE_PASS, VectorAnnotationList.SHAPE_TYPE_LINE_DETECT);
                    writer.Write(1f); writer.Write(2f); writer.Write(11f); writer.Write(12f);
                    WritePoints(writer, 1f, 2f, 6f, 7f);
                    WritePoints(writer, 3f, 9f);

                    WriteShapeHeader(writer, 1, VectorAnnotationList.SHAPE_STATE_FAIL, VectorAnnotationList.SHAPE_TYPE_POLYGON);
                    WritePoints(writer, 0f, 0f, 10f, 10f, 10f, 20f, 0f, 20f);
                }));
            VectorAnnotationList list = vector.VectorAnnotations;

            Assert.Equal(ToolType.LINE_DETECT_TOOL, list.ToolType);
            Assert.Equal(2u, list.Count);

            var line = Assert.IsType<AnnotationEntryLineDetect>(list.Entries[0]);
            Assert.Equal(VectorAnnotationList.SHAPE_STATE_PASS, line.ShapeState);
            Assert.Equal(VectorAnnotationList.SHAPE_TYPE_LINE_DETECT, line.ShapeType);
            Assert.Equal(11f, line.AnnotationLineDetect.end_point.x);
            Assert.Equal(new[] { 1f, 6f }, line.AnnotationLineDetect.fitPoints.Select(p => p.x));
            Assert.Equal(9f, line.AnnotationLineDetect.ignoredPoints.Single().y);

            var polygon = Assert.IsType<AnnotationEntryPolygon>(list.Entries[1]);
            Assert.Equal(1u, polygon.ShapeIndex);
            Assert.Equal(VectorAnnotationList.SHAPE_STATE_FAIL, polygon.ShapeState);
            Assert.Equal(4u, polygon.TotalPoints);
            // The two lowest-Y points (0,0) and (10,10) make the top segment.
            Assert.Equal(5.0, polygon.TopmostSegmentCenterPoint.X);
            // The top segment runs from (0,0) to (10,10): its center X is 5 and its angle is
            // atan2(10, 10) = 45°. The bottom segment joins (10,20) and (0,20), so its center Y is
            // 20.
            Assert.Equal(45.0, polygon.TopmostSegmentAngleDegrees, 6);
            Assert.Equal(20.0, polygon.BottommostSegmentCenterPoint.Y);

            // Pixel header: UInt16 version, Int16 tool type, UInt16 shape state, UInt16 shape
            // type, UInt32 count; then Int16 x, y per point.
            var pixel = (PixelAnnotationValue)Publish(
                new PixelAnnotationObject(AccessType.READ_ONLY, "Sensor.Inspection.Tools.Blob.Results.Pixels", 202, 0),
                Bytes(writer =>
                {
                    // Three points follow: (4,9), (2,12) and (7,10). X spans 2..7, so Width = 7 −
                    // 2 + 1 = 6. Y spans 9..12, so Height = 12 − 9 + 1 = 4.
                    writer.Write((ushort)1);
                    writer.Write((short)ToolType.BLOB_TOOL);
                    writer.Write(VectorAnnotationList.SHAPE_STATE_PASS);
                    writer.Write(VectorAnnotationList.SHAPE_TYPE_POINTS);
                    writer.Write(3u);
                    foreach (short coordinate in new short[] { 4, 9, 2, 12, 7, 10 })
                    {
                        writer.Write(coordinate);
                    }
                }));

            var points = Assert.IsType<PointAnnotationList>(pixel.PixelAnnotations);
            Assert.Equal(ToolType.BLOB_TOOL, points.ToolType);
            Assert.Equal(3u, points.TotalEntries);
            Assert.Equal(12, points.Entries[1].Y);
            Assert.Equal(2, points.MinimumXValue);
            Assert.Equal(6, points.Width);
            Assert.Equal(4, points.Height);
        }

        [Fact]
        public void TransitionPointRecordsGatherIntoOneEdgeEntry()
        {
            VectorAnnotationList list = Read(writer =>
            {
                WriteListHeader(writer, ToolType.EDGE_TOOL, 2);
                for (int i = 0; i < 2; i++)
                {
                    // Each record holds point x (5, then 6), y 8, angle 90, a falling polarity and
                    // an Int16 1. The test expects that 1 to set rotation as enabled. The two
                    // records become one edge entry with two points, even though the header
                    // announces two entries.
                    WriteShapeHeader(writer, (uint)i, VectorAnnotationList.SHAPE_STATE_PASS, VectorAnnotationList.SHAPE_TYPE_TRANSITION_POINTS);
                    writer.Write(5f + i); writer.Write(8f);
                    writer.Write(90f);
                    writer.Write((int)BelveTor.Model.Common.AnnotationType.AnnotationEdge.TransitionPolarity.FALLING_TRANSITION);
                    writer.Write((short)1);
                }
            });

            var edge = Assert.IsType<AnnotationEntryEdge>(list.Entries.Single());
            Assert.Equal(new[] { 5f, 6f }, edge.AnnotationEdge.annotationPoints.Select(p => p.x));
            Assert.Equal(90f, edge.AnnotationEdge.angleDegree);
            Assert.True(edge.AnnotationEdge.rotationEnabled);
        }

        [Fact]
        public void TransitionPointsAndObjectsAfterAnotherShapeGetTheirOwnEntries()
        {
            VectorAnnotationList list = Read(writer =>
            {
                WriteListHeader(writer, ToolType.EDGE_TOOL, 4);
                // The fitted line with points (1,2) and (3,4) and an empty point list becomes a
                // locate entry.
                WriteShapeHeader(writer, 0, VectorAnnotationList.SHAPE_STATE_PASS, VectorAnnotationList.SHAPE_TYPE_FITTED_LINE);
                writer.Write(1f); writer.Write(2f); writer.Write(3f); writer.Write(4f);
                WritePoints(writer);
                for (int i = 1; i < 3; i++)
                {
                    WriteShapeHeader(writer, (uint)i, VectorAnnotationList.SHAPE_STATE_PASS, VectorAnnotationList.SHAPE_TYPE_TRANSITION_POINTS);
                    // These two consecutive transition records form one edge entry, separate from
                    // the fitted line before them.
                    writer.Write(45f); writer.Write(8f); writer.Write(90f); writer.Write(1); writer.Write((short)1);
                }
                // x 4, y 5, width 3, a 0 float, then an object type of 1. The rectangle record
                // that follows the transition records still gets its own object-width entry, so
                // four records give three entries.
                WriteShapeHeader(writer, 3, VectorAnnotationList.SHAPE_STATE_PASS, VectorAnnotationList.SHAPE_TYPE_RECTANGLE_OBJECTS);
                writer.Write(4f); writer.Write(5f); writer.Write(3f); writer.Write(0f); writer.Write(1);
            });

            Assert.Equal(4f, Assert.IsType<AnnotationEntryLocate>(list.Entries[0]).AnnotationLocate.point2.y);
            Assert.Equal(2, Assert.IsType<AnnotationEntryEdge>(list.Entries[1]).AnnotationEdge.annotationPoints.Count);
            Assert.IsType<AnnotationEntryObjectWidth>(list.Entries[2]);
        }

        [Fact]
        public void ObjectWidthEntryKeepsItsOwnShapeType()
        {
            VectorAnnotationList list = Read(writer =>
            {
                WriteListHeader(writer, ToolType.OBJECT_TOOL, 1);
                WriteShapeHeader(writer, 0, VectorAnnotationList.SHAPE_STATE_PASS, VectorAnnotationList.SHAPE_TYPE_RECTANGLE_OBJECTS);
                // The third float, 3, is the width the assertion reads back.
                writer.Write(4f); writer.Write(5f); writer.Write(3f); writer.Write(0f);
                writer.Write((int)BelveTor.Model.Common.AnnotationType.AnnotationObjectWidth.ObjectType.BRIGHT);
            });

            var objectWidth = Assert.IsType<AnnotationEntryObjectWidth>(list.Entries.Single());
            Assert.Equal(VectorAnnotationList.SHAPE_TYPE_RECTANGLE_OBJECTS, objectWidth.ShapeType);
            Assert.Equal(3f, objectWidth.AnnotationObjectWidth.annotationPoints.Single().width);
        }

        [Theory]
        [InlineData(3u, typeof(InvalidDataException))]
        [InlineData(4u, typeof(EndOfStreamException))]
        public void BadPolygonDataIsRefused(uint pointCount, Type expected)
        {
            // Three points are refused outright; four announced with only three written run
            // out of data.
            Assert.Throws(expected, () => Read(writer =>
            {
                // Six floats make exactly three points. A count of 3 is refused as invalid data. A
                // count of 4 makes the reader look for a fourth point and hit the end of the
                // stream.
                WriteListHeader(writer, ToolType.BARCODE_TOOL, 1);
                WriteShapeHeader(writer, 0, VectorAnnotationList.SHAPE_STATE_PASS, VectorAnnotationList.SHAPE_TYPE_POLYGON);
                writer.Write(pointCount);
                for (int i = 0; i < 6; i++)
                {
                    writer.Write(1f);
                }
            }));
        }

        [Fact]
        public void GradientPointsKeepTheirBoundsAndRefuseEntriesBeyondTheExpectedCount()
        {
            var list = new GradientPointAnnotationList();
            // The list is opened expecting exactly two entries.
            list.Open(1, ToolType.MATCH_TOOL, 0, VectorAnnotationList.SHAPE_TYPE_POINTS_GRADIENT, 2);
            // Each entry is x, y, gradient. X spans 3..7, so Width = 5. Y spans −2..5, so Height =
            // 8.
            list.AddEntry(3, -2, 40);
            list.AddEntry(7, 5, 0);

            // Assert.Throws matches the exact type, so the entry past the expected count must
            // throw a plain Exception, as must any entry after Close.
            Assert.Throws<Exception>(() => list.AddEntry(1, 1, 1));
            list.Close();
            Assert.Throws<Exception>(() => list.AddEntry(1, 1, 1));

            Assert.Equal(2u, list.TotalEntries);
            Assert.Equal(40, list.Entries[0].Gradient);
            Assert.Equal(3, list.MinimumXValue);
            Assert.Equal(-2, list.MinimumYValue);
            Assert.Equal(5, list.Width);
            Assert.Equal(8, list.Height);
        }

        [Fact]
        public void StreakBoundsCoverBothEndsOfEveryRun()
        {
            // The first run seeds the bounds; its start column must stay in them.
            var list = new StreakAnnotationList();
            list.Open(1, ToolType.BLOB_TOOL, 0, VectorAnnotationList.SHAPE_TYPE_STREAKS, 2);
            // The arguments act as row, start column, end column, as the asserted bounds show.
            // Rows span 4..5, so Height = 2. Columns span 2..9 across both runs, so MinimumXValue
            // = 2 and Width = 9 − 2 + 1 = 8.
            list.AddEntry(4, 2, 9);
            list.AddEntry(5, 3, 6);
            list.Close();

            Assert.Equal(2, list.MinimumXValue);
            Assert.Equal(8, list.Width);
            Assert.Equal(2, list.Height);
        }
    }
}
