// Stand-in for the zlib stream library (namespace zlib: ZOutputStream, zlibConst) used by
// src/StartScene.cs compressStream. Compression is handed on to System.IO.Compression.ZLibStream,
// so the output is real zlib format (RFC 1950: header, deflate data, Adler-32 trailer).
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public static class zlibConst
    {
        /// <summary>The library's default compression level.</summary>
        public const int Z_DEFAULT_COMPRESSION = -1;
    }

    /// <summary>
    /// Write-only stream that zlib-compresses what is written to it into the stream it was given.
    /// finish() writes the end of the compressed data and leaves that stream open (the caller
    /// reads it afterwards). Closing or disposing this stream finishes it and closes that stream.
    /// </summary>
    public class ZOutputStream : Stream
    {
        readonly Stream m_out;
        ZLibStream m_z;
        bool m_written;

        // What zlib writes for no input at all (header, one empty final block, Adler-32 of
        // nothing = 1). ZLibStream writes no bytes in that case, so finish() writes these.
        static readonly byte[] s_emptyStream = { 0x78, 0x9C, 0x03, 0x00, 0x00, 0x00, 0x00, 0x01 };

        public ZOutputStream(Stream output, int level)
        {
            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }
            m_out = output;
            m_z = new ZLibStream(output, ToLevel(level), leaveOpen: true);
        }

        // zlib levels: -1 default, 0 none, 1 fastest .. 9 smallest.
        static CompressionLevel ToLevel(int level)
        {
            if (level == 0) return CompressionLevel.NoCompression;
            if (level >= 1 && level <= 3) return CompressionLevel.Fastest;
            if (level >= 9) return CompressionLevel.SmallestSize;
            return CompressionLevel.Optimal;
        }

        /// <summary>
        /// Ends the compressed data (last block and checksum). Writing afterwards throws; calling
        /// it again does nothing.
        /// </summary>
        public void finish()
        {
            if (m_z != null)
            {
                m_z.Dispose();
                m_z = null;
                if (!m_written)
                {
                    m_out.Write(s_emptyStream, 0, s_emptyStream.Length);
                }
                m_out.Flush();
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_z == null)
            {
                throw new ObjectDisposedException(nameof(ZOutputStream), "finish() has already been called");
            }
            m_z.Write(buffer, offset, count);
            if (count > 0)
            {
                m_written = true;
            }
        }

        public override void Flush()
        {
            if (m_z != null)
            {
                m_z.Flush();
            }
            else
            {
                m_out.Flush();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    finish();
                    m_out.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return m_z != null; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
