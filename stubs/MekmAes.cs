// Stand-in for the MekmAes library, which can't be had here: only the key clean-up MEKMService calls.
using System;

namespace MekmAes
{
    public static class MekmCrypt
    {
        private static byte[] k;

        public static void DestroyK()
        {
            if (k != null) Array.Clear(k, 0, k.Length);
            k = null;
        }
    }
}
