using UnityEngine;

namespace VRHands
{
    public class TransformUtils
    {
        private static Quaternion QuaternionNormalize(Quaternion q)
        {
            float mag = Mathf.Sqrt(Quaternion.Dot(q, q));
            // A zero twist, e.g. a 180° turn about X measured against Y giving (0,0,0,0), falls
            // back to identity.
            if (mag < Mathf.Epsilon || float.IsInfinity(mag))
            {
                return Quaternion.identity;
            }
            if (float.IsInfinity(mag))
            {
                Debug.Log("mag:" + mag);
            }
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }
        /// <summary>
        /// Twist of rotation about direction, which must be unit length. Example: 90° about Y is
        /// (0, 0.7071, 0, 0.7071), and with direction Y it comes back unchanged.
        /// </summary>
        public static Quaternion GetRotationComponentAboutAxis(Quaternion rotation, Vector3 direction)
        {
            var tmpDir = new Vector3(rotation.x, rotation.y, rotation.z);
            // Compute dot product of vector part of the quaternion and axis.
            float dot = Vector3.Dot(tmpDir, direction);

            var v = dot * direction;  //projection of vector part of quaternion onto the axis.
            var result = new Quaternion(v.x, v.y, v.z, rotation.w);  //Twist rotation.
            result = QuaternionNormalize(result);//Normalize.

            // q and -q are the same rotation, so this changes only the sign of the result.
            if (dot < 0.0)  //If dot product is neagtive, flip the twist.
            {
                result.x = -result.x;
                result.y = -result.y;
                result.z = -result.z;
                result.w = -result.w;
            }

            return result;
        }
    }
}
