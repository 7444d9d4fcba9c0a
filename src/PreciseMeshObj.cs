/*
 * Marks a proxy mesh object; key holds its source object's name.
 */
using UnityEngine;

namespace VRHands
{
    public class PreciseMeshObj : MonoBehaviour
    {
        public string key;
    }
}
