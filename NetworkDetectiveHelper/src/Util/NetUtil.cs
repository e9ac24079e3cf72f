namespace NetworkDetectiveHelper.Util
{
    public static class NetUtil
    {
        /// <summary>
        /// The four address bytes (network order) as one number, first byte highest, so that adding
        /// one steps to the next address.
        /// </summary>
        public static uint ipToUint(byte[] addr)
        {
            return ((uint)addr[0] << 24) | ((uint)addr[1] << 16) | ((uint)addr[2] << 8) | addr[3];
        }

        /// <summary>The reverse of ipToUint: the four address bytes in network order.</summary>
        public static byte[] reverseBytesArray(uint ip)
        {
            return new byte[] { (byte)(ip >> 24), (byte)(ip >> 16), (byte)(ip >> 8), (byte)ip };
        }
    }
}
