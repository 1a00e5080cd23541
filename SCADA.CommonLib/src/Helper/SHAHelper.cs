/*
 * Hashes strings or byte sequences with SHA-1, SHA-256, SHA-384 or SHA-512 and returns the digest
 * as hex text. Each string overload encodes the text, as UTF-8 unless another encoding is passed,
 * and hands the bytes to its byte overload. The byte overload creates and disposes a new provider
 * on every call. It then formats the digest with ByteHelper.ByteToHexStr and removes the spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SCADA.CommonLib.Helper
{
    public static class SHAHelper
    {
        #region SHA1
        /// <summary>
        /// 计算字符串哈希
        /// </summary>
        public static string ToSHA1(this string str, Encoding encoding = null)
        {
            // The encoding decides the input bytes, so the same text hashed as UTF-8 and as UTF-16
            // gives different digests.
            return (encoding ?? Encoding.UTF8).GetBytes(str).ToSHA1();
        }
        /// <summary>
        /// 计算哈希
        /// </summary>
        public static string ToSHA1(this IEnumerable<byte> bytes)
        {
            using (SHA1 sha1 = new SHA1CryptoServiceProvider())
            {
                // A SHA-1 digest is 20 bytes before it is formatted as hex.
                return ByteHelper.ByteToHexStr(sha1.ComputeHash(bytes.ToArray())).Replace(" ", "");
            }
        }
        #endregion

        #region SHA256
        /// <summary>
        /// 计算字符串哈希
        /// </summary>
        public static string ToSHA256(this string str, Encoding encoding = null)
        {
            return (encoding ?? Encoding.UTF8).GetBytes(str).ToSHA256();
        }

        /// <summary>
        /// 计算哈希
        /// </summary>
        public static string ToSHA256(this IEnumerable<byte> bytes)
        {
            using (SHA256 sha256 = new SHA256CryptoServiceProvider())
            {
                // A SHA-256 digest is 32 bytes.
                return ByteHelper.ByteToHexStr(sha256.ComputeHash(bytes.ToArray())).Replace(" ", "");
            }
        }
        #endregion

        #region SHA384
        /// <summary>
        /// 计算字符串SHA384哈希
        /// </summary>
        public static string ToSHA384(this string str, Encoding encoding = null)
        {
            return (encoding ?? Encoding.UTF8).GetBytes(str).ToSHA384();
        }

        /// <summary>
        /// 计算哈希
        /// </summary>
        public static string ToSHA384(this IEnumerable<byte> bytes)
        {
            using (SHA384 sha384 = new SHA384CryptoServiceProvider())
            {
                // A SHA-384 digest is 48 bytes.
                return ByteHelper.ByteToHexStr(sha384.ComputeHash(bytes.ToArray())).Replace(" ", "");
            }
        }
        #endregion

        #region SHA512
        /// <summary>
        /// 计算字符串SHA512哈希
        /// </summary>
        public static string ToSHA512(this string str, Encoding encoding = null)
        {
            return (encoding ?? Encoding.UTF8).GetBytes(str).ToSHA512();
        }

        /// <summary>
        /// 计算哈希
        /// </summary>
        public static string ToSHA512(this IEnumerable<byte> bytes)
        {
            using (SHA512 sha512 = new SHA512CryptoServiceProvider())
            {
                // A SHA-512 digest is 64 bytes.
                return ByteHelper.ByteToHexStr(sha512.ComputeHash(bytes.ToArray())).Replace(" ", "");
            }
        }
        #endregion
    }
}
