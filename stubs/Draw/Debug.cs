// Stand-in for a debug-drawing library that no registry serves: it draws nothing.
using UnityEngine;

namespace Draw
{
    public static class Debug
    {
        public static void CrossXZ(Vector3 position, Color color, float size)
        {
        }
    }
}
