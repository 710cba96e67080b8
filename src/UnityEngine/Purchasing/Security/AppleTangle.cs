namespace UnityEngine.Purchasing.Security
{
    public class AppleTangle
    {
        private static byte[] data = System.Convert.FromBase64String("Lit9NSYsPiw8A/hBb7xeIdbcQ6Vh8F63GzxNiV+84QUqKykoKYuqKQ4YDC4rfSwjOzVpWFhETQhrTVpcnRKF3CcmKLojmQk+Blz9FCXzSj5fXwZJWFhETQZLR0UHSVhYRE1LSSB2GKopOS4rfTUILKopIBiqKSwYek1EQUlGS00IR0YIXEBBWwhLTVqfM5W7agw6Au8nNZ5ltHZL4GOoP3GPLSFUP2h+OTZc+5+jCxNvi/1HBmiO329lVyB2GDcuK301CywwGD5BTkFLSVxBR0YIaV1cQEdaQVxRGVIYqileGCYuK301Jykp1ywsKyopWERNCGtNWlxBTkFLSVxBR0YIaV0Ia2kYqikKGCUuIQKuYK7fJSkpKVxAR1pBXFEZPhg8Lit9LCs7JWlYBAhLTVpcQU5BS0lcTQhYR0RBS1EtKCuqKScoGKopIiqqKSkozLmBIVEISVtbXUVNWwhJS0tNWFxJRktNp1upSO4zcyEHuprQbGDYSBC2Pd0sLjsqfXsZOxg5Lit9LCI7ImlYWBUOTwiiG0LfJarn9sOLB9F7QnNMDMrD+Z9Y9ydtyQ/i2UVQxc+dPz8ISUZMCEtNWlxBTkFLSVxBR0YIWD4YPC4rfSwrOyVpWFhETQh6R0dcg4tZum97femHB2mb0NPLWOXOi2QvxFURq6N7CPsQ7JmXsmciQ9cD1FhETQh6R0dcCGtpGDY/JRgeGBwaN7nzNm94wy3FdlGsBcMein9kfcQYqiyTGKori4grKikqKikqGCUuISUuIQKuYK7fJSkpLS0oK6opKSh0XEFOQUtJXE0ISlEISUZRCFhJWlyjMaH20WNE3S+DChgqwDAW0Hgh+6opKC4hAq5grt9LTC0pGKnaGAIu4TFa3XUm/Vd3s9oNK5J9p2V1JdlKRE0IW1xJRkxJWkwIXE1aRVsISYD0Vgod4g398Sf+Q/yKDAs534mEJ7UV2wNhADLg1uadkSbxdjT+4xUHGKnrLiADLiktLS8qKhipnjKpmxg5Lit9LCI7ImlYWERNCGFGSwYZTB0LPWM9cTWbvN/etLbneJLpcHiW3FuzxvpMJ+NRZxzwihbRUNdD4E+nIJwI3+OEBAhHWJ4XKRikn2vnV2mAsNH54k60DEM5+IuTzDMC6zdETQhhRksGGQ4YDC4rfSwjOzVpWFpJS1xBS00IW1xJXE1FTUZcWwYYIAMuKS0tLyopPjZAXFxYWxIHB18dGhkcGBsecj8lGx0YGhgRGhkcGB6xZAVQn8Wks/TbX7PaXvpfGGfpbVY3ZEN4vmmh7FxKIziraa8boqnoSxtf3xIvBH7D8icJJvKSWzFnnQKuYK7fJSkpLS0oGEoZIxghLit9RkwIS0dGTEFcQUdGWwhHTghdW02oPAP4QW+8XiHW3EOlBmiO329lV5kYcMRyLBqkQJunNfZNW9dPdk2UvbZSJIxvo3P8Ph8b4+wnZeY8QfnxHlfpr33xj7GRGmrT8P1ZtlaJehsechhKGSMYIS4rfSwuOyp9exk7CEdOCFxATQhcQE1GCElYWERBS0kuGCcuK301Oykp1ywtGCspKdcYNTetq60zsRVvH9qBs2imBPyZuDrweIKi/fLM1PghLx+YXV0J");
        /// <summary>
        /// Holds 61 entries, and every value lies between its own index and 60, the last index; for
        /// example, index 2 holds 10 and index 60 holds 60.
        /// </summary>
        private static int[] order = new int[] { 30,27,10,23,36,33,38,59,52,31,11,28,36,13,33,44,33,40,55,28,56,53,45,36,24,51,38,44,30,47,39,33,34,39,42,54,45,37,39,56,50,53,50,45,46,54,59,48,51,57,59,54,59,56,55,58,59,59,58,59,60 };
        private static int key = 40;

        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
