// Stand-in for Unity's Random (UnityEngine): real math, see README.md.
namespace UnityEngine
{
    public static class Random
    {
        const int DefaultSeed = 12345;

        /// <summary>
        /// Unlike Unity, whose generator starts from an arbitrary seed on each run, this one starts
        /// from a fixed seed.
        /// </summary>
        static System.Random rng = new System.Random(DefaultSeed);

        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        // Back to the fixed default seed, so every host run draws the same numbers.
        internal static void Reset()
        {
            rng = new System.Random(DefaultSeed);
        }

        /// <summary>Uniform in [0, 1], both ends included.</summary>
        static float value
        {
            // This property is private here, unlike Unity's public Random.value.
            get { return rng.Next(0x1000001) / (float)0x1000000; }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return rng.Next(minInclusive, maxExclusive);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(value * 2f - 1f, value * 2f - 1f);
                    if (v.x * v.x + v.y * v.y <= 1f)
                    {
                        return v;
                    }
                }
            }
        }
    }
}
