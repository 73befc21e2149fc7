/*
 * Decides whether a text encoding may be swapped for UTF-8 without changing how many characters a
 * piece of text takes up. Single-byte code pages, the shared UTF-8 and UTF-7 instances, Shift_JIS
 * and Big5 are refused, and every other encoding is accepted.
 */
using System;
using System.Text;
using System.Globalization;

namespace cfDEPv
{
    /// <summary>
    /// Encoding helper class
    /// </summary>
    internal sealed class EncodingHelper
    {
        /// <summary>
        /// Private constructor.
        /// 
        /// Tanks to this private constructor
        /// no one can create an instance of this class.
        /// </summary>
        private EncodingHelper() { }

        /// <summary>
        /// Returns true if the specified encoding can be safely converted to UTF-8.
        /// </summary>
        /// <param name="e">encoding</param>
        /// <returns>True if the specified encoding can be safely converted to UTF-8.</returns>
        public static bool CanUseUtf8(Encoding e)
        {
            // single-byte table encodings operate in one byte = one character principle.
            // Internally, table encodings transfer text into UCS-2, where .NET
            // normalizes compound and similar chcaracters (e.g. ligature), and then
            // converts it back to single-byte characters from target encoding (more or less)
            // unchanged.
            // Save e.g. ae ligature (0xE6) would become ae only (0x61 0x65).
            // Using UTF8 in such a situation is not a good idea, since a character-count
            // ratio is changed, which can lead to incorrect text alignment,
            // etc.
            if (IsSingleByte(e))
            {   // we're single-byte, can't UTF8
                // Checked first because any single-byte code page is refused whatever its name, so
                // the name comparisons below only ever see multi-byte encodings.
                return false;
            }

            // Compared by reference, so only the shared instances returned by Encoding.UTF8 and
            // Encoding.UTF7 match here, not separately constructed encoder objects.
            if (Object.ReferenceEquals(e, Encoding.UTF8)) return false;
            if (Object.ReferenceEquals(e, Encoding.UTF7)) return false;
            // multi-byte mapping tables
            if (String.Compare("shift_jis", e.WebName, true, CultureInfo.InvariantCulture) == 0) return false;
            // WebName is compared ignoring case with the invariant culture, so "BIG5" and "big5"
            // both match.
            if (String.Compare(      "big5", e.WebName, true, CultureInfo.InvariantCulture) == 0) return false;

            // Reached only by multi-byte encodings other than the four refused above.
            return true;
        }

        /// <summary>
        /// Determines whether the specified encoding is single-byte codepage.
        /// </summary>
        /// <param name="e">encoding</param>
        /// <returns>
        /// true if the specified encoding is single-byte codepage, false otherwise.
        /// </returns>
        public static bool IsSingleByte(Encoding e)
        {
            // Relies on the encoding's own IsSingleByte flag.
            return e.IsSingleByte;
        }
    }
}
