/*
 * Helpers for serial display devices reached through a CSerial port: digit, hex, text and code
 * page conversions, tables that map code pages, country names and device names to one another,
 * parsers for device replies, and routines that identify a device and upload firmware to it. The
 * upload routines and CKBuad_Firmware open the port themselves and close it in a finally block,
 * while CBsetting and GetCodepage_1D4970 need a port that is already open. Upload progress goes
 * through a ref int: -2 while connecting, -1 during the handshake, 0 to 100 per block, and 0 again
 * on exit. Code page tables chain: Country2Acp gives a code page, CP2Num a table number,
 * Country2str its name.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace IXVEVO
{
    internal class PosDisplayTools
    {
        // Methods
        public static string aInt2String(string spr, int[] iArr)
        {
            // Joins the numbers with spr after every element, including the last: {1, 2} with ","
            // gives "1,2,", and an empty array gives "".
            string num = "";
            int num2 = iArr.Length - 1;
            for (int i = 0; i <= num2; i++)
            {
                num = string.Concat(num, iArr[i].ToString(), spr);
            }
            return num;
        }

        /// <summary>
        /// Splits on any of the separators, drops empty pieces and reads each piece with ToInt,
        /// which keeps only its digits: "12,a3,,4" split on "," gives {12, 3, 4}.
        /// </summary>
        public static int[] SplitToIntArray(string sIn, string[] spr)
        {
            string[] strArray = sIn.Split(spr, StringSplitOptions.RemoveEmptyEntries);
            int[] numArray = new int[strArray.Length];

            int num2 = strArray.Length - 1;

            for (int i = 0; i <= num2; i++)
            {
                numArray[i] = ToInt(strArray[i]);
            }

            return numArray;
        }

        /// <summary>
        /// Returns a new array one longer than sT1 with sT2 appended, leaving sT1 unchanged; a null
        /// sT1 yields a one-element array.
        /// </summary>
        public static string[] Combine(string[] sT1, string sT2)
        {
            string[] array;
            if (sT1 == null)
            {
                array = new string[]
				{
					sT2
				};
                return array;
            }
            array = new string[sT1.Length + 1];
            int num2 = sT1.Length - 1;
            for (int i = 0; i <= num2; i++)
            {
                array[i] = sT1[i];
            }
            array[sT1.Length] = sT2;
            return array;
        }

        /// <summary>
        /// Walks the text in groups of four characters and swaps the two halves of each group, so
        /// "4100" becomes "0041"; the length must be a multiple of four or Substring throws.
        /// </summary>
        public static string Text2Unicode(string InS)
        {
            string str = "";
            for (int i = 0; i < InS.Length; i += 4)
            {
                string part = InS.Substring(i, 4);
                str = str + part.Substring(2, 2) + part.Substring(0, 2);
            }
            return str;
        }

        /// <summary>
        /// Reverses ENString: each comma-separated number is read with ToInt and start is
        /// subtracted to get the character code, so "68,69," with start 3 gives "AB". ToInt ignores
        /// a minus sign, so only non-negative values come back as written.
        /// </summary>
        public static string DEString(string sData, int start)
        {
            string[] separator = new string[] { "," };
            string[] strArray = sData.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            int num3 = 0;
            string str = "";
            for (int i = 0; i < strArray.Length; i++)
            {
                num3 = ToInt(strArray[i]);
                str += ((char)(num3 - start)).ToString();
            }
            return str;
        }

        /// <summary>
        /// Writes each character code plus start followed by a comma, including after the last
        /// character: "AB" with start 3 gives "68,69,".
        /// </summary>
        public static string ENString(string sData, int start)
        {
            int num = 0;
            string str = "";

            for (int i = 0; i < sData.Length; i++)
            {
                num = sData[i];
                str = str + (num + start).ToString() + ",";
            }

            return str;
        }

        /// <summary>
        /// Counts every LF (10) byte and, of those, the ones followed directly by a VT (11),
        /// jumping over the byte after each LF. Returns true when fewer than 80% of the LFs are
        /// followed by VT: with 5 LFs, 3 VTs gives true (3 &lt; 4) and 4 VTs gives false. No LF at
        /// all gives false (0 &lt; 0), and an LF as the final byte reads past the end, which the
        /// catch turns into false.
        /// </summary>
        public static bool CheckCodepage0D(byte[] T)
        {
            try
            {
                int examined = 0;
                int erroneous = 0;

                for (int i = 0; i < T.Length; i++)
                {
                    if (T[i] == 10)
                    {
                        i++;
                        examined++;
                        if (T[i] == 11)
                        {
                            i++;
                            erroneous++;
                        }
                    }
                }

                return erroneous < examined * 0.8;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Maps a code page to a device table number; every result is a key of Country2str, which
        /// names it back as "CP" plus the input, so 850 gives 2 and Country2str(2) gives "CP850".
        /// Unlisted code pages fall through to 0, the same value as 437.
        /// </summary>
        public static int CP2Num(int CP)
        {
            switch (CP)
            {
                case 437:
                    {
                        return 0;
                    }
                case 720:
                    {
                        return 32;
                    }
                case 737:
                    {
                        return 14;
                    }
                case 775:
                    {
                        return 33;
                    }
                case 850:
                    {
                        return 2;
                    }
                case 851:
                    {
                        return 11;
                    }
                case 852:
                    {
                        return 18;
                    }
                case 853:
                    {
                        return 12;
                    }
                case 855:
                    {
                        return 34;
                    }
                case 857:
                    {
                        return 13;
                    }
                case 858:
                    {
                        return 19;
                    }
                case 860:
                    {
                        return 3;
                    }
                case 861:
                    {
                        return 35;
                    }
                case 862:
                    {
                        return 36;
                    }
                case 863:
                    {
                        return 4;
                    }
                case 864:
                    {
                        return 37;
                    }
                case 865:
                    {
                        return 5;
                    }
                case 866:
                    {
                        return 17;
                    }
                case 869:
                    {
                        return 38;
                    }
                case 874:
                    {
                        return 21;
                    }
                case 932:
                    {
                        return 244;
                    }
                case 936:
                    {
                        return 242;
                    }
                case 949:
                    {
                        return 243;
                    }
                case 950:
                    {
                        return 241;
                    }
                case 997:
                    {
                        return 255;
                    }
                case 1250:
                    {
                        return 45;
                    }
                case 1251:
                    {
                        return 46;
                    }
                case 1252:
                    {
                        return 16;
                    }
                case 1253:
                    {
                        return 47;
                    }
                case 1254:
                    {
                        return 48;
                    }
                case 1255:
                    {
                        return 49;
                    }
                case 1256:
                    {
                        return 50;
                    }
                case 1257:
                    {
                        return 51;
                    }
                case 1258:
                    {
                        return 52;
                    }
            }

            return 0;
        }

        /// <summary>
        /// Names a table number as a code page string; 1 is the only key CP2Num never produces, and
        /// any unlisted number comes back as its decimal text.
        /// </summary>
        public static string Country2str(int CP)
        {
            switch (CP)
            {
                case 0:
                    return "CP437";
                case 1:
                    return "Katakana";
                case 2:
                    return "CP850";
                case 3:
                    return "CP860";
                case 4:
                    return "CP863";
                case 5:
                    return "CP865";
                case 11:
                    return "CP851";
                case 12:
                    return "CP853";
                case 13:
                    return "CP857";
                case 14:
                    return "CP737";
                case 16:
                    return "CP1252";
                case 17:
                    return "CP866";
                case 18:
                    return "CP852";
                case 19:
                    return "CP858";
                case 21:
                    return "CP874";
                case 32:
                    return "CP720";
                case 33:
                    return "CP775";
                case 34:
                    return "CP855";
                case 35:
                    return "CP861";
                case 36:
                    return "CP862";
                case 37:
                    return "CP864";
                case 38:
                    return "CP869";
                case 45:
                    return "CP1250";
                case 46:
                    return "CP1251";
                case 47:
                    return "CP1253";
                case 48:
                    return "CP1254";
                case 49:
                    return "CP1255";
                case 50:
                    return "CP1256";
                case 51:
                    return "CP1257";
                case 52:
                    return "CP1258";
                case 241:
                    return "CP950";
                case 242:
                    return "CP936";
                case 243:
                    return "CP949";
                case 244:
                    return "CP932";
                case 255:
                    return "CP997";
            }

            return CP.ToString();
        }

        /// <summary>
        /// The name is lower-cased first, so input case does not matter, but it must match one of
        /// the labels exactly as spelled here. Several names share a code page, "katakana" gives
        /// 9320 (the value CheckCountry names "Katakana"), and anything unlisted gives 0. A null
        /// name throws.
        /// </summary>
        public static int Country2Acp(string Country)
        {
            Country = Country.ToLower();

            switch (Country)
            {
                case "us english":
                    {
                        return 437;
                    }
                case "multilingual latin 1/western european":
                    {
                        return 850;
                    }
                case "bosnia":
                case "croatian":
                case "hungarian":
                case "polish":
                case "romanian":
                case "slovene":
                case "slovak":
                case "latin 2/central european":
                    {
                        return 852;
                    }
                case "cyrilic":
                    {
                        return 855;
                    }
                case "cp850 + euro symbol":
                case "850+euro sign":
                    {
                        return 858;
                    }
                case "french canadian":
                case "fr canadian":
                    {
                        return 863;
                    }
                case "arabic/midedle east":
                    {
                        return 864;
                    }
                case "nordic":
                    {
                        return 865;
                    }
                case "slavonic/russia":
                case "russia":
                case "russian":
                    {
                        return 866;
                    }
                case "thai":
                    {
                        return 874;
                    }
                case "japan":
                case "japanese":
                    {
                        return 932;
                    }
                case "simplified chinese":
                    {
                        return 936;
                    }
                case "korean":
                    {
                        return 949;
                    }
                case "traditional chinese":
                    {
                        return 950;
                    }
                case "unicode":
                    {
                        return 997;
                    }
                case "central european":
                    {
                        return 1250;
                    }
                case "cyrillic":
                    {
                        return 1251;
                    }
                case "latin 1/western european":
                case "int'l english":
                case "bulgaria":
                case "czech":
                case "denmark i":
                case "denmark ii":
                case "danish":
                case "dutch":
                case "faroese":
                case "finnish":
                case "flemish":
                case "france":
                case "french":
                case "germany":
                case "german":
                case "icelandic":
                case "indonesian":
                case "irish":
                case "italian":
                case "norway":
                case "norwegian":
                case "portuguese":
                case "spain":
                case "spanish":
                case "sweden":
                case "swedish":
                    {
                        return 1252;
                    }
                case "greek":
                    {
                        return 1253;
                    }
                case "turkish":
                    {
                        return 1254;
                    }
                case "hebrew":
                    {
                        return 1255;
                    }
                case "arabic":
                    {
                        return 1256;
                    }
                case "baltic":
                case "estonian":
                case "latvian":
                case "lithuanian":
                    {
                        return 1257;
                    }
                case "vietnamese":
                    {
                        return 1258;
                    }
                case "katakana":
                    {
                        return 9320;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Names a code page for display; unlisted values give "". The names are not a strict
        /// inverse of Country2Acp: 737 gives "Greek", which Country2Acp maps to 1253, and 775, 857,
        /// 860, 861 and 862 likewise map back to other numbers.
        /// </summary>
        public static string CheckCountry(int CP)
        {
            switch (CP)
            {
                case 437:
                    return "US English";
                case 737:
                    return "Greek";
                case 775:
                    return "Baltic";
                case 850:
                    return "Multilingual Latin 1/Western European";
                case 852:
                    return "Latin 2/Central European";
                case 855:
                    return "Cyrilic";
                case 857:
                    return "Turkish";
                case 858:
                    return "CP850 + Euro symbol";
                case 860:
                    return "Portuguese";
                case 861:
                    return "Icelandic";
                case 862:
                    return "Hebrew";
                case 863:
                    return "French Canadian";
                case 864:
                    return "Arabic/Midedle East";
                case 865:
                    return "Nordic";
                case 866:
                    return "Russian";
                case 874:
                    return "Thai";
                case 932:
                    return "Japanese";
                case 936:
                    return "Simplified Chinese";
                case 949:
                    return "Korean";
                case 950:
                    return "Traditional Chinese";
                case 997:
                    return "Unicode";
                case 1250:
                    return "Central European";
                case 1251:
                    return "Cyrillic";
                case 1252:
                    return "Latin 1/Western European";
                case 1253:
                    return "Greek";
                case 1254:
                    return "Turkish";
                case 1255:
                    return "Hebrew";
                case 1256:
                    return "Arabic";
                case 1257:
                    return "Baltic";
                case 1258:
                    return "Vietnamese";
                case 9320:
                    return "Katakana";
            }

            return "";
        }

        /// <summary>
        /// Maps an exact, case-sensitive device or port name to one of the family keys "LD220",
        /// "LCM220", "LD960", "LCM960", "LD380", "LM300", "TD650" or "TD620"; anything not listed
        /// gives "". Different spellings and underscore-prefixed forms of one device each need
        /// their own case because matching is exact.
        /// </summary>
        public static string CheckDeviceModel(string strDeviceName)
        {
            switch (strDeviceName)
            {
                case "LD220":
                case "LD230":
                case "LD240":
                case "LD280":
                case "LD720":
                case "LM200":
                case "IXVEVO POS POLE DISPLAY":
                case "IXVEVO POS Pole Display":
                case "03f0_3524":
                case "03f0_4349":
                    return "LD220";
                case "LCM220":
                case "LM220":
                case "HP_LCM220_Display":
                case "HPLCM220Display":
                case "03f0_3139":
                    return "LCM220";
                case "LD960":
                case "LD901":
                case "LM900":
                case "HPPOSCCPOLEDISPLAY":
                case "HPPOSCCPoleDisplay":
                case "03f0_0b39":
                case "03f0_4439":
                    return "LD960";
                case "LCM960":
                case "LCM940":
                case "LCM760":
                case "LM960":
                case "LM940":
                case "LM920":
                case "LM760":
                case "LM930":
                case "LM730":
                case "HP_LM940_Display":
                case "HP_LCM960_Display":
                case "IXVEVO LCM960 Display":
                case "HPLCM960Display":
                case "HPLM940Display":
                case "IXVEVO LM920 Display":
                case "03f0_3239":
                case "03f0_5039":
                case "03f0_026B":
                    return "LCM960";
                case "LD380":
                    return "LD380";
                case "LM300":
                case "_LM300":
                    return "LM300";
                case "TD330":
                case "TD650":
                case "_TD330":
                case "_TD650":
                case "TD680":
                case "_TD680":
                    return "TD650";
                case "TD620":
                case "_TD620":
                    return "TD620";
            }

            return "";
        }

        /// <summary>
        /// Substring fallback for names CheckDeviceModel does not match exactly. Tests run in order
        /// and the first hit wins, so a name containing both "TD620" and "TD650" gives "TD620".
        /// Results can differ from CheckDeviceModel: "LM900" gives "LCM960" here but "LD960" there.
        /// The last two tests look only for digits and pick the LD family when "LD" also appears,
        /// so "XY-220" gives "LCM220".
        /// </summary>
        public static string ReCheckDeviceModel(string sName)
        {
            if (sName.Contains("LD220") || sName.Contains("LD230") || sName.Contains("LD240") || sName.Contains("LD720")
                || sName.Contains("LD280") || sName.Contains("LM200") || sName.Contains("IXVEVO USB-to-Serial Comm Port"))
            {
                return "LD220";
            }
            if (sName.Contains("LCM220"))
            {
                return "LCM220";
            }
            if (sName.Contains("LD960") || sName.Contains("LD901") || sName.Contains("IXVEVO VFD Display"))
            {
                return "LD960";
            }
            if (sName.Contains("LM730") || sName.Contains("LCM960") || sName.Contains("LM930") || sName.Contains("LM920")
                || sName.Contains("LCM760") || sName.Contains("LM960") || sName.Contains("LM760") || sName.Contains("LM940")
                || sName.Contains("LCM940") || sName.Contains("LM900"))
            {
                return "LCM960";
            }
            if (sName.Contains("LD380"))
            {
                return "LD380";
            }
            if (sName.Contains("LM300"))
            {
                return "LM300";
            }
            if (sName.Contains("TD620"))
            {
                return "TD620";
            }
            if (sName.Contains("TD777") || sName.Contains("TD650") || sName.Contains("TD330") || sName.Contains("TD680"))
            {
                return "TD650";
            }
            if (sName.Contains("220"))
            {
                return sName.Contains("LD") ? "LD220" : "LCM220";
            }
            if (sName.Contains("900") || sName.Contains("940") || sName.Contains("960"))
            {
                return sName.Contains("LD") ? "LD960" : "LCM960";
            }
            return "";
        }

        /// <summary>
        /// Builds a number from the digit characters only and skips everything else, so "v1.2-3"
        /// gives 123, "-5" gives 5 and an empty or digit-free string gives 0.
        /// </summary>
        public static int ToInt(string T)
        {
            int value = 0;
            for (int i = 0; i < T.Length; i++)
            {
                if (char.IsNumber(T[i]))
                {
                    value = unchecked(value * 10) + (T[i] - 48);
                }
            }

            return value;
        }

        public static int ToInt(bool T)
        {
            return (T) ? 1 : 0;
        }

        /// <summary>
        /// Converts one ASCII digit byte to its value, '7' (55) giving 7; there is no range check,
        /// so a non-digit byte gives a value outside 0 to 9.
        /// </summary>
        public static int ToInt(byte T)
        {
            return T - 48;
        }

        /// <summary>
        /// Applies the digit-only parsing of ToInt(string) to each element, so {"a1", "", "2b3"}
        /// gives {1, 0, 23}.
        /// </summary>
        public static int[] ToInt(string[] T)
        {
            int[] numArray = new int[T.Length];

            for (int i = 0; i < T.Length; i++)
            {
                numArray[i] = 0;
                for (int k = 0; k < T[i].Length; k++)
                {
                    if (char.IsNumber(T[i][k]))
                    {
                        numArray[i] = unchecked(numArray[i] * 10) + (T[i][k] - 48);
                    }
                }
            }

            return numArray;
        }

        /// <summary>
        /// Reads the bytes as ASCII text, then keeps only the digits, so the bytes of "V12" give
        /// 12.
        /// </summary>
        public static int ToInt(byte[] T)
        {
            return ToInt(Encoding.ASCII.GetString(T));
        }

        /// <summary>
        /// Spaces are removed first and an odd length gets a trailing "0", so "AB C" becomes {0xAB,
        /// 0xC0}. Characters that are not hex digits count as 0 through To16I instead of throwing.
        /// </summary>
        public static byte[] ToByteArray(string HexString)
        {
            HexString = HexString.Replace(" ", "");
            if (HexString.Length % 2 == 1)
            {
                HexString += "0";
            }
            byte[] bytes = new byte[HexString.Length / 2];
            for (int i = 0; i < HexString.Length; i += 2)
            {
                bytes[i / 2] = (byte)((To16I(HexString[i]) << 4) + To16I(HexString[i + 1]));
            }
            return bytes;
        }

        /// <summary>
        /// Value of one hex digit in either case; any other character gives 0.
        /// </summary>
        private static int To16I(char hex)
        {
            if ((hex >= '0') && (hex <= '9'))
            {
                return hex - 48;
            }
            if ((hex >= 'A') && (hex <= 'F'))
            {
                return hex - 65 + 10;
            }
            if ((hex >= 'a') && (hex <= 'f'))
            {
                return hex - 97 + 10;
            }
            return 0;
        }

        /// <summary>
        /// Accumulates hex digits from the left, so "1F" gives 1 × 16 + 15 = 31; invalid characters
        /// count as 0 and an empty string gives 0.
        /// </summary>
        public static int HexStringToInt(string hex)
        {
            int value = 0;
            for (int i = 0; i < hex.Length; i++)
            {
                value = (value * 16) + To16I(hex[i]);
            }
            return value;
        }

        /// <summary>
        /// Two upper-case hex digits, e.g. 171 gives "AB"; the high digit is only right for values
        /// 0 to 255.
        /// </summary>
        public static string ToHexS(int value)
        {
            int high = value >> 4;
            int low = value & 15;
            return string.Concat(((char)To16S(high)).ToString(), ((char)To16S(low)).ToString());
        }

        /// <summary>
        /// Always two upper-case digits, so 10 gives "0A".
        /// </summary>
        public static string ToHexS(byte value)
        {
            int high = value >> 4;
            int low = value & 15;
            return string.Concat(((char)To16S(high)).ToString(), ((char)To16S(low)).ToString());
        }

        /// <summary>
        /// Concatenates two hex digits per byte with no separator: {0x0A, 0xFF} gives "0AFF", an
        /// empty array "".
        /// </summary>
        public static string ToHexString(byte[] data)
        {
            string str = "";
            for (int i = 0; i < data.Length; i++)
            {
                str += ToHexS(data[i]);
            }
            return str;
        }

        /// <summary>
        /// ASCII code of the hex digit for 0 to 15, '0' to '9' then 'A' to 'F'; any other value
        /// gives 0.
        /// </summary>
        private static int To16S(int digit)
        {
            if ((digit >= 0) && (digit <= 9))
            {
                return 48 + digit;
            }
            if ((digit >= 10) && (digit <= 15))
            {
                return 65 + digit - 10;
            }
            return 0;
        }

        /// <summary>
        /// Turns a device reply into display text starting at index start. An LF after index 0
        /// becomes a line break and the byte right after it is skipped; CBsetting reads those same
        /// bytes as per-line codes. With show set, a CR emits the byte before it as hex plus "-".
        /// Other bytes below 32 and the byte 170 are dropped; the rest become the character with
        /// the same code. Doubled breaks collapse and LF becomes CRLF, so {0x41, 0x0A, 0x05, 0x42}
        /// gives "A\r\nB".
        /// </summary>
        public static string ReadByte2Str(byte[] T, bool show = false, int start = 0)
        {
            string str = "";
            byte[] single = new byte[1];
            for (int i = start; i < T.Length; i++)
            {
                if ((T[i] == 10) && (i != 0))
                {
                    str += "\n";
                    i++;
                }
                else if (show && (T[i] == 13) && (i != 0))
                {
                    single[0] = T[i - 1];
                    str = str + BitConverter.ToString(single) + "-";
                }
                else if ((T[i] >= 32) && (T[i] != 170))
                {
                    str += Convert.ToChar(T[i]).ToString();
                }
            }
            return str.Replace("\n\n", "\n").Replace("\n", "\r\n");
        }

        /// <summary>
        /// Uploads an image in 126 blocks of 512 bytes. It first probes at 19200 baud with 0x55
        /// 0xAA; any reply other than 0x55 leads to a second sequence at iBund (errmsg through
        /// Check_return, then 0xAA), a 3 s pause and a reopen at 19200. The handshake then sends RD
        /// up to twice and needs 170 back. Bin must hold at least 64512 bytes. Any failed step
        /// returns false.
        /// </summary>
        public static bool UpdateLD220(byte[] Bin, CSerial serial, int iPort, int iBund, ref int Doing)
        {
            byte[] errmsg = new byte[] { 0x1b, 0xcc, 0xdd, 0x4c, 0x41, 0x42, 0x41, 0x55, 0x4c, 0x41, 0x42, 0x41, 0x55, 5, 6, 7, 8 };
            byte[] qbyte = new byte[1];
            byte[] RD = new byte[] { 0, 85, 170 };
            // Block frame of 519 bytes: a 5-byte header, 512 data bytes at indexes 5 to 516, and
            // 0x55 0xAA at 517 and 518. Header bytes 1 and 3 start at 250 and 251, the high bytes
            // of the first block's offset 64000 (250 × 256) and of its second half at 64256.
            byte[] dlcd = new byte[519];
            dlcd[0] = 1;
            dlcd[1] = 250;
            dlcd[2] = 0;
            dlcd[3] = 251;
            dlcd[4] = 255;
            dlcd[517] = 0x55;
            dlcd[518] = 170;

            try
            {
                Doing = -2;
                if (!serial.Open(iPort, 19200))
                {
                    return false;
                }

                serial.SendData(new byte[] { 0x55, 170 }, false);
                serial.ReadData(ref qbyte, 1, 500);
                if (qbyte[0] != 0x55)
                {
                    serial.Close();
                    if (!serial.Open(iPort, iBund))
                    {
                        return false;
                    }

                    if (!serial.Check_return(errmsg, 9, 1))
                    {
                        return false;
                    }
                    serial.SendData(ToByteArray("AA"), false);
                    serial.Close();
                    Thread.Sleep(3000);
                    if (!serial.Open(iPort, 19200))
                    {
                        return false;
                    }

                    serial.ClearComPortBuff();
                }

                // qbyte is primed with 0x55 so the first pass of the loop below always sends RD.
                Doing = -1;
                qbyte[0] = 0x55;

                // A pass sends RD only while the last reply was 0x55, and a 170 ends the loop
                // early; any other reply leaves both passes idle and the check after the loop
                // fails.
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    if (qbyte[0] == 0x55)
                    {
                        serial.SendData(RD, false);
                        serial.CheckComPortBuffSize(1, 0x1388);
                        serial.ReadData(ref qbyte, 1, 500);
                    }
                    else if (qbyte[0] == 170)
                    {
                        break;
                    }
                }

                if (qbyte[0] != 170)
                {
                    return false;
                }

                // Blocks go from the top of the image down: the offset starts at 64000 and drops
                // by 512 after every block but the last, reaching 0 at block 125 (64000 − 125 ×
                // 512).
                int lcd = 64000;

                for (int block = 0; block <= 125; block++)
                {
                    for (int i = 0; i < 512; i++)
                    {
                        dlcd[i + 5] = Bin[lcd + i];
                    }

                    if (!serial.Check_return(dlcd, 170, 1))
                    {
                        return false;
                    }

                    // Header bytes 1 and 3 fall by 2 in step with the 512-byte offset, ending at 0
                    // and 1 for the block at offset 0; skipping the decrement after the last block
                    // keeps them from wrapping.
                    if (block < 125)
                    {
                        lcd -= 512;
                        dlcd[1] -= 2;
                        dlcd[3] -= 2;
                    }
                    // block * 100 / 125 runs from 0 to 100; Application.DoEvents lets the form
                    // show it during the upload.
                    Doing = block * 100 / 125;
                    Application.DoEvents();
                }

                return true;
            }
            finally
            {
                // Runs on success, failure and exceptions alike, so the port is closed and Doing
                // is back at 0 after every return.
                serial.Close();
                Doing = 0;
            }
        }

        /// <summary>
        /// Uploads a 64 KB image in 240 pages of 256 bytes at the caller's baud rate. The start
        /// command sCMD must be acknowledged; if not, errmsg is sent, the code waits 1 s and tries
        /// sCMD once more. RD must then be acknowledged, and after the last page End is sent and
        /// its result returned. The port is closed and Doing reset on every exit.
        /// </summary>
        public static bool UpdateLD960(byte[] Bin, CSerial serial, int iPort, int iBund, ref int Doing)
        {
            byte[] RD = { 0, 0x55, 170 };
            byte[] sCMD = { 2, 0x55, 170 };
            byte[] End = { 5, 0x55, 170 };
            byte[] errmsg = { 0x1b, 0xea, 0x4c, 0x41, 0x42, 0x41, 0x55, 0x4c, 0x41, 0x42, 0x41, 0x55 };
            try
            {
                Doing = -2;
                bool flag = true;
                if (!serial.Open(iPort, iBund))
                {
                    return false;
                }
                serial.ClearComPortBuff();
                if (!serial.Check_return(sCMD, 170, 1))
                {
                    serial.SendData(errmsg, false);
                    Thread.Sleep(1000);
                    flag = serial.Check_return(sCMD, 170, 1);
                }
                Doing = -1;
                // flag stays false when the retried sCMD failed, which skips the RD check and ends
                // with false.
                flag = flag && serial.Check_return(RD, 170, 1);
                if (!flag)
                {
                    return false;
                }

                // Page frame of 262 bytes: command byte 1, then 0x55 0xAA, a three-byte big-endian
                // page offset at indexes 3 to 5 (index 3 always 0 here), and 256 data bytes from
                // index 6.
                byte[] dlcd = new byte[262];
                dlcd[0] = 1;
                dlcd[1] = 0x55;
                dlcd[2] = 170;
                // Pages go from the top down: page 0 is offset 65280 (0xFF00, header FF 00) and
                // page 239 is offset 4096 (0x1000), so Bin must be at least 65536 bytes and its
                // first 4096 bytes are not sent.
                for (int num2 = 0; num2 < 240; num2++)
                {
                    dlcd[3] = 0;
                    dlcd[4] = (byte)((65536 - 256 * (num2 + 1)) >> 8);
                    dlcd[5] = (byte)(65536 - 256 * (num2 + 1));
                    for (int i = 0; i < 256; i++)
                    {
                        dlcd[i + 6] = Bin[65536 - 256 * (num2 + 1) + i];
                    }

                    // Each page is offered up to three times (num3 0, 1, 2) before the whole
                    // upload gives up with false.
                    int num3 = 0;
                    while (true)
                    {
                        if (serial.Check_return(dlcd, 170, 1))
                        {
                            break;
                        }
                        if (num3 == 2)
                        {
                            return false;
                        }
                        num3++;
                    }
                    Doing = num2 * 100 / 240;
                    Application.DoEvents();
                }

                return serial.Check_return(End, 170, 1);
            }
            finally
            {
                serial.Close();
                Doing = 0;
            }
        }

        /// <summary>
        /// Same page protocol as UpdateLD960 for an image of 0x80000 bytes, but the port is first
        /// opened at 0x1c200 (115200) baud. If sCMD gets no acknowledgement there, the port is
        /// reopened at iBund, four zero bytes are sent, and errmsg must be acknowledged; only then
        /// is it reopened at 115200 and, after 2 s, sCMD retried. RD is checked with a third
        /// argument of 5 instead of 1.
        /// </summary>
        public static bool UpdateLCM960(byte[] Bin, CSerial serial, int iPort, int iBund, ref int Doing)
        {
            byte[] sCMD = { 2, 85, 170 };
            byte[] RD = { 0, 85, 170 };
            byte[] End = { 5, 85, 170 };
            byte[] errmsg = { 29, 73, 128, 76, 65, 66, 65, 85, 76, 65, 66, 65, 85 };
            try
            {
                Doing = -2;
                var flag = true;
                if (!serial.Open(iPort, 0x1c200))
                {
                    return false;
                }
                serial.ClearComPortBuff();
                if (!serial.Check_return(sCMD, 170, 1))
                {
                    serial.Close();
                    serial.Open(iPort, iBund);
                    serial.SendData(ToByteArray("00000000"), false);
                    serial.ClearComPortBuff();
                    flag = serial.Check_return(errmsg, 170, 1);
                    if (flag)
                    {
                        serial.Close();
                        serial.Open(iPort, 0x1c200);
                        Thread.Sleep(2000);
                        flag = serial.Check_return(sCMD, 170, 1);
                    }
                }
                Doing = -1;
                flag = flag && serial.Check_return(RD, 170, 5);
                if (!flag)
                {
                    return false;
                }
                var dlcd = new byte[262];
                dlcd[0] = 1;
                dlcd[1] = 0x55;
                dlcd[2] = 170;
                // Pages run from offset 0x7FF00 (k = 0, header bytes 07 FF 00) down to 0x3F00 (k =
                // 1983), so Bin must hold 0x80000 bytes and its first 0x3F00 bytes are not sent;
                // each page is tried up to three times.
                for (int k = 0; k < 1984; k++)
                {
                    int ucount = 0;
                    do
                    {
                        // The frame is rebuilt on every retry with the same offset and data, so a
                        // retry resends an identical page.
                        dlcd[3] = (byte)((0x80000 - 256 * (k + 1)) >> 16);
                        dlcd[4] = (byte)((0x80000 - 256 * (k + 1)) >> 8);
                        dlcd[5] = (byte)(0x80000 - 256 * (k + 1));
                        for (int i = 0; i < 256; i++)
                        {
                            dlcd[i + 6] = Bin[0x80000 - 256 * (k + 1) + i];
                        }
                        if (serial.Check_return(dlcd, 170, 1))
                        {
                            break;
                        }
                        if (ucount == 2)
                        {
                            return false;
                        }
                        ucount++;
                    } while (true);
                    Doing = k * 100 / 1984;
                    Application.DoEvents();
                }

                return serial.Check_return(End, 170, 1);
            }
            finally
            {
                serial.Close();
                Doing = 0;
            }
        }

        /// <summary>
        /// Decodes the Base64 text to bytes and reads them as UTF-16 little-endian
        /// (Encoding.Unicode); the Base64 is decoded twice, once for the bytes and once for their
        /// length, and invalid Base64 throws FormatException.
        /// </summary>
        private static string ProtectString(string str)
        {
            return Encoding.Unicode.GetString(Convert.FromBase64String(str), 0, Convert.FromBase64String(str).Length);
        }

        /// <summary>
        /// Maps a character code to its CP858 byte, e.g. 'é' (233) to 130 and the euro sign (8364)
        /// to 213. Any code not in the table, including plain ASCII below 128, gives 63, the '?'
        /// code, so this method does not pass ASCII through.
        /// </summary>
        public static byte UnicodeToCp858(char lByte)
        {
            switch (Convert.ToInt32(lByte))
            {
                case 199:
                    return 128;
                case 252:
                    return 129;
                case 233:
                    return 130;
                case 226:
                    return 131;
                case 228:
                    return 132;
                case 224:
                    return 133;
                case 229:
                    return 134;
                case 231:
                    return 135;
                case 234:
                    return 136;
                case 235:
                    return 137;
                case 232:
                    return 138;
                case 239:
                    return 139;
                case 238:
                    return 140;
                case 236:
                    return 141;
                case 196:
                    return 142;
                case 197:
                    return 143;
                case 201:
                    return 144;
                case 230:
                    return 145;
                case 198:
                    return 146;
                case 244:
                    return 147;
                case 246:
                    return 148;
                case 242:
                    return 149;
                case 251:
                    return 150;
                case 249:
                    return 151;
                case 255:
                    return 152;
                case 214:
                    return 153;
                case 220:
                    return 154;
                case 248:
                    return 155;
                case 163:
                    return 156;
                case 216:
                    return 157;
                case 215:
                    return 158;
                case 402:
                    return 159;
                case 225:
                    return 160;
                case 237:
                    return 161;
                case 243:
                    return 162;
                case 250:
                    return 163;
                case 241:
                    return 164;
                case 209:
                    return 165;
                case 170:
                    return 166;
                case 186:
                    return 167;
                case 191:
                    return 168;
                case 174:
                    return 169;
                case 172:
                    return 170;
                case 189:
                    return 171;
                case 188:
                    return 172;
                case 161:
                    return 173;
                case 171:
                    return 174;
                case 187:
                    return 175;
                case 9617:
                    return 176;
                case 9618:
                    return 177;
                case 9619:
                    return 178;
                case 9474:
                    return 179;
                case 9508:
                    return 180;
                case 193:
                    return 181;
                case 194:
                    return 182;
                case 192:
                    return 183;
                case 169:
                    return 184;
                case 9571:
                    return 185;
                case 9553:
                    return 186;
                case 9559:
                    return 187;
                case 9565:
                    return 188;
                case 162:
                    return 189;
                case 165:
                    return 190;
                case 9488:
                    return 191;
                case 9492:
                    return 192;
                case 9524:
                    return 193;
                case 9516:
                    return 194;
                case 9500:
                    return 195;
                case 9472:
                    return 196;
                case 9532:
                    return 197;
                case 227:
                    return 198;
                case 195:
                    return 199;
                case 9562:
                    return 200;
                case 9556:
                    return 201;
                case 9577:
                    return 202;
                case 9574:
                    return 203;
                case 9568:
                    return 204;
                case 9552:
                    return 205;
                case 9580:
                    return 206;
                case 164:
                    return 207;
                case 240:
                    return 208;
                case 208:
                    return 209;
                case 202:
                    return 210;
                case 203:
                    return 211;
                case 200:
                    return 212;
                case 8364:
                    return 213;
                case 205:
                    return 214;
                case 206:
                    return 215;
                case 207:
                    return 216;
                case 9496:
                    return 217;
                case 9484:
                    return 218;
                case 9608:
                    return 219;
                case 9604:
                    return 220;
                case 166:
                    return 221;
                case 204:
                    return 222;
                case 9600:
                    return 223;
                case 211:
                    return 224;
                case 223:
                    return 225;
                case 212:
                    return 226;
                case 210:
                    return 227;
                case 245:
                    return 228;
                case 213:
                    return 229;
                case 181:
                    return 230;
                case 254:
                    return 231;
                case 222:
                    return 232;
                case 218:
                    return 233;
                case 219:
                    return 234;
                case 217:
                    return 235;
                case 253:
                    return 236;
                case 221:
                    return 237;
                case 175:
                    return 238;
                case 180:
                    return 239;
                case 173:
                    return 240;
                case 177:
                    return 241;
                case 8215:
                    return 242;
                case 190:
                    return 243;
                case 182:
                    return 244;
                case 167:
                    return 245;
                case 247:
                    return 246;
                case 184:
                    return 247;
                case 176:
                    return 248;
                case 168:
                    return 249;
                case 183:
                    return 250;
                case 185:
                    return 251;
                case 179:
                    return 252;
                case 178:
                    return 253;
                case 9632:
                    return 254;
                case 160:
                    return 255;
            }
            return 63;
        }

        /// <summary>
        /// Looks up a fixed table of character codes and returns the device byte for each; 33139
        /// and 33249 both give 236, and any code not listed gives 63, the '?' code.
        /// </summary>
        public static byte toKatakana(char lByte)
        {
            switch (Convert.ToInt32(lByte))
            {
                case 33192:
                    return 151;
                case 33193:
                    return 152;
                case 33194:
                    return 153;
                case 33195:
                    return 154;
                case 33150:
                    return 155;
                case 33152:
                    return 156;
                case 33149:
                    return 157;
                case 33157:
                    return 158;
                case 33158:
                    return 159;
                case 33184:
                    return 224;
                case 33185:
                    return 225;
                case 33179:
                    return 227;
                case 33180:
                    return 228;
                case 33182:
                    return 229;
                case 33183:
                    return 230;
                case 33187:
                    return 234;
                case 33139:
                    return 236;
                case 33140:
                    return 237;
                case 33189:
                    return 235;
                case 33249:
                    return 236;
                case 37882:
                    return 240;
                case 35982:
                    return 241;
                case 35278:
                    return 242;
                case 36997:
                    return 243;
                case 38616:
                    return 244;
                case 35808:
                    return 245;
                case 37753:
                    return 246;
                case 37966:
                    return 247;
                case 35198:
                    return 248;
                case 38314:
                    return 249;
                case 36972:
                    return 250;
                case 37349:
                    return 251;
                case 37510:
                    return 252;
                case 36780:
                    return 253;
                case 33191:
                    return 254;
                case 33166:
                    return 255;
            }
            return 63;
        }

        /// <summary>
        /// True only for the listed single code points and inclusive ranges. It takes an int rather
        /// than a char because the later ranges reach 126651, above 65535, so a surrogate pair must
        /// be combined into one code point before it can match them.
        /// </summary>
        public static bool IsRightToLeftChar(int c)
        {
            bool rightToLeft;
            switch (c)
            {
                case 1470:
                case 1472:
                case 1475:
                case 1478:
                case 1544:
                case 1547:
                case 1549:
                case 2074:
                case 2084:
                case 2088:
                case 8207:
                case 64285:
                    {
                        rightToLeft = true;
                        break;
                    }
                default:
                    {
                        if (((c >= 1488) && (c <= 1524))
                            || ((c >= 1563) && (c <= 1610))
                            || ((c >= 1645) && (c <= 1647))
                            || ((c >= 1649) && (c <= 1749))
                            || ((c >= 1765) && (c <= 1766))
                            || ((c >= 1774) && (c <= 1775))
                            || ((c >= 1786) && (c <= 1808))
                            || ((c >= 1810) && (c <= 1839))
                            || ((c >= 1869) && (c <= 1957))
                            || ((c >= 1969) && (c <= 2026))
                            || ((c >= 2036) && (c <= 2037))
                            || ((c >= 2042) && (c <= 2069))
                            || ((c >= 2096) && (c <= 2136))
                            || ((c >= 2142) && (c <= 2220))
                            || ((c >= 64287) && (c <= 64296))
                            || ((c >= 64298) && (c <= 64829))
                            || ((c >= 64848) && (c <= 65020))
                            || ((c >= 65136) && (c <= 65276))
                            || ((c >= 67584) && (c <= 67867))
                            || ((c >= 67872) && (c <= 68096))
                            || ((c >= 68112) && (c <= 68147))
                            || ((c >= 68160) && (c <= 68405))
                            || ((c >= 68416) && (c <= 68680))
                            || ((c >= 126464) && (c <= 126651)))
                        {
                            rightToLeft = true;
                        }
                        else
                        {
                            rightToLeft = false;
                        }
                        break;
                    }
            }
            return rightToLeft;
        }

        /// <summary>
        /// Membership test on a fixed set of code points: true only for a listed point or a value
        /// inside one of the inclusive ranges, false otherwise.
        /// </summary>
        public static bool CheckCombineWord(int c)
        {
            if ((c == 3633)
                || ((c >= 3636) && (c <= 3642))
                || ((c >= 3655) && (c <= 3662))
                || (c == 1471) || (c == 1472) || (c == 1473)
                || ((c >= 1456) && (c <= 1469)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses a layout number 0 to 3: B1 selects the group and B0 refines it. With B1 = 1, B0
        /// of 40, 0x29, 0x68 or 0x69 gives 2 and anything else 1; with B1 = 0, the nine listed B0
        /// values give 3 and others 0; B1 = 30 always gives 2, B1 = 0xee always 3, and any other B1
        /// gives 0.
        /// </summary>
        public static int CheckVietnam(int B0, int B1)
        {
            int layout;
            switch (B1)
            {
                case 1:
                    {
                        if ((((B0 != 40) && (B0 != 0x29)) && (B0 != 0x68)) && (B0 != 0x69))
                        {
                            layout = 1;
                        }
                        else
                        {
                            layout = 2;
                        }
                        break;
                    }
                case 0:
                    {
                        if ((((((((B0 != 0xc3) && (B0 != 0xcc)) && (B0 != 210)) && (B0 != 0xd5)) && (B0 != 0xdd)) && ((B0 != 0xe3) && (B0 != 0xec))) && ((B0 != 0xf2) && (B0 != 0xf5))) && (B0 != 0xfd))
                        {
                            layout = 0;
                        }
                        else
                        {
                            layout = 3;
                        }
                        break;
                    }
                case 30:
                    {
                        layout = 2;
                        break;
                    }
                case 0xee:
                    {
                        layout = 3;
                        break;
                    }
                default:
                    {
                        layout = 0;
                        break;
                    }
            }
            return layout;
        }

        /// <summary>
        /// Gives a readable name for a property index in trace output; unlisted indexes come back
        /// as their decimal text, e.g. 42 gives "42".
        /// </summary>
        public static string TraceProperty(int PropIndex)
        {
            switch (PropIndex)
            {
                case 1:
                    return "PIDX_Claimed";
                case 2:
                    return "PIDX_DataEventEnabled";
                case 3:
                    return "PIDX_DeviceEnabled";
                case 4:
                    return "PIDX_FreezeEvents";
                case 5:
                    return "PIDX_OutputID";
                case 6:
                    return "PIDX_ResultCode";
                case 7:
                    return "PIDX_ResultCodeExtended";
                case 8:
                    return "PIDX_ServiceObjectVersion";
                case 9:
                    return "PIDX_State";
                case 10:
                    return "PIDX_AutoDisable";
                case 11:
                    return "PIDX_BinaryConversion";
                case 12:
                    return "PIDX_DataCount";
                case 13:
                    return "PIDX_PowerNotify";
                case 14:
                    return "PIDX_PowerState";
                case 501:
                    return "PIDX_CapPowerReporting";
                case 502:
                    return "PIDX_CapStatisticsReporting";
                case 503:
                    return "PIDX_CapUpdateStatistics";
                case 504:
                    return "PIDX_CapCompareFirmwareVersion";
                case 505:
                    return "PIDX_CapUpdateFirmware";
                case 5001:
                    return "CharacterSet";
                case 5002:
                    return "Columns";
                case 5003:
                    return "CurrentWindow";
                case 5004:
                    return "CursorColumn";
                case 5005:
                    return "CursorRow";
                case 5006:
                    return "CursorUpdate";
                case 5007:
                    return "DeviceBrightness";
                case 5008:
                    return "DeviceColumns";
                case 5009:
                    return "DeviceDescriptors";
                case 5010:
                    return "DeviceRows";
                case 5011:
                    return "DeviceWindows";
                case 5012:
                    return "InterCharacterWait";
                case 5013:
                    return "MarqueeRepeatWait";
                case 5014:
                    return "MarqueeType";
                case 5015:
                    return "MarqueeUnitWait";
                case 5016:
                    return "Rows";
                case 5017:
                    return "MarqueeFormat";
                case 5018:
                    return "BlinkRate";
                case 5019:
                    return "CursorType";
                case 5020:
                    return "GlyphHeight";
                case 5021:
                    return "GlyphWidth";
                case 5022:
                    return "MapCharacterSet";
                case 5023:
                    return "MaximumX";
                case 5024:
                    return "MaximumY";
                case 5025:
                    return "ScreenMode";
                case 5501:
                    return "CapBlink";
                case 5502:
                    return "CapBrightness";
                case 5503:
                    return "CapCharacterSet";
                case 5504:
                    return "CapDescriptors";
                case 5505:
                    return "CapHMarquee";
                case 5506:
                    return "CapICharWait";
                case 5507:
                    return "CapVMarquee";
                case 5508:
                    return "CapBlinkRate";
                case 5509:
                    return "CapCursorType";
                case 5510:
                    return "CapCustomGlyph";
                case 5511:
                    return "CapReadBack";
                case 5512:
                    return "CapReverse";
                case 5513:
                    return "CapBitmap";
                case 5514:
                    return "CapMapCharacterSet";
                case 5515:
                    return "CapScreenMode";
                case 1000001:
                    return "CheckHealthText";
                case 1000002:
                    return "DeviceDescription";
                case 1000003:
                    return "DeviceName";
                case 1000004:
                    return "ServiceObjectDescription";
                case 1005001:
                    return "CharacterSetList";
                case 1005002:
                    return "CustomGlyphList";
                case 1005003:
                    return "ScreenModeList";
            }
            return PropIndex.ToString();
        }

        /// <summary>
        /// Reads the string as a base-26 number with letters as digits, case-insensitive (a or A =
        /// 0 up to z or Z = 25): "BA" gives 1 × 26 + 0 = 26. Characters that are not ASCII letters
        /// count as 0 but still shift the value, and an empty string gives 0.
        /// </summary>
        public static int SN_Num(string tS)
        {
            int i = 0;
            for (int num = 0; num < tS.Length; num++)
            {
                i = (26 * i) + SN_Num(tS[num]);
            }
            return i;
        }

        /// <summary>
        /// Letter value 0 to 25 for ASCII letters in either case; any other character gives 0, the
        /// same as 'a'.
        /// </summary>
        public static int SN_Num(char tC)
        {
            if (tC >= 97 && tC <= 122)
            {
                return unchecked(tC - 97);
            }

            if (tC >= 65 && tC <= 90)
            {
                return unchecked(tC - 65);
            }

            return 0;
        }

        /// <summary>
        /// Sorts rows of start and end strings and merges touching ranges, in place, returning the
        /// same array. Each value is SN_Num of the text from index 6, so every entry needs at least
        /// six characters and the array two columns. A selection sort orders rows by start; when
        /// the previous end plus one equals the current start, the current row takes over the
        /// previous start and the previous row becomes "" and 0. Example: xxxxxxAA–xxxxxxAZ (0–25)
        /// and xxxxxxBA–xxxxxxBC (26–28) become a blank row and xxxxxxAA–xxxxxxBC.
        /// </summary>
        public static string[,] SNFind(string[,] sData)
        {
            int ind;
            int num2;
            int num8;
            int num = sData.GetLength(0);
            int num6 = sData.GetLength(1);
            int[,] numArray = new int[(num - 1) + 1, (num6 - 1) + 1];
            int num5 = 0;
            int num7 = SN_Num(sData[0, 0].Substring(6, (sData[0, 0].Length - 6)));
            int num9 = num - 1;
            // Values are computed once up front; the swap below moves them together with the
            // strings so numArray stays aligned with sData.
            for (ind = 0; ind <= num9; ind++)
            {
                numArray[ind, 0] = SN_Num(sData[ind, 0].Substring(6, (sData[ind, 0].Length - 6)));
                numArray[ind, 1] = SN_Num(sData[ind, 1].Substring(6, (sData[ind, 1].Length - 6)));
            }
            string str = "";
            string str2 = "";
            int num10 = 0;
            int num11 = 0;
            int num4 = num - 1;
            for (ind = 0; ind <= num4; ind++)
            {
                num7 = numArray[ind, 0];
                num5 = ind;
                num2 = num - 1;
                for (num8 = ind; num8 <= num2; num8++)
                {
                    if (num7 > numArray[num8, 0])
                    {
                        num7 = numArray[num8, 0];
                        num5 = num8;
                    }
                }
                str = sData[ind, 0];
                str2 = sData[ind, 1];
                sData[ind, 0] = sData[num5, 0];
                sData[ind, 1] = sData[num5, 1];
                sData[num5, 0] = str;
                sData[num5, 1] = str2;
                num10 = numArray[ind, 0];
                num11 = numArray[ind, 1];
                numArray[ind, 0] = numArray[num5, 0];
                numArray[ind, 1] = numArray[num5, 1];
                numArray[num5, 0] = num10;
                numArray[num5, 1] = num11;
                // Merging copies the start forward, so a run of touching ranges collects into the
                // last row of the run and every earlier row of it ends up blank.
                if (ind > 0)
                {
                    if (numArray[ind - 1, 1] + 1 == numArray[ind, 0])
                    {
                        numArray[ind, 0] = numArray[ind - 1, 0];
                        sData[ind, 0] = sData[ind - 1, 0];
                        numArray[ind - 1, 0] = 0;
                        numArray[ind - 1, 1] = 0;
                        sData[ind - 1, 0] = "";
                        sData[ind - 1, 1] = "";
                    }
                }
            }
            return sData;
        }

        /// <summary>
        /// Detects which firmware family answers on port sCom and returns its code for
        /// FirmwareName, or -1. It tries the baud rate sABund[iBund] first, then every other entry,
        /// and sets iBund to the index that replied. If none answers GetVID, GetSetting_HP220 is
        /// tried at 9600 and 19200, and a reply gives 6. Otherwise PID, description, device name
        /// and the dot-matrix size or firmware text fill sASetting[0] to [5]. Any exception gives
        /// -1, and the port is closed on every path.
        /// </summary>
        public static int CKBuad_Firmware(string sCom, string[] sABund, ref int iBund, ref string[] sASetting)
        {
            CSerial serial = new CSerial();
            int Firmware = 0;
            try
            {
                serial.Open(ToInt(sCom), ToInt(sABund[iBund]));
                serial.ClearComPortBuff();

                // sASetting must hold six entries; a shorter array is replaced by six empty
                // strings, discarding what it held, and a null array throws here and ends in the
                // catch with -1.
                if (sASetting.Length < 6)
                {
                    sASetting = null;
                    GC.Collect();

                    sASetting = new string[] { "", "", "", "", "", "" };
                }

                serial.SendData(IXVEVO.CMD.GetVID, false);
                int result = 0;
                if (serial.CheckComPortBuffSize(1, 500))
                {
                    sASetting[0] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0);
                }
                else
                {
                    // The remaining entries are tried in order, skipping the one already tried;
                    // the first that answers GetVID becomes iBund. result becomes -1 only when the
                    // loop reaches the last index without a reply.
                    serial.Close();
                    int num2 = iBund;
                    for (int num3 = 0; num3 < sABund.Length; num3++)
                    {
                        if (num3 != num2)
                        {
                            serial.Open(ToInt(sCom), ToInt(sABund[num3]));
                            serial.SendData(IXVEVO.CMD.GetVID, false);
                            if (serial.CheckComPortBuffSize(1, 300))
                            {
                                sASetting[0] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0);
                                iBund = num3;
                                break;
                            }
                            serial.Close();
                        }
                        if (num3 == (sABund.Length - 1))
                        {
                            result = -1;
                        }
                    }
                }

                // A reply to GetSetting_HP220 at 9600 or 19200 gives 6, which FirmwareName calls
                // "LD220_Old00"; iBund is set to 1 before the 19200 attempt whatever its outcome.
                if (result == -1)
                {
                    serial.Close();
                    serial.Open(ToInt(sCom), 9600);
                    serial.SendData(IXVEVO.CMD.GetSetting_HP220, false);
                    if (serial.CheckComPortBuffSize(1, 300))
                    {
                        serial.TransferComplete(0, 0x3e7);
                        return 6;
                    }
                    serial.Close();
                    iBund = 1;
                    serial.Open(ToInt(sCom), 19200);
                    serial.SendData(IXVEVO.CMD.GetSetting_HP220, false);
                    if (serial.CheckComPortBuffSize(1, 300))
                    {
                        serial.TransferComplete(0, 0x3e7);
                        return 6;
                    }
                    return -1;
                }

                serial.SendData(IXVEVO.CMD.GetPID, false);
                sASetting[1] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0);
                // An empty PID reply ends detection with -1.
                if (sASetting[1] == "")
                {
                    return -1;
                }

                serial.SendData(IXVEVO.CMD.Getdescription, false);
                byte[] Data = serial.TransferComplete(0, 0x3e7);
                sASetting[2] = ReadByte2Str(Data, false, 0);
                serial.SendData(IXVEVO.CMD.GetDeviceName, false);
                // Two zero bytes follow GetDeviceName as a separate write; the name reply goes to
                // sASetting[4] and decides the branch below.
                serial.SendData(ToByteArray("0000"), false);
                sASetting[4] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0);
                // By name: TD620 or TD330 gives 0, LM300 gives 7 and LD380 gives 8, each reading
                // the firmware text with GetFirmware_R and removing underscores. FirmwareName has
                // no entry for 8 and returns "" for it.
                if (sASetting[4].Contains("TD620") || sASetting[4].Contains("TD330"))
                {
                    Firmware = 0;
                    serial.SendData(IXVEVO.CMD.GetFirmware_R, false);
                    sASetting[5] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0).Replace("_", "");
                }
                else if (sASetting[4].Contains("LM300"))
                {
                    Firmware = 7;
                    serial.SendData(IXVEVO.CMD.GetFirmware_R, false);
                    sASetting[5] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0).Replace("_", "");
                }
                else if (sASetting[4].Contains("LD380"))
                {
                    Firmware = 8;
                    serial.SendData(IXVEVO.CMD.GetFirmware_R, false);
                    sASetting[5] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0).Replace("_", "");
                }
                else if ((Data.Length > 1) && (Data[Data.Length - 1] != 170))
                {
                    serial.SendData(IXVEVO.CMD.GetDotMatrixSize, false);
                    sASetting[3] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0);
                    Firmware = (sASetting[3] == "13700") ? 2 : 1;
                    if ((ToInt(sASetting[3]) == 0) || ((sASetting[3].Length > 2) && (sASetting[3].Substring(0, 2) == "LD")))
                    {
                        serial.SendData(IXVEVO.CMD.GetFirmware, false);
                        sASetting[5] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0);
                        int version = ToInt(sASetting[5]);
                        if (version == 7700)
                        {
                            Firmware = 3;
                        }
                        else if (sASetting[3].Contains("LD720"))
                        {
                            Firmware = 1;
                        }
                        else if (sASetting[3].Contains("LD960"))
                        {
                            Firmware = 5;
                        }
                        else
                        {
                            switch (version)
                            {
                                case 117000:
                                case 118000:
                                case 123000:
                                case 127100:
                                case 131000:
                                case 141000:
                                case 627000:
                                case 657300:
                                    Firmware = 4;
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // A description ending in 170 only reads the firmware text and leaves the code
                    // at 0.
                    serial.SendData(IXVEVO.CMD.GetFirmware, false);
                    sASetting[5] = ReadByte2Str(serial.TransferComplete(0, 0x3e7), false, 0);
                }
                return Firmware;
            }
            catch
            {
                return -1;
            }
            finally
            {
                serial.Close();
            }
        }

        /// <summary>
        /// Names a code from CKBuad_Firmware: -1 is "Error", 0 to 7 have fixed names, and any other
        /// value, including 8, gives "".
        /// </summary>
        public static string FirmwareName(int iFirmware)
        {
            string str = "";
            if (iFirmware == -1)
            {
                str = "Error";
            }
            else if (iFirmware == 0)
            {
                str = "Unite_2015";
            }
            else if (iFirmware == 1)
            {
                str = "LD220_Old01";
            }
            else if (iFirmware == 2)
            {
                str = "LD220_Old02";
            }
            else if (iFirmware == 3)
            {
                str = "LD220_OldHP";
            }
            else if (iFirmware == 4)
            {
                str = "LM960_Old00";
            }
            else if (iFirmware == 5)
            {
                str = "LD960_Old00";
            }
            else if (iFirmware == 6)
            {
                str = "LD220_Old00";
            }
            else if (iFirmware == 7)
            {
                str = "LM300_271";
            }
            return str;
        }

        /// <summary>
        /// Sends CMD on an open port and splits the reply into text entries (saAdd) and one code
        /// byte per entry (returned). The text is taken from index 1 and split on CRLF and spr;
        /// unless RDmode is set, "CP-997" and "CP997" are removed first. The first code is bytes[1]
        /// when there are several entries, otherwise bytes[0]; each later code is the byte right
        /// after an LF, the byte ReadByte2Str skips. A closed port or an empty reply returns null
        /// and leaves saAdd unchanged.
        /// </summary>
        private int[] CBsetting(CSerial serial, byte[] CMD, ref string[] saAdd, bool RDmode, byte stop = 0xB, string spr = "\r\n")
        {
            if (!serial.IsOpen)
            {
                return null;
            }

            serial.SendData(CMD, false);
            byte[] bytes = serial.TransferComplete(stop, 0x3e7);
            if (bytes.Length == 0)
            {
                return null;
            }
            string[] spr1 = new string[] { "\r\n", spr };
            string str = ReadByte2Str(bytes, false, 1);
            if (!RDmode)
            {
                str = str.Replace("CP-997", "").Replace("CP997", "");
            }

            saAdd = null;
            GC.Collect();
            saAdd = str.Split(spr1, StringSplitOptions.RemoveEmptyEntries);

            int[] numArray = new int[saAdd.Length];
            numArray[0] = (saAdd.Length > 1) ? bytes[1] : bytes[0];
            int index = 1;
            for (int i = 0; (i < bytes.Length) && (index < numArray.Length); i++)
            {
                if ((i != 0) && (bytes[i] == 10))
                {
                    i++;
                    numArray[index] = bytes[i];
                    index++;
                }
            }
            return numArray;
        }

        /// <summary>
        /// Sends Ask_Codepage and parses the reply into code page names (returned) and IDs
        /// (iCodePageList). Each entry is an ID byte, a label up to CR and a name up to LF, and the
        /// last entry ends with VT (11) instead. Chunks are read while CheckComPortBuffSize reports
        /// data, until VT is seen. Entry bytes 02 'A' 0D 'B' 0A give ID "02" and the name "B(A)"; a
        /// blank label leaves the name bare. Spaces are removed from the names before splitting on
        /// commas.
        /// </summary>
        public static string[] GetCodepage_1D4970(CSerial serial, ref int[] iCodePageList)
        {
            serial.SendData(IXVEVO.CMD.Ask_Codepage, false);
            bool flag = true;
            byte num = 0;
            string num10 = "";
            string num11 = "";
            var Index = 0;
            while (Index != 4)
            {
                if (!serial.CheckComPortBuffSize(1, 0x7d0))
                {
                    break;
                }

                byte[] bytes = serial.TransferComplete(0, 0x3e7);
                // Only the first chunk decides: if it already holds more than one line (more than
                // two when it starts with LF), flag is cleared and no 0xAA bytes are sent;
                // otherwise each completed line with nothing left to read is answered with 0xAA
                // before the loop waits for more.
                if (flag)
                {
                    int lineCount = 0;
                    for (int k = 0; k < bytes.Length; k++)
                    {
                        lineCount += (bytes[k] == 10) ? 1 : 0;
                    }
                    if (((bytes[0] == 10) && (lineCount > 2)) || ((bytes[0] != 10) && (lineCount > 1)))
                    {
                        flag = false;
                    }
                }

                string str = "";
                int num4 = bytes.Length - 1;
                for (int i = 0; i <= num4; i++)
                {
                    num = bytes[i];
                    // Index is a state machine kept across chunks: 0 takes the ID byte, 1 collects
                    // the label until CR, 2 collects the name until LF (back to 0 for the next
                    // entry) or VT (state 4, which matches no branch and ends the outer loop after
                    // this chunk).
                    if (Index == 0)
                    {
                        num10 = num10 + string.Format("{0:X2}", num) + ",";
                        Index++;
                        str = "";
                    }
                    else if (Index == 1)
                    {
                        Index = (num != 13) ? 1 : 2;
                        if (Index == 1)
                        {
                            str += Convert.ToChar(num).ToString();
                        }
                    }
                    else if (Index == 2)
                    {
                        if ((num != 10) && (num != 11))
                        {
                            num11 += Convert.ToChar(num).ToString();
                        }
                        else
                        {
                            if ((str != "") && (str != " "))
                            {
                                num11 = num11 + "(" + str + ")";
                            }
                            if (num == 11)
                            {
                                Index = 4;
                            }
                            else
                            {
                                Index = 0;
                                num11 += ",";
                                if (flag && (num == 10) && (serial.BytesToRead < 1))
                                {
                                    serial.SendData(ToByteArray("AA"), false);
                                }
                            }
                        }
                    }
                }
            }

            string[] strArray = new string[] { "," };
            iCodePageList = null;
            // IDs were stored as two hex digits each, so converting back gives one byte per entry.
            // After the first entry a zero ID is replaced by its position, so IDs 00, 00, 02 give
            // {0, 1, 2}; with no entries iCodePageList stays null.
            byte[] buffer = ToByteArray(num10.Replace(",", ""));
            if (buffer.Length > 0)
            {
                iCodePageList = new int[buffer.Length];
                iCodePageList[0] = buffer[0];
                int num5 = buffer.Length - 1;
                for (int j = 1; j <= num5; j++)
                {
                    iCodePageList[j] = (buffer[j] == 0) ? j : buffer[j];
                }
            }
            return num11.Replace(" ", "").Split(strArray, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Parses a screen-mode reply: byte 0 is the current mode and the return value, then each
        /// entry is a mode byte, ASCII row digits, 'x' (120) and ASCII column digits ended by ',',
        /// LF or VT. ScreenModeArray needs a row per entry and three columns; ScreenModeList gets
        /// "rowsxcolumns" joined by commas. {1, 5, '2', 'x', '2', '0', 11} stores [5, 2, 20], sets
        /// "2x20" and returns 1. VT or 0 stops parsing; after ',' or LF the loop increment skips
        /// the separator.
        /// </summary>
        public static int GetScreenMode(byte[] BufferData, ref int[,] ScreenModeArray, ref string ScreenModeList)
        {
            string sData = "";
            int mode;
            int rows;
            int columns;
            int current = BufferData[0];
            int row = 0;
            for (int uIndex = 1; uIndex < BufferData.Length; uIndex++)
            {
                mode = BufferData[uIndex];
                uIndex++;
                rows = 0;
                while (BufferData[uIndex] != 120)
                {
                    rows = (10 * rows) + ToInt(BufferData[uIndex]);
                    uIndex++;
                }
                uIndex++;
                columns = 0;
                while (BufferData[uIndex] != 0x2c && BufferData[uIndex] != 10 && BufferData[uIndex] != 11)
                {
                    columns = (10 * columns) + ToInt(BufferData[uIndex]);
                    if (BufferData[uIndex] == 0)
                    {
                        break;
                    }
                    uIndex++;
                }

                ScreenModeArray[row, 0] = mode;
                ScreenModeArray[row, 1] = rows;
                ScreenModeArray[row, 2] = columns;
                row++;
                sData = sData + rows.ToString() + "x" + columns.ToString();
                if (BufferData[uIndex] == 0 || BufferData[uIndex] == 11)
                {
                    break;
                }
                sData += ",";
            }

            ScreenModeList = sData;
            return current;
        }

        /// <summary>
        /// Variant of GetScreenMode with no leading current-mode byte and no return value; entries
        /// are separated only by ',', and parsing stops when a column field meets a 0 byte. The
        /// separator is skipped explicitly because this loop has no increment of its own. The entry
        /// 5, '2', 'x', '2', '0', ',' stores [5, 2, 20] and adds "2x20,".
        /// </summary>
        public static void GetScreenMode_LD380(byte[] BufferData, ref int[,] ScreenModeArray, ref string ScreenModeList)
        {
            string str = "";
            int index = 0;
            int row = 0;
            while (true)
            {
                int mode = BufferData[index];
                index++;
                int rows = 0;
                while (BufferData[index] != 120)
                {
                    rows = (10 * rows) + ToInt(BufferData[index]);
                    index++;
                }
                index++;
                int columns = 0;
                while (BufferData[index] != 0x2c)
                {
                    columns = (10 * columns) + ToInt(BufferData[index]);
                    if (BufferData[index] == 0)
                    {
                        break;
                    }
                    index++;
                }

                ScreenModeArray[row, 0] = mode;
                ScreenModeArray[row, 1] = rows;
                ScreenModeArray[row, 2] = columns;
                row++;
                str = str + rows.ToString() + "x" + columns.ToString();
                if (BufferData[index] == 0)
                {
                    break;
                }
                str += ",";
                index++;
            }

            ScreenModeList = str;
        }

        /// <summary>
        /// Waits at least TimeOut milliseconds in 2 ms sleeps, processing the calling thread's
        /// message queue between them so a form stays responsive; a zero or negative TimeOut still
        /// runs one pass.
        /// </summary>
        public static void Sleep_ms(int TimeOut)
        {
            DateTime cTime = DateTime.Now.AddMilliseconds(TimeOut);
            do
            {
                Thread.Sleep(2);
                Application.DoEvents();
            } while (DateTime.Now < cTime);
        }
    }
}
