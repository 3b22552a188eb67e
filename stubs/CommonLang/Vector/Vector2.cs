// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang.Vector
{
    /// <summary>
    /// A mutable 2D point (a class, so it can be null).
    /// </summary>
    public class Vector2
    {
        public Vector2()
        {
        }

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }

        public void SetX(float x)
        {
            X = x;
        }

        public void SetY(float y)
        {
            Y = y;
        }
    }
}
