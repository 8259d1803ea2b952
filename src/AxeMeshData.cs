namespace DualWeapons
{
    // The built-in model is missing art: a blank placeholder of one triangle along the grip axis
    // in one colour.
    internal static class AxeMeshData
    {
        // xyz triples, three vertices a triangle.
        internal static readonly float[] Positions =
        {
            0f, 0f, -0.3f,
            0.02f, 0f, 0.3f,
            -0.02f, 0f, 0.3f,
        };

        // RGB triples, one colour.
        internal static readonly float[] Palette = { 0.5f, 0.5f, 0.5f };

        // One palette index per triangle.
        internal static readonly int[] TriMaterial = { 0 };
    }
}
