/*
 * Offers thin helpers over String.IsNullOrEmpty and String.Format, plus hex formatting of byte
 * arrays.
 */
using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions {

    public static class StringExtensions {

        public static bool IsNullOrEmpty(this string value) {
            return String.IsNullOrEmpty(value);
        }

        public static string FormatWith(this string format, params object[] args) {
            return String.Format(format, args);
        }
    }

    public static class HashHelper {

        /// <summary>
        /// The hash as a string of lower-case hex digits.
        /// </summary>
        public static string Hash2String(byte[] hash) {
            // For the bytes 0xAB, 0x01, BitConverter yields "AB-01"; dropping the dashes and
            // lowering the case gives "ab01".
            return BitConverter.ToString(hash).Replace("-", String.Empty).ToLowerInvariant();
        }
    }
}
