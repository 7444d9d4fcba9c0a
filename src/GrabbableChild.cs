/*
 * Links a collider-bearing descendant to its Grabbable, storing its depth and the parent's name,
 * and adds itself to grabbableChildren.
 */
using UnityEngine;

namespace VRHands
{
	public class GrabbableChild : MonoBehaviour
	{
		public Grabbable grabParent;
		public int depth;
		public string parentName;

		public void SetUp(Grabbable grabbable, int i, string gameObjectName)
		{
			grabParent = grabbable;
			depth = i;
			parentName = gameObjectName;
			grabbable.grabbableChildren.Add(this);
		}
	}
}
