using UnityEngine;
using VRHands;

/// <summary>
/// Only holds a Grabbable reference; it has no behaviour of its own.
/// </summary>
public class GrabbableProxy : MonoBehaviour {
    public Grabbable mandator;
}

public class TipCopy2Fbx : MonoBehaviour {
    public GameObject Standard;
    public GameObject Target;
    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }
}
