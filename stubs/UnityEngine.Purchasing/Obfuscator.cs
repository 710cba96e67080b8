// Stand-in for Unity IAP's receipt-validation obfuscator: present so the Tangle classes compile;
// it decodes nothing.
using System;

namespace UnityEngine.Purchasing.Security
{
    public static class Obfuscator
    {
        public static byte[] DeObfuscate(byte[] data, int[] order, int key) =>
            throw new NotSupportedException("Receipt data is not decoded in this build");
    }
}
