/*
 * Empty marker component with no data or behaviour of its own.
 */
using UnityEngine;

namespace VRHands
{	
	public class GrabbablePoseIgnore : MonoBehaviour 
	{
		
	}
}
