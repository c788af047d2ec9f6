using System.IO;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// One vector annotation shape: its index, state, rotation and type. As read from the stream
    /// it is the header that comes before every shape's data; the typed entries take the header's
    /// values and read the data that follows.
    /// </summary>
    public class AnnotationEntry
    {
        private uint _ShapeIndex;
        private ushort _ShapeState;
        private double _ShapeRotationDegrees;
        private ushort _ShapeType;

        public AnnotationEntry() { }

        public AnnotationEntry(uint shapeIndex, ushort shapeState, double shapeRotationDegrees, ushort shapeType)
        {
            _ShapeIndex = shapeIndex;
            _ShapeState = shapeState;
            _ShapeRotationDegrees = shapeRotationDegrees;
            _ShapeType = shapeType;
        }

        /// <summary>Zero-based index of the shape within its tool's results.</summary>
        public uint ShapeIndex
        {
            get { return _ShapeIndex; }
        }

        /// <summary>Shape state, one of VectorAnnotationList's SHAPE_STATE constants.</summary>
        public ushort ShapeState
        {
            get { return _ShapeState; }
        }

        public double ShapeRotationDegrees
        {
            get { return _ShapeRotationDegrees; }
        }

        /// <summary>Shape type, one of VectorAnnotationList's SHAPE_TYPE constants.</summary>
        public ushort ShapeType
        {
            get { return _ShapeType; }
        }

        /// <summary>
        /// Reads the shape header: UInt32 shape index, UInt16 shape state, Single rotation in
        /// degrees, UInt16 shape type (12 bytes). The typed entries override this to read their
        /// shape data, which follows the header.
        /// </summary>
        public virtual void Read(BinaryReader streamReader)
        {
            _ShapeIndex = streamReader.ReadUInt32();
            _ShapeState = streamReader.ReadUInt16();
            _ShapeRotationDegrees = streamReader.ReadSingle();
            _ShapeType = streamReader.ReadUInt16();
        }
    }
}
