// Stand-in for PrimitivesPro: the options of the generated shapes.
namespace PrimitivesPro.Primitives
{
    public enum NormalsType
    {
        Face,
        Vertex,
        Split
    }

    public enum PivotPosition
    {
        Bottom,
        Center,
        Top
    }
}
