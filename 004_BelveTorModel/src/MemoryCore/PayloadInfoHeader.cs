/*
 * Holds a 32-bit byte offset and a 32-bit byte size that the other headers use to locate their
 * payloads. The pair is read and written as 8 little-endian bytes, offset first, so a value
 * written with ToStream(BinaryWriter) reads back unchanged through FromStream. It can also print
 * itself as tag-style text.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;

using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.MemoryCore
{
    public class PayloadInfoHeader
    {
        private UInt32 _OffsetBytes;
        private UInt32 _SizeBytes;

        public PayloadInfoHeader()
        {
        }

        public PayloadInfoHeader(UInt32 offsetBytes, UInt32 sizeBytes)
        {
            _OffsetBytes = offsetBytes;
            _SizeBytes = sizeBytes;
        }

        public void Reset()
        {
            _OffsetBytes = 0;
            _SizeBytes = 0;
        }

        /// <summary>
        /// Copies both numbers from the other instance; afterwards the two objects are independent,
        /// and a later change to one does not affect the other.
        /// </summary>
        public void CopyFrom(PayloadInfoHeader otherPayloadInfoHeader)
        {
            if (otherPayloadInfoHeader == null)
            {
                throw new System.ArgumentNullException("otherPayloadInfoHeader");
            }
            _OffsetBytes = otherPayloadInfoHeader._OffsetBytes;
            _SizeBytes = otherPayloadInfoHeader._SizeBytes;
        }
        
        /// <summary>
        /// Reads the offset, then the size, which is the same order both binary ToStream overloads
        /// write.
        /// </summary>
        public Boolean FromStream(BinaryReader binaryReader)
        {
            if (binaryReader == null)
            {
                throw new System.ArgumentNullException("binaryReader");
            }

            _OffsetBytes = binaryReader.ReadUInt32();
            _SizeBytes = binaryReader.ReadUInt32();
            return true;
        }

        public Boolean ToStream(BinaryWriter writer)
        {
            writer.Write(_OffsetBytes);
            writer.Write(_SizeBytes);
            return true;
        }

        /// <summary>
        /// Stores the given values before writing them, so this instance keeps them: after
        /// ToStream(writer, 64, 12), OffsetBytes reads 64 and SizeBytes reads 12.
        /// </summary>
        public Boolean ToStream(BinaryWriter writer, UInt32 offsetBytes, UInt32 sizeBytes)
        {
            _OffsetBytes = offsetBytes;
            _SizeBytes = sizeBytes;
            writer.Write(_OffsetBytes);
            writer.Write(_SizeBytes);
            return true;
        }

        public void ToStream(System.IO.Stream f, Int32 indent, String name)
        {
            TextStreamFormatter.LineToStream(f, indent, "<" + name + ">", "");
            indent++;
            TextStreamFormatter.LineToStream(f, indent, "OffsetBytes", _OffsetBytes.ToString());
            TextStreamFormatter.LineToStream(f, indent, "SizeBytes", _SizeBytes.ToString());
            indent--;
            TextStreamFormatter.LineToStream(f, indent, "</" + name + ">", "");
        }

        public UInt32 OffsetBytes
        {
            get
            {
                return _OffsetBytes;
            }
        }

        public UInt32 SizeBytes
        {
            get
            {
                return _SizeBytes;
            }
        }
    }
}
