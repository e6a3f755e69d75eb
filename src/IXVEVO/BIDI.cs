namespace IXVEVO {
    using System.Text;

    partial class BIDI {
        /// <summary>
        /// Reorders a line for LD220/LCM220, whose viewport RefreshWindow_ fills from right to
        /// left. Right-to-left text stays in logical order and the paired signs outside
        /// left-to-right runs are mirrored. Each left-to-right run (digits, Latin words and the
        /// neutrals between them) is reversed, so that it reads left to right on the display.
        /// </summary>
        public static string GetRTL(string str)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; )
            {
                if (!IsLeftToRight(str[i]))
                {
                    sb.Append((char)MirrorCodePoint(str[i++]));
                    continue;
                }
                int end = i;
                for (int j = i; j < str.Length && !PosDisplayTools.IsRightToLeftChar(str[j]); j++)
                    if (IsLeftToRight(str[j])) end = j;
                sb.Append(ReverseString(str.Substring(i, end - i + 1)));
                i = end + 1;
            }
            return sb.ToString();
        }

        private static bool IsLeftToRight(char c)
        {
            return char.IsLetterOrDigit(c) && !PosDisplayTools.IsRightToLeftChar(c);
        }
    }
}
