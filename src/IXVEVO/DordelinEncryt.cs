/*
 * Derives a 16-byte key from a 16-byte seed. SeedBytes copies the seed into a private buffer. Each
 * read of KEY then recomputes every key byte from that buffer through Decode and the SerialKey
 * helpers. A key byte is either a copied seed byte, a seed byte XORed with a constant, or a
 * byte-truncated mix of several seed bytes. Both buffers are instance fields reused across calls,
 * so the seed must be set before KEY is read, and KEY returns the same array each time.
 */
namespace IXVEVO
{
    internal class DordelinEncryt
    {
        // Properties
        public byte[] SeedBytes
        {
            // Copies just the first 16 bytes, so value needs at least 16 elements. A shorter array
            // throws IndexOutOfRangeException, and extra bytes are ignored.
            set
            {
                for (int i = 0; i < 16; i++)
                {
                    this.ep[i] = value[i];
                }
            }
        }

        public byte[] KEY
        {
            get
            {
                this.Decode(this.ep);
                return this.key;
            }
        }

        private byte[] Decode(byte[] EP)
        {
            // The cast keeps only the low byte of the five-byte sum, e.g. five bytes of 100 sum to
            // 500, giving 244, and the next line adds 3 for 247.
            this.key[0] = (byte)((((EP[4] + EP[7]) + EP[10]) + EP[13]) + EP[15]);
            // Adding 3 can pass 255, so the mask wraps it, e.g. 254 + 3 = 257 becomes 1.
            this.key[0] = (byte)((this.key[0] + 3) & 0xff);
            this.key[1] = this.SerialKey1(EP);
            this.key[2] = this.SerialKey2(EP);
            this.key[3] = (byte)(EP[3] ^ 0xa5);
            this.key[3] = (byte)(this.key[3] & 0xff);
            this.key[4] = this.SerialKey4(EP);
            this.key[5] = EP[9];
            this.key[6] = (byte)(EP[8] ^ 60);
            this.key[6] = (byte)(this.key[6] & 0xff);
            this.key[7] = this.SerialKey7(EP);
            this.key[8] = this.SerialKey8(EP);
            this.key[9] = EP[5];
            this.key[10] = this.SerialKey10(EP);
            this.key[11] = this.SerialKey11(EP);
            this.key[12] = this.SerialKey12(EP);
            this.key[13] = this.SerialKey13(EP);
            this.key[14] = this.SerialKey14(EP);
            this.key[15] = this.SerialKey15(EP);
            return this.key;
        }

        private byte SerialKey13(byte[] ep)
        {
            long num6;

            byte num = ep[11];

            num = (byte)(num ^ ep[14]);

            byte num2 = ep[13];

            num2 = (byte)(num2 ^ ep[15]);

            // The sum of two XORed bytes plus 13 can reach 523, so only its low byte is returned.
            num6 = ((num + num2) + 13);

            return (byte)(num6 & 0xff);
        }

        private byte SerialKey14(byte[] ep)
        {
            long num4 = 0;
            // The masks pick disjoint bit pairs, so the sum never carries and equals a bitwise OR:
            // bits 0 and 4 come from ep[0], 1 and 5 from ep[13], 2 and 6 from ep[6], 3 and 7 from
            // ep[9].
            long num5 = (byte)(ep[0] & 0x11);
            num4 += num5;
            num5 = (byte)(ep[13] & 0x22);
            num4 += num5;
            num5 = (byte)(ep[6] & 0x44);
            num4 += num5;
            num5 = (byte)(ep[9] & 0x88);
            num4 += num5;

            return (byte)(num4 & 0xff);
        }

        private byte SerialKey15(byte[] ep)
        {
            long num4 = 0;
            long num5 = (byte)(ep[4] ^ 5);
            num4 += num5;
            num5 = (byte)(ep[12] ^ 10);
            num4 += num5;
            num5 = (byte)(ep[8] ^ 80);
            num4 += num5;
            num5 = (byte)(ep[1] ^ 160);
            num4 += num5;

            return (byte)(num4 & 0xff);
        }

        private byte SerialKey12(byte[] ep)
        {
            long num4;
            byte num = ep[1];
            num = (byte)(num ^ ep[2]);
            num = (byte)(num ^ ep[5]);
            num = (byte)(num ^ ep[9]);
            num = (byte)(num ^ ep[12]);
            num4 = (long)num;
            return (byte)(num4 & 0xff);
        }

        private byte SerialKey11(byte[] ep)
        {
            long num = (ep[4] + ep[9]) * 4;
            long num2 = (ep[0] + ep[14]) * 11;
            long num3 = num + num2;
            // The modulo keeps the result in 0..36, e.g. with all four bytes 10: 80 + 220 = 300,
            // and 300 % 37 = 4.
            num3 = (long)(num3 % 0x25);
            return (byte)(num3 & 0xff);
        }

        private byte SerialKey10(byte[] ep)
        {
            long num5;

            long num = (ep[2] + 3) * 7;
            long num2 = (ep[5] + 1) * 3;
            long num3 = (ep[8] + 7) * 2;
            // With ep[2], ep[5] and ep[8] all 10: 91 + 33 + 34 = 158.
            num5 = ((num + num2) + num3);

            return (byte)(num5 & 0xff);
        }

        private byte SerialKey1(byte[] ep)
        {
            long num3 = (ep[1] + 1) * 7;
            // The smallest value is 7 - 6 = 1, so the modulo never sees a negative number. For
            // ep[1] = 40: 287 - 6 = 281, giving 25.
            num3 -= 6L;
            num3 %= 0x100L;
            return (byte)(num3 & 0xff);
        }

        private byte SerialKey2(byte[] ep)
        {
            long num3 = ep[7] * 0x80L;

            num3 += ep[6] * 0x10;
            num3 += ep[5];
            num3 += ep[4] * 2;
            num3 += ep[3] * 8;
            num3 += ep[2] * 0x40L;
            num3 += ep[1] * 4;
            num3 += ep[0] * 0x20;
            // Only the low 8 bits survive, so ep[7] * 0x80 adds just ep[7]'s lowest bit, as bit 7.
            return (byte)(num3 & 0xff);
        }

        private byte SerialKey4(byte[] ep)
        {
            long num3 = ep[4] + 7;
            num3 *= 3L;
            num3 += 4L;
            // For ep[4] = 100: 107 * 3 + 4 = 325, and 325 % 256 = 69.
            num3 %= 0x100L;
            return (byte)(num3 & 0xff);
        }

        private byte SerialKey7(byte[] ep)
        {
            long num3 = 0x7b + ep[7] + ep[11] + ep[3] + ep[0];
            num3 /= 2L;
            // Halved sums of 50 or less become 0. For example, with all four bytes 10, 163 / 2 =
            // 81, and 81 - 50 = 31.
            if (num3 > 50L)
            {
                num3 -= 50L;
            }
            else
            {
                num3 = 0L;
            }
            return (byte)(num3 & 0xff);
        }

        private byte SerialKey8(byte[] ep)
        {
            long num3 = ep[7] * 0x80L;
            num3 += ep[6] * 0x20;
            num3 += ep[5] * 8;
            num3 += ep[4] * 2;
            num3 += ep[3];
            num3 += ep[2] * 4;
            num3 += ep[1] * 0x10;
            num3 += ep[0] * 0x40L;
            return (byte)(num3 & 0xff);
        }


        // Fields
        private byte[] ep = new byte[0x10];
        /// <summary>
        /// Rewritten in place by each Decode call and handed out directly by KEY.
        /// </summary>
        private byte[] key = new byte[0x10];
    }
}
