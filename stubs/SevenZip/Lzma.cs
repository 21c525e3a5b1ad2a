// Stand-in for the LZMA SDK's C# coder (SevenZip.Compression.LZMA), which is not served: only the members the curve-blob
// codec calls, handing the work on to SharpCompress's LzmaStream.
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    /// <summary>
    /// The type of the coders' progress argument; the callers pass null.
    /// </summary>
    public interface ICodeProgress
    {
    }
}

namespace SevenZip.Compression.LZMA
{
    public class Decoder
    {
        private byte[] m_Properties;

        /// <summary>
        /// Takes the 5 property bytes (lc/lp/pb and the dictionary size) that the encoder wrote.
        /// </summary>
        public void SetDecoderProperties(byte[] properties)
        {
            m_Properties = properties;
        }

        /// <summary>
        /// Decodes the raw LZMA stream from inStream's position until outSize bytes are written. As in the SDK, inSize is
        /// not needed: the output size ends the stream.
        /// </summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            using (LzmaStream lzma = new LzmaStream(m_Properties, inStream, -1, outSize))
            {
                lzma.CopyTo(outStream);
            }
        }
    }

    public class Encoder
    {
        private LzmaEncoderProperties m_Properties = new LzmaEncoderProperties();

        /// <summary>
        /// Writes the 5 property bytes that Decoder.SetDecoderProperties takes.
        /// </summary>
        public void WriteCoderProperties(Stream outStream)
        {
            using (LzmaStream lzma = new LzmaStream(m_Properties, false, Stream.Null))
            {
                outStream.Write(lzma.Properties, 0, lzma.Properties.Length);
            }
        }

        /// <summary>
        /// Encodes inStream from its position to its end into outStream as a raw LZMA stream with no end marker; the
        /// reader needs the uncompressed size. The sizes are not needed here.
        /// </summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            using (LzmaStream lzma = new LzmaStream(m_Properties, false, outStream))
            {
                inStream.CopyTo(lzma);
            }
        }
    }
}
