using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// Converts table of contents payloads to and from objects.
    /// </summary>
    public static class TOCUtils
    {
        /// <summary>
        /// Serializes an object as XML (UTF-8) bytes.
        /// </summary>
        public static byte[] StructToBytesXML<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Deserializes XML bytes written by StructToBytesXML. Bytes that are not such XML throw
        /// InvalidOperationException.
        /// </summary>
        public static T BytesXMLToStruct<T>(byte[] bytes)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return (T)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Copies the bytes of a sequential-layout type (as the sensor sends it) into a new
        /// object. Bytes missing at the end read as zero; extra bytes are ignored.
        /// </summary>
        public static T BytesToStruct<T>(byte[] bytes)
        {
            byte[] image = new byte[Marshal.SizeOf(typeof(T))];
            Array.Copy(bytes, image, Math.Min(bytes.Length, image.Length));

            GCHandle handle = GCHandle.Alloc(image, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
