/*
 * Produces MD5 digests of strings, byte sequences and streams, either as hexadecimal text or as
 * raw bytes. Strings are UTF-8 encoded, and all in-memory inputs go through ToMD5Bytes.
 * ByteHelper.ByteToHexStr then turns that digest into text, and the spaces are stripped. Streams
 * are hashed piece by piece in 1 MiB chunks and build their own uppercase hex string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SCADA.CommonLib.Helper
{
    public static class MD5Helper
    {
        public static string ToMD5(this string str)
        {
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                return ByteHelper.ByteToHexStr(Encoding.UTF8.GetBytes(str).ToMD5Bytes()).Replace(" ", "");
            }
        }

        public static string ToMD5(this IEnumerable<byte> bytes)
        {
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                return ByteHelper.ByteToHexStr(bytes.ToMD5Bytes()).Replace(" ", "");
            }
        }


        /// <summary>
        /// Any exception thrown while reading or hashing is swallowed and comes back as an empty
        /// string.
        /// </summary>
        public static string GetFileMD5(System.IO.Stream stream)
        {
            try
            {
                int bufferSize = 1024 * 1024;//自定义缓冲区大小1M
                byte[] buffer = new byte[bufferSize];
                using (MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider())
                {
                    md5CryptoServiceProvider.Initialize();
                    long offset = 0;
                    while (offset < stream.Length)
                    {
                        // Each pass asks for a full buffer but cuts the last request down to what
                        // remains. For a 2.5 MiB stream, the reads are 1 MiB, 1 MiB and 0.5 MiB.
                        long readSize = bufferSize;
                        if (offset + readSize > stream.Length)
                        {
                            readSize = stream.Length - offset;
                        }
                        stream.Read(buffer, 0, Convert.ToInt32(readSize));
                        // Every chunk except the one that reaches Length goes to TransformBlock.
                        // That last chunk must go through TransformFinalBlock, because Hash is
                        // only available after the final block.
                        if (offset + readSize < stream.Length)
                        {
                            md5CryptoServiceProvider.TransformBlock(buffer, 0, Convert.ToInt32(readSize), buffer, 0);
                        }
                        else
                        {
                            md5CryptoServiceProvider.TransformFinalBlock(buffer, 0, Convert.ToInt32(readSize));
                        }

                        // Advancing by the buffer size, even after a shortened read, still ends
                        // the loop, since offset then reaches or passes Length.
                        offset += bufferSize;
                    }

                    buffer = null;

                    if (offset >= stream.Length)
                    {
                        byte[] hash = md5CryptoServiceProvider.Hash;
                        md5CryptoServiceProvider.Clear();
                        // Two uppercase hex digits per byte turn the 16-byte digest into a
                        // 32-character string.
                        StringBuilder sb = new StringBuilder(32);
                        for (int i = 0; i < hash.Length; i++)
                        {
                            sb.Append(hash[i].ToString("X2"));
                        }
                        return sb.ToString();
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {

            }
            return "";
        }
        public static string GetFileMD5(string filepath)
        {
            // FileShare.Read lets other readers keep the file open while it is being hashed. The
            // stream is disposed once the hash is returned.
            using (System.IO.FileStream fileStream = new System.IO.FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                return GetFileMD5(fileStream);
            }
        }
        public static byte[] ToMD5Bytes(this string str)
        {
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                return Encoding.UTF8.GetBytes(str).ToMD5Bytes();
            }
        }

        public static byte[] ToMD5Bytes(this IEnumerable<byte> bytes)
        {
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                // The sequence is turned into an array and counted separately, so it is enumerated
                // twice. An MD5 digest is always 16 bytes.
                return md5.ComputeHash(bytes.ToArray(), 0, bytes.Count());
            }
        }
    }
}
