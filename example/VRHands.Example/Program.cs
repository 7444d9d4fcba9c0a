using System;
using System.Linq;
using UnityEngine;
using VRHands;
using VRHands.Example;

// The engine's part: builds a scene and runs frames; a player moves the controller and presses
// and lets go of the trigger.
DemoScene.Reset();
DemoScene.BuildContainer();
var controller = DemoScene.BuildController("RightController", new Vector3(0, 0.6f, 0.25f));
var hand = DemoScene.BuildHand(false, controller);
DemoScene.BuildCamera();
var box = DemoScene.BuildBox("Box", new Vector3(0, 0.05f, 0.3f), 0.1f);
Engine.RunFrame();

while (!hand.AimMgr.CurrentAimTarget && controller.position.y > 0.1f)
{
    controller.position += Vector3.down * 0.02f;
    Engine.RunFrame();
}
Console.WriteLine($"aim: controller at {controller.position}, hand aims at {hand.AimMgr.CurrentAimTarget?.name ?? "nothing"}");

hand.Grab();
Engine.RunFrame();
var bends = hand.fingers.Select(f => $"{f.name} {Bend(f):F0}");
Console.WriteLine($"grab: hand holds {hand.holdingObj?.name ?? "nothing"} ({box.poseType}), finger bends in degrees: {string.Join(", ", bends)}");

for (int i = 0; i < 10; i++)
{
    controller.position += new Vector3(0.01f, 0.02f, 0);
    Engine.RunFrame();
}
Console.WriteLine($"hold: controller at {controller.position}, box at {box.transform.position}");

hand.Release();
Engine.RunFrame();
Console.WriteLine($"release: hand holds {hand.holdingObj?.name ?? "nothing"}, box thrown at {box.GetComponent<Rigidbody>().velocity} m/s");

// the sum of the finger's bone turns away from its open pose
static float Bend(Finger finger)
{
    float sum = 0;
    for (var bone = finger.transform; bone.childCount > 0; bone = bone.GetChild(0))
    {
        sum += Quaternion.Angle(Quaternion.identity, bone.localRotation);
    }
    return sum;
}
