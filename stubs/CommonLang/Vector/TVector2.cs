// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang.Vector
{
    /// <summary>
    /// A 2D point.
    /// </summary>
    public class TVector2 : IVector2
    {
        public TVector2()
        {
        }

        public TVector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }
}
