using UnityEngine;
using VRHands.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VRHands.Tests
{
    /// <summary>
    /// Each test starts on an empty scene with the hand container, a camera, a right hand whose
    /// palm is 0.55 m above a 0.1 m box at the origin, after one frame.
    /// </summary>
    public abstract class SceneTest
    {
        protected readonly Transform controller;
        protected readonly Hand hand;
        protected readonly Grabbable box;

        protected SceneTest()
        {
            DemoScene.Reset();
            DemoScene.BuildContainer();
            DemoScene.BuildCamera();
            controller = DemoScene.BuildController("RightController", new Vector3(0, 0.6f, -0.05f));
            hand = DemoScene.BuildHand(false, controller);
            box = DemoScene.BuildBox("Box", Vector3.zero + Vector3.up * 0.05f, 0.1f);
            Frames(1);
        }

        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
        {
            Assert.True((expected - actual).magnitude < tolerance, $"expected {expected.ToString("F4")}, got {actual.ToString("F4")}");
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.RunFrame();
            }
        }

        /// <summary>
        /// Moves the controller and runs two frames: a joint follows its hand one frame late.
        /// </summary>
        protected void MoveController(Vector3 position)
        {
            controller.position = position;
            Frames(2);
        }

        /// <summary>
        /// Brings the palm 0.1 m above the box's top, grabs, and runs a frame.
        /// </summary>
        protected void GrabBox(Hand grabber = null)
        {
            MoveController(new Vector3(0, 0.2f, -0.05f));
            (grabber ?? hand).Grab();
            Frames(1);
        }
    }
}
