namespace Cubicle
{
    static class Program
    {
        /// <summary>
        /// Size of the internal image the scenes render; their layout is set for 1280x720.
        /// </summary>
        public const int InternalX = 1280;
        public const int InternalY = 720;

        static void Main(string[] args)
        {
            new Demo().Run();
        }
    }
}
