using System;
using System.IO;

namespace BelveTor.Model.Image
{
    /// <summary>
    /// A captured image held in place inside a receive buffer: the image is not copied, only the
    /// buffer, the offset of the image's export header and its size are kept.
    /// </summary>
    public class ImageBuffer
    {
        private byte[] _RawBufferBytes;
        private int _ImageOffset;
        private int _ImageSizeBytes;

        public ImageBuffer()
        {
        }

        /// <summary>
        /// Attaches to the image at offset within buffer, size bytes long. The reader is the one
        /// over the same buffer; it is not moved.
        /// </summary>
        public void Attach(BinaryReader reader, int offset, int size, byte[] buffer)
        {
            _RawBufferBytes = buffer;
            _ImageOffset = offset;
            _ImageSizeBytes = size;
        }

        /// <summary>
        /// Forgets the attached buffer; the sizes read zero afterwards.
        /// </summary>
        public void Detach()
        {
            _RawBufferBytes = null;
            _ImageOffset = 0;
            _ImageSizeBytes = 0;
        }

        /// <summary>The whole buffer the image lives in, or null when detached.</summary>
        public byte[] RawBufferBytes
        {
            get { return _RawBufferBytes; }
        }

        /// <summary>Offset of the image (its export header) within RawBufferBytes.</summary>
        public int ImageOffset
        {
            get { return _ImageOffset; }
        }

        /// <summary>Size of the image in bytes, header included.</summary>
        public int ImageSizeBytes
        {
            get { return _ImageSizeBytes; }
        }
    }
}
