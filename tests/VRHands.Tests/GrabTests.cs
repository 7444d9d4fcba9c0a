using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace VRHands.Tests
{
    public class GrabTests : SceneTest
    {
        [Fact]
        public void ByHandHoldFollowsTheControllerAndReleaseThrows()
        {
            box.beControlledMode = BeControlledMode.ByHand;
            var events = "";
            box.OnGrabbed = new UnityEvent();
            box.OnReleased = new UnityEvent();
            box.OnGrabbed.AddListener(() => events += "grabbed ");
            box.OnReleased.AddListener(() => events += "released");
            var body = box.GetComponent<Rigidbody>();

            GrabBox();
            Assert.Equal(box, hand.holdingObj);
            Assert.Equal(1, body.mass);
            var start = box.transform.position;
            MoveController(controller.position + new Vector3(0.1f, 0.05f, 0));
            Near(start + new Vector3(0.1f, 0.05f, 0), box.transform.position);

            for (int i = 0; i < 5; i++)
            {
                controller.position += new Vector3(0, 0.02f, 0);
                Frames(1);
            }
            hand.Release();
            Frames(1);
            Assert.Null(hand.holdingObj);
            Assert.Equal("grabbed released", events);
            Assert.Equal(2, body.mass);
            Near(new Vector3(0, 1, 0), body.velocity, 1e-3f);
            Assert.True(box.IsThrowing());
        }
    }
}
