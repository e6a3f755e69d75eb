/*
 * Names integer codes for firmware variants; Error is -1 and the variants run 0 to 8 with no gaps
 * or repeats.
 */
namespace IXVEVO
{
    internal class FWVer
    {
        public const int Error = -1;
        public const int Complex_2015 = 0;
        public const int LD220_Before137 = 1;
        public const int LD220_After137 = 2;
        public const int LD220_OldHP = 3;
        public const int LM960_Before2015 = 4;
        public const int LD960_Before2015 = 5;
        public const int LD220_1BEE = 6;
        public const int LM300_271 = 7;
        public const int LD380_187 = 8;
    }
}
