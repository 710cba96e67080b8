namespace UnityEngine.Purchasing.Security
{
    public class GooglePlayTangle
    {
        private static byte[] data = System.Convert.FromBase64String("5juor1KtZ1s0spWnfooKJuhhkH3VmnRqcu+Id9icvqMFNEHMLLBEU72KrzA6pTcuuNkRrJ1ef9SpXqwSOI6M5Vb0orPI4Wfl3xta+h2UZ/4r49CghlLU3r1Hoyj3+Bkfda4pGS6to6ycLq2mri6traw4gSm2FZ0XI5n00BswtTo7HCinaidu+03s1AjDj+wCUrJPE0nPsoy7WTXSAhwQojqPF0mDsCUz12axweLirJobdvsjfJ6kAA9sc0gvU1WRUZMhexfPW/wgztRq71ugXaCeffKGEZAKyAzWnNgq5tV2RR2ueRqa8X0RSo4G2mvtNn9M3Ik8gwS7bLcPiV8SEdoVv9OcLq2OnKGqpYYq5Cpboa2tramsrxwzycJCTYRC766vrayt");
        /// <summary>
        /// Holds 15 entries, each between its own index and 14; for example, index 3 holds 3 and
        /// index 0 holds 8.
        /// </summary>
        private static int[] order = new int[] { 8,6,9,3,12,6,7,7,9,11,10,12,13,13,14 };
        private static int key = 172;

        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
