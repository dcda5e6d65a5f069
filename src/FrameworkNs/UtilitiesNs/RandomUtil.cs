namespace FrameworkNs.UtilitiesNs
{
    public static class RandomUtil
    {
        /// <summary>
        /// A number in [min, max) from the given generator.
        /// </summary>
        public static float Range(System.Random random, float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }
}
