/*
 * Provides machine fingerprinting, readable code formatting, escaped joining and splitting, random
 * keys and time encoding for the licensing classes. GetMachineID reads the processor and baseboard
 * identifiers through WMI, joins them with JoinAndEscapeString and hashes the result to hex via
 * GetHEX. ConvertToReadableCode turns that hex into dashed groups, and GetProcessableCode turns
 * the groups back into hex. SplitEscapedString undoes JoinAndEscapeString, which License and
 * ProductLicense use to build the signed data and payloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace SOLNOZO.Licensing
{
    public static class LicenseUtils
    {
        private const string AllowedCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        public static string GetMachineID(string salt = null, HashAlgorithm hashAlg = null)
        {
            var processorId = GetProcessorID();
            var boardSerialNo = GetBaseboardSerialNumber();

            var str = JoinAndEscapeString('.', processorId, boardSerialNo, salt);
            var strBytes = Encoding.UTF8.GetBytes(str);

            // The caller keeps ownership of a supplied algorithm, and only the MD5 instance
            // created here is disposed. MD5 yields 16 bytes, which become 32 hex characters.
            var disposeNow = false;
            if (hashAlg == null)
            {
                hashAlg = new MD5CryptoServiceProvider();
                disposeNow = true;
            }

            var data = hashAlg.ComputeHash(strBytes);
            if (disposeNow)
            {
                hashAlg.Dispose();
            }

            return GetHEX(data);
        }

        public static string GetProcessorID()
        {
            using (var search = new ManagementObjectSearcher("Select * From Win32_processor"))
            {
                // Takes the first processor's value, or null when WMI returns no instance or the
                // property is null.
                return search.Get().Cast<ManagementObject>()
                    .Select(m => m["ProcessorID"]?.ToString())
                    .FirstOrDefault();
            }
        }

        public static string GetBaseboardSerialNumber()
        {
            using (var search = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard"))
            {
                return search.Get().Cast<ManagementObject>()
                    .Select(m => (string) m["SerialNumber"])
                    .FirstOrDefault();
            }
        }

        public static string GetHEX(byte[] bytes)
        {
            // Example: {0x0A, 0xFF} becomes "0A-FF", then "0AFF", with uppercase letters.
            return BitConverter.ToString(
                    BitConverter.IsLittleEndian ? bytes : bytes.Reverse().ToArray()
                )
                .Replace("-", "");
        }

        public static string ConvertToReadableCode(string machineId)
        {
            // Example with 32 characters: 6 groups with a rest of 2, so groupCount becomes 4 and
            // offset becomes 6. The chunks are then 6, 5, 5, 5, 5 and 6 characters long, so the
            // remainder goes into the longer first and last groups.
            var groupCount = machineId.Length / 5;
            var groupRest = machineId.Length % 5;

            var trunks = new List<string>();
            int offset = 0;
            if (groupRest > 0)
            {
                groupCount -= 2;
                offset = 5 + groupRest / 2;
                trunks.Add(machineId.Substring(0, offset));
            }

            for (int i = 0; i < groupCount; i++)
            {
                trunks.Add(machineId.Substring(
                    offset + i * 5,
                    5
                ));
            }

            if (groupRest > 0)
            {
                var secondOffset = offset + groupCount * 5;
                trunks.Add(machineId.Substring(secondOffset));
            }

            return string.Join("-", trunks);
        }

        public static string GetProcessableCode(string readableId)
        {
            // Undoes ConvertToReadableCode and also accepts surrounding spaces and lowercase
            // input.
            return readableId.Trim().Replace("-", "").ToUpper();
        }

        public static string JoinAndEscapeString(char delimiter, params string[] trunks)
        {
            return JoinAndEscapeString(delimiter, (IEnumerable<string>) trunks);
        }

        public static string JoinAndEscapeString(char delimiter, IEnumerable<string> trunks)
        {
            // Backslashes are doubled before the delimiter is escaped; in the other order, the
            // backslash added before each delimiter would be doubled too. Example with '.': "a.b"
            // and "c" give a\.b.c. A null trunk stays null and joins as an empty string.
            var result = trunks.Select(x =>
                x?.Replace("\\", "\\\\")
                    ?.Replace(delimiter.ToString(), @"\" + delimiter));

            return string.Join(delimiter.ToString(), result);
        }

        public static IReadOnlyList<string> SplitEscapedString(char delimiter, string input)
        {
            var result = new List<string>();
            var stringBuilder = new StringBuilder();
            var escape = false;

            // A backslash marks the next character as literal, so a\.b.c yields "a.b" and "c".
            // Empty input yields one empty string, and a trunk that was null when joined comes
            // back as empty rather than null.
            foreach (var c in input)
            {
                if (c == delimiter && !escape)
                {
                    result.Add(stringBuilder.ToString());
                    stringBuilder.Clear();
                }
                else if (c == '\\' && !escape)
                {
                    escape = true;
                }

                else
                {
                    stringBuilder.Append(c);
                    escape = false;
                }
            }

            result.Add(stringBuilder.ToString());

            return result;
        }

        /// <summary>
        /// Generates an alphanumeric string suitable for license keys with cryptologically secure sources.
        /// </summary>
        /// <param name="length">The length of the key.</param>
        /// <returns>Random alphanumeric string.</returns>
        public static string SecureRandomAlphanumericString(int length)
        {
            using (var rng = new RNGCryptoServiceProvider()) 
            {
                return rng.GetRandomAlphanumericString(length);
            }
        }

        public static string GetRandomAlphanumericString(this RandomNumberGenerator rng, int length) 
        {
            var intBytes = new byte[4];
            var output = new char[length];

            for (var i = 0; i < length; i++)
            {
                rng.GetBytes(intBytes);
                // The remainder of a negative Int32 lies in -35..0, so Math.Abs maps it into
                // 0..35. For example, -37 gives -1, then index 1, which is 'B'.
                var randomInt = Math.Abs(BitConverter.ToInt32(intBytes, 0) % AllowedCharacters.Length);
                output[i] = AllowedCharacters[randomInt];
            }

            return new string(output);
        }

        internal static byte[] GetUnixTimeBytes(this long unixTime)
        {
            // Writes the low 32 bits in big-endian order and drops any higher bits. Example:
            // 0x12345678 gives the bytes 12 34 56 78.
            return new byte[]
            {
                (byte) (unixTime >> 24),
                (byte) (unixTime >> 16),
                (byte) (unixTime >> 8),
                (byte) (unixTime)
            };
        }
    }
}
