/*
 * Works out the text encoding of a file on disk and maps encoding names to Encoding objects.
 * GetEncodingType reads at most the first 8192 bytes and reports NONE for an empty file. Otherwise
 * it looks for a byte order mark and, failing that, tests whether the bytes form multi-byte UTF-8.
 * GetEncoding turns that name into an Encoding through GetEncodingFromType, which yields null for
 * NONE. The name constants at the end are shared by detection, GetPredefinedEncodings and
 * GetEncodingFromType, which compares names in upper case. UTF-32 is recognised by its mark but
 * refused when turned into an Encoding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Codice.Client.Common
{
    public class EncodingManager
    {
        /// <summary>
        /// Built once on first use and then reused. UTF8Encoding(false) has no preamble, so text
        /// written with it starts without a byte order mark, unlike Encoding.UTF8.
        /// </summary>
        public static Encoding UTF8WithoutBOM
        {
            get
            {
                if (mUTF8WithoutBOM == null)
                {
                    mUTF8WithoutBOM = new UTF8Encoding(false);
                }

                return mUTF8WithoutBOM;
            }
        }

        /// <summary>
        /// Returns null when the file is empty or unreadable, or when it shows neither a mark nor
        /// non-ASCII UTF-8, so callers need a fallback. A UTF-32 mark makes this throw.
        /// </summary>
        public static Encoding GetEncoding(string fileName)
        {
            string type = GetEncodingType(fileName);

            return GetEncodingFromType(type);
        }

        public static string GetEncodingType(string fileName)
        {
            bool unused;
            return GetEncodingType(fileName, out unused);
        }

        /// <summary>
        /// bEmptyFile is true only for a zero-length file that opened. A file that could not be
        /// opened yields null data with bEmptyFile false, and it falls through both checks to NONE.
        /// </summary>
        public static string GetEncodingType(string fileName, out bool bEmptyFile)
        {
            byte[] data = GetDataForEncodingDetection(fileName, out bEmptyFile);

            if (bEmptyFile)
                return TEXT_ENCODING_NONE;

            // Done before the content test, so a marked file is named by its mark: for example EF
            // BB BF gives UTF8BOM, whose Encoding writes the mark back.
            string encoding = GetEncodingFromBOM(data);

            if (encoding != TEXT_ENCODING_NONE)
            {
                return encoding;
            }

            return GetEncodingFromContent(data);
        }

        public static List<EncodingUserInfo> GetSystemEncodings()
        {
            List<EncodingUserInfo> encodings = EncodingUserInfo.GetEncodings();

            encodings.Sort(new EncodingNameComparer());

            return encodings;
        }

        /// <summary>
        /// ANSI, UTF8BOM and the UTF-32 names are accepted by GetEncodingFromType but are not
        /// offered here.
        /// </summary>
        public static string[] GetPredefinedEncodings()
        {
            ArrayList predefinedEncodings = new ArrayList();

            predefinedEncodings.Add(TEXT_ENCODING_NONE);
            predefinedEncodings.Add(TEXT_ENCODING_ASCII);
            predefinedEncodings.Add(TEXT_ENCODING_UTF16_BIG_ENDIAN);
            predefinedEncodings.Add(TEXT_ENCODING_UTF16_LITTLE_ENDIAN);
            predefinedEncodings.Add(TEXT_ENCODING_UTF7);
            predefinedEncodings.Add(TEXT_ENCODING_UTF8);

            return (string[])predefinedEncodings.ToArray(typeof(string));
        }

        public static Encoding GetEncodingFromType(string type)
        {
            if (type == null || type == string.Empty)
                return null;

            // Matching ignores case because every constant is upper case; for example "utf8"
            // becomes "UTF8" and yields the encoding without a mark.
            switch (type.ToUpper())
            {
                case TEXT_ENCODING_NONE:
                    return null;

                case TEXT_ENCODING_ANSI:
                    return Encoding.Default;

                case TEXT_ENCODING_ASCII:
                    return Encoding.ASCII;

                case TEXT_ENCODING_UTF16_BIG_ENDIAN:
                    return Encoding.BigEndianUnicode;

                case TEXT_ENCODING_UTF16_LITTLE_ENDIAN:
                    return Encoding.Unicode;

                case TEXT_ENCODING_UTF7:
                    return Encoding.UTF7;

                case TEXT_ENCODING_UTF8:
                    return UTF8WithoutBOM;

                case TEXT_ENCODING_UTF8_WITH_BOM:
                    return Encoding.UTF8;

                // UTF-32 in either byte order can be named by GetEncodingFromBOM, but it is
                // refused here with an exception.
                case TEXT_ENCODING_UTF32_LITTLE_ENDIAN:
                case TEXT_ENCODING_UTF32_BIG_ENDIAN:
                    throw CreateException(Encoding.UTF32.EncodingName);

                default:
                    // Any other name is looked up by the framework, which throws for a name it
                    // does not know. A name that resolves to an encoding with the same
                    // EncodingName as Encoding.UTF32 is refused like the names above.
                    Encoding encoding = Encoding.GetEncoding(type);
                    if (encoding.EncodingName.Equals(Encoding.UTF32.EncodingName))
                        throw CreateException(encoding.EncodingName);

                    return encoding;
            }
        }

        static Exception CreateException(string encodingName)
        {
            return new Exception(string.Format(
                "Encoding error {0}", encodingName));
        }

        /// <summary>
        /// Returns the first min(length, 8192) bytes: a 10,000-byte file gives 8,192 bytes and a
        /// 100-byte file gives 100. The StreamReader is used only for its underlying stream, so
        /// nothing is decoded here, and the finally block closes it on every path. A failure to
        /// open or read returns null.
        /// </summary>
        static byte[] GetDataForEncodingDetection(string fileName, out bool bEmptyFile)
        {
            System.IO.StreamReader reader = null;
            bEmptyFile = false;

            try
            {
                reader = new System.IO.StreamReader(fileName);

                int maxFileBytesToRead = (int)Math.Min(reader.BaseStream.Length, MAX_CHECK_SIZE);

                byte[] data = new byte[maxFileBytesToRead];

                bEmptyFile = maxFileBytesToRead == 0;

                reader.BaseStream.Read(data, 0, data.Length);

                return data;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Exact 2- and 3-byte files are handled first because the later checks read up to index 3
        /// and would overflow.
        /// </summary>
        static string GetEncodingFromBOM(byte[] data)
        {
            // Fewer than two bytes cannot hold any mark; this also covers the null returned for an
            // unreadable file.
            if (data == null || data.Length < 2)
            {
                return TEXT_ENCODING_NONE;
            }

            if (data.Length == 2)
            {
                if (IsUtf16BigEndianBOM(data))
                    return TEXT_ENCODING_UTF16_BIG_ENDIAN;

                if (IsUtf16LittleEndianBOM(data))
                    return TEXT_ENCODING_UTF16_LITTLE_ENDIAN;

                return TEXT_ENCODING_NONE;
            }

            if (data.Length == 3)
            {
                if (IsUtf8BOM(data))
                    return TEXT_ENCODING_UTF8_WITH_BOM;

                return TEXT_ENCODING_NONE;
            }

            // Order matters from here on. The UTF-32 little-endian mark FF FE 00 00 begins with
            // the UTF-16 little-endian mark FF FE, so UTF-32 is tested first; otherwise such a
            // file would be reported as UTF-16.
            if (IsUtf32LittleEndianBOM(data))
                return TEXT_ENCODING_UTF32_LITTLE_ENDIAN;

            if (IsUtf32BigEndianBOM(data))
                return TEXT_ENCODING_UTF32_BIG_ENDIAN;

            if (IsUtf16LittleEndianBOM(data))
                return TEXT_ENCODING_UTF16_LITTLE_ENDIAN;

            if (IsUtf16BigEndianBOM(data))
                return TEXT_ENCODING_UTF16_BIG_ENDIAN;

            if (IsUtf8BOM(data))
                return TEXT_ENCODING_UTF8_WITH_BOM;

            if (IsUtf7BOM(data))
                return TEXT_ENCODING_UTF7;

            return TEXT_ENCODING_NONE;
        }

        /// <summary>
        /// Matches a four-byte mark whose first three bytes are fixed and whose fourth byte may
        /// take any of four values. It reads index 3, so it is only reached with at least four
        /// bytes.
        /// </summary>
        static bool IsUtf7BOM(byte[] data)
        {
            if (data[0] != 0x2b || (data[1] != 0x2f || data[2] != 0x76) ||
                (data[3] != 0x38 && data[3] != 0x39 && data[3] != 0x2b && data[3] != 0x2f))
            {
                return false;
            }

            return true;
        }

        static bool IsUtf8BOM(byte[] data)
        {
            // first byte must be 0xEF
            // second byte must be 0xBB
            // third byte must be 0xBF

            if (data[0] == 0xef && data[1] == 0xbb && data[2] == 0xbf)
                return true;

            return false;
        }

        static bool IsUtf16BigEndianBOM(byte[] data)
        {
            // first byte must be 0xFE
            // second byte must be 0xFF

            if (data[0] == 0xfe && data[1] == 0xff)
                return true;

            return false;
        }

        static bool IsUtf16LittleEndianBOM(byte[] data)
        {
            // first byte is 0xFF
            // second byte is 0xFE

            if (data[0] == 0xff && data[1] == 0xfe)
                return true;

            return false;
        }

        static bool IsUtf32BigEndianBOM(byte[] data)
        {
            // first 2 bytes must be 0x00
            // third byte must be 0xFE
            // fourth byte must be 0xFF

            if (data[0] == 0x00 && data[1] == 0x00 &&
                data[2] == 0xfe && data[3] == 0xff)
                return true;

            return false;
        }

        static bool IsUtf32LittleEndianBOM(byte[] data)
        {
            // first byte must be 0xFF
            // second byte must be 0xFE
            // third byte must be 0x00
            // fourth byte must be 0x00

            if (data[0] == 0xff && data[1] == 0xfe && 
                data[2] == 0x00 && data[3] == 0x00)
                return true;

            return false;
        }

        static string GetEncodingFromContent(byte[] data)
        {
            if (data == null || data.Length == 0)
                return TEXT_ENCODING_NONE;

            if (IsUtf8Content(data))
                return TEXT_ENCODING_UTF8;

            return TEXT_ENCODING_NONE;
        }

        /// <summary>
        /// Walks the bytes as UTF-8 sequences. A lead byte's top bits give the sequence length (4,
        /// 3 or 2 bytes), each following byte must match 10xxxxxx, and the index then jumps past
        /// the whole sequence. For example, in C3 A9 the value C3 &amp; E0 is C0, a two-byte lead,
        /// and A9 &amp; C0 is 80, a continuation byte, so the index moves by 2 and the data counts
        /// as non-ASCII.
        /// </summary>
        static bool IsUtf8Content(byte[] data)
        {
            bool bOnlyAscii = true;
            int index = 0;

            while (index < data.Length)
            {
                byte currentByte = data[index];
                // Past the end of a whole file, lookahead bytes read as empty and reject UTF-8. A
                // full MAX_CHECK_SIZE buffer may cut a sequence that goes on in the file, so there
                // they read as continuation bytes.
                byte pastEnd = (data.Length == MAX_CHECK_SIZE) ? BYTE_10xxxxxx : BYTE_EMPTY;
                // For example, a 5-byte file ending in E2 82 has E2 at index 3. Index + 2 is 5,
                // past the end, so nextNextByte reads as 00, fails Is10xxxxxx, and the file is not
                // taken as UTF-8.
                byte nextByte = (index + 1 >= data.Length) ? pastEnd : data[index + 1];
                byte nextNextByte = (index + 2 >= data.Length) ? pastEnd : data[index + 2]; 
                byte lastByte = (index + 3 >= data.Length) ? pastEnd : data[index + 3];

                if (Is11110xxx(currentByte))
                {
                    // if the 5 bit exists, then must be 3 next bytes: 
                    if (!Is10xxxxxx(nextByte) || !Is10xxxxxx(nextNextByte) || !Is10xxxxxx(lastByte))
                        return false;

                    index += 4;
                    bOnlyAscii = false;
                    continue;
                }

                if (Is1110xxxx(currentByte))
                {
                    // if the 4 bit exists, then must be 2 next bytes: 
                    if (!Is10xxxxxx(nextByte) || !Is10xxxxxx(nextNextByte))
                        return false;

                    index += 3;
                    bOnlyAscii = false;
                    continue;
                }

                if (Is110xxxxx(currentByte))
                {
                    // if the 3 bit exists, then must be 1 next bytes: 
                    if (!Is10xxxxxx(nextByte))
                        return false;

                    index += 2;
                    bOnlyAscii = false;
                    continue;
                }

                // What is left here is either a continuation byte with no lead or a byte 11111xxx,
                // and neither may start a sequence.
                if (!Is0xxxxxxx(currentByte))
                {
                    return false;
                }

                index++;
            }

            // Data with no multi-byte sequence gives false, so pure ASCII text is typed NONE
            // rather than UTF8, and GetEncoding returns null for it.
            if (bOnlyAscii)
            {
                // Pure ASCII.
                return false;
            }

            // Utf8 check valid.
            return true;
        }

        /// <summary>
        /// Each test masks off the low bits and compares the kept high bits with the pattern in its
        /// name: 0xF5 &amp; 0xF8 is 0xF0, so 0xF5 is a four-byte lead.
        /// </summary>
        static bool Is11110xxx(byte b)
        {
            return (b & BITS_5_MASK) == BYTE_11110xxx;
        }

        static bool Is1110xxxx(byte b)
        {
            return (b & BITS_4_MASK) == BYTE_1110xxxx;
        }

        static bool Is110xxxxx(byte b)
        {
            return (b & BITS_3_MASK) == BYTE_110xxxxx;
        }

        static bool Is10xxxxxx(byte b)
        {
            return (b & BITS_2_MASK) == BYTE_10xxxxxx;
        }

        static bool Is0xxxxxxx(byte b)
        {
            return (b & BITS_1_MASK) == BYTE_0xxxxxxx;
        }

        /// <summary>
        /// Backing field for UTF8WithoutBOM; it stays null until first use.
        /// </summary>
        static Encoding mUTF8WithoutBOM = null;

        /// <summary>
        /// Upper bound on the bytes read for detection. IsUtf8Content also takes a buffer of
        /// exactly this length as the sign that the file goes on past it.
        /// </summary>
        const int MAX_CHECK_SIZE = 8192;

        const byte BITS_1_MASK = 0x80;
        const byte BITS_2_MASK = 0xC0;
        const byte BITS_3_MASK = 0xE0;
        const byte BITS_4_MASK = 0xF0;
        const byte BITS_5_MASK = 0xF8;

        const byte BYTE_0xxxxxxx = 0x00;
        const byte BYTE_10xxxxxx = 0x80;
        const byte BYTE_110xxxxx = 0xC0;
        const byte BYTE_1110xxxx = 0xE0;
        const byte BYTE_11110xxx = 0xF0;

        /// <summary>
        /// Lookahead value past the end of a whole file. Since 00 fails Is10xxxxxx, a sequence cut
        /// off by the file's end is rejected.
        /// </summary>
        const byte BYTE_EMPTY = 0x00;

        /// <summary>
        /// Public, unlike the other names, and returned for empty, unreadable or undetected files.
        /// </summary>
        public const string TEXT_ENCODING_NONE = "NONE";
        internal const string TEXT_ENCODING_ANSI = "ANSI";
        internal const string TEXT_ENCODING_ASCII = "ASCII";
        internal const string TEXT_ENCODING_UTF16_BIG_ENDIAN = "BIGENDIAN";
        internal const string TEXT_ENCODING_UTF16_LITTLE_ENDIAN = "UNICODE";
        internal const string TEXT_ENCODING_UTF32_BIG_ENDIAN = "UTF32BE";
        internal const string TEXT_ENCODING_UTF32_LITTLE_ENDIAN = "UTF32LE";
        internal const string TEXT_ENCODING_UTF7 = "UTF7";
        internal const string TEXT_ENCODING_UTF8 = "UTF8";
        internal const string TEXT_ENCODING_UTF8_WITH_BOM = "UTF8BOM";
    }
}
