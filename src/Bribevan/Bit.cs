namespace Bribevan {
    /// <summary>
    /// 为小端 CPU 结构提供宏。
    /// </summary>
    public static class Bit {
        /// <summary>
        /// 根据低字word和高字word组成一个新的long。
        /// </summary>
        public static int MakeLong(int loWord, int hiWord) {
            // Only loWord's low 16 bits are taken, as in MAKELONG, so a negative low word does not
            // set the high half; MakeLong(-1, 1) gives 0x1FFFF.
            return ((hiWord << 16) | (loWord & 0xffff));
        }

        /// <summary>
        /// 根据低字word和高字word组成一个新的dword。
        /// </summary>
        public static uint MakeDword(ushort loWord, ushort hiWord) {
            return ((uint)hiWord << 16) | loWord;
        }

        /// <summary>
        /// 根据低字节byte和高字节byte组成一个新的word。
        /// </summary>
        public static ushort MakeWord(byte loByte, byte hiByte) {
            // The result is truncated to 16 bits, e.g. (0x12, 0x34) gives 0x3412.
            return unchecked((ushort)((hiByte << 8) | loByte));
        }

        /// <summary>
        /// 获取 Long（int）的高位16字
        /// </summary>
        public static short HiWord(this int value) {
            // An arithmetic shift keeps the sign, and the cast then takes the high half exactly.
            return unchecked((short)(value >> 16));
        }

        /// <summary>
        /// 获取 Dword（uint）的高位16字
        /// </summary>
        public static ushort HiWord(this uint value) {
            return unchecked((ushort)((value & 0xffff0000) >> 16));
        }

        /// <summary>
        /// 获取 Word（ushort） 的高位8字节
        /// </summary>
        public static byte HiByte(this ushort value) {
            return unchecked((byte)((value & 0xff00) >> 8));
        }

        /// <summary>
        /// 获取 Long（int） 的低位16字
        /// </summary>
        public static short LoWord(this int value) {
            // Values of 0x8000 and above come out negative after the cast to short.
            return unchecked((short)(value & 0xffff));
        }

        /// <summary>
        /// 获取 Dword（uint） 的低位16字
        /// </summary>
        public static ushort LoWord(this uint value) {
            return unchecked((ushort)(value & 0xffff));
        }

        /// <summary>
        /// 获取 Word（ushort） 的低位8字节
        /// </summary>
        public static byte LoByte(this ushort value) {
            return unchecked((byte)(value & 0xff));
        }
    }
}
