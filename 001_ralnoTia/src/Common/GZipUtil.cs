/*
 * Compresses a string with GZip and restores it, carrying bytes inside strings at one character
 * per byte. Zip maps each character to a byte, compresses the bytes and maps each output byte back
 * to a char from 0 to 255. UnZip reverses each step, so its input must be Zip output.
 */
using System.IO.Compression;
using System.Text;

namespace ralnoTia.Common
{
    public static class GZipUtil
    {
        /// <summary>
        /// 压缩
        /// </summary>
        public static string Zip(string value)
        {
            //转byte数组
            byte[] buffer = new byte[value.Length];
            // The cast keeps only the low 8 bits, so only characters up to U+00FF come back
            // unchanged; "é" (U+00E9) travels as byte 0xE9.
            int index = 0;
            foreach (char c in value.ToCharArray())
            {
                buffer[index++] = (byte)c;
            }

            //压缩
            var stream = new System.IO.MemoryStream();
            var zipStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress);
            zipStream.Write(buffer, 0, buffer.Length);
            // Closing the GZip stream writes its final block and footer before ToArray reads the
            // buffer. MemoryStream.ToArray still works after the stream is closed.
            zipStream.Close();


            //转byte数组
            buffer = stream.ToArray();
            var builder = new System.Text.StringBuilder(buffer.Length);
            foreach (byte b in buffer)
            {
                builder.Append((char)b);
            }

            stream.Close();
            zipStream.Dispose();
            stream.Dispose();
            return builder.ToString();
        }

        /// <summary>
        /// 解压缩
        /// </summary>
        public static string UnZip(string value)
        {
            //转byte数据
            byte[] buffer = new byte[value.Length];
            int index = 0;
            foreach (char c in value.ToCharArray())
            {
                buffer[index++] = (byte)c;
            }

            //解压缩
            var stream = new System.IO.MemoryStream(buffer);
            var zipStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress);
            var output = new System.IO.MemoryStream();
            buffer = new byte[4096];
            int read;
            // Reads the decompressed data in 4096-byte pieces until Read returns 0, because the
            // output size is not known in advance.
            while ((read = zipStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
            buffer = output.ToArray();
            int length = buffer.Length;

            var builder = new System.Text.StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append((char)buffer[i]);
            }


            zipStream.Close();
            stream.Close();
            output.Dispose();
            zipStream.Dispose();
            stream.Dispose();
            return builder.ToString();
        }
    }
}
