namespace UnityEngine.Purchasing.Security
{
    public class AppleStoreKitTestTangle
    {
        private static byte[] data = System.Convert.FromBase64String("ReCGZGb/elv0D+dv9hwS3q5SKx3ip4emmZCVw5Kcmp7F4vnk893/4oQVQBHu+w8ryCWcdg5YYHxVGPv/GnfnTdzTZbuPAJXAFzDSeOPhzcXF4vnk893/4qaIgZukpqaipqenoStWQIvWCMEvrgbh4MREPt3m+C7xuuNw2ieERWt1icib6y7OQTbqculBcu4+OT77MVdM/rvwWlm/nca6dbwQ3hBhm5eXnZOWpsmnh6aZkJXDUj+dJVn0mW0iKmFNEsi+fdGbZ3uWphSXnJQUl5eWTekGqrrlmU0BsKackJ69kJeTk5GVlaabkJ+8EN4Qcfl2jXCb/luz+FXgnmPcnTjs4qpZ7jrLLKjJxr3KvxpLVEG8gUm0IouFl5dpkpOmlZeXaaaYkJXDi5mX3hBhm5efl4CexeL55PPd/+KmFJenjAcWLylzml2qLZjS9LBskr8g352mn5CVw5KQhZTDxaeBpoOQn7wQo6Slo8yBm6KmpqWkoaeho6Slo8yansXi+eTz3f/ip52mn5CVw5KQhVbRvt19zFe9n8C6Mzyfle2kp0p+phSV4qYUlMo2lZSXlJSXl6abkJ+nh6aZkJXDkp2ansXi+eTz3f/ip/U9AQy9VbxORiR3Q8ybr4358b4/YZuXl52TlpUUl5eWJJZ2qmd+f/QdOmMJJp+uNfjtXbDGnIx3H0fk4JdpkpKVlJQSpoCQlcOLs5eXaZKapsmnh6aZkJXDkpWansXi+eTz3f8PbSUcwwl5i74uybxH5Qmj0aEt0BPu3lhWU4SH/JmaOLmTXPns8um2my2uBv2QUmqbcwPGWwdeLLNizl+dr9pd2fhWJckhAywvPsvc4j15+bSmm5CfvBDeEGGbl5eXk5aVFJeZ1zPonxssq6tb5sFOe3lDTOFeBZJUbXDJhFeUlZeWlzWtpq+mmZCVw4p5nx7u81gXZBvkcZGM+LCEYaQnkpWansXi+eTz3f/ip4emmZCVw5JZ8qr7Fs+lGlygkLyHjRvfWJ5p8PbgocR6aTqPy5qDuRyZYx9eQb2L3QUtnG43t6he90+yXsiJ46hMBU19IdYXqxGr5sdHUssbM0rp/M6MSJTDxaeBpoOQn7wQ3hBhm5efl4Ce8bMvPfql8ztOVAzu3pl/Wlexm1Ccmp7F4vnk893/4qeHppmQlcOSnYh6vQeTMavZ");
        /// <summary>
        /// Holds 45 entries, each no smaller than its own index and no larger than 44, the last
        /// index; for example, index 0 holds 34 and index 44 holds 44.
        /// </summary>
        private static int[] order = new int[] { 34,9,41,24,6,32,39,26,9,18,14,30,17,25,28,17,16,30,26,39,37,34,28,40,31,39,29,29,33,38,40,37,39,34,38,38,41,41,43,40,42,42,43,43,44 };
        private static int key = 150;

        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	// IsPopulated is initialised to true and is readonly, so with the value shown this
        	// null return is not reached.
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
