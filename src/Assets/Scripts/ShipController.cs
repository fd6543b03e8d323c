/*
 * Drives a ship from two input axes each physics step: throttle pushes along the body's rotated up
 * direction, and the rotator axis applies torque, negated so positive input turns clockwise.
 */
using UnityEngine;

namespace bla.LanteTor.Grav
{
    public class ShipController : MonoBehaviour
    {
        private Rigidbody2D body;
        public string throttleAxis = "Throttle";
        public string rotatorAxis = "Rotator";
        public float throttleSensitivity = 1.0f;
        public float rotatorSensitivity = 1.0f;

        void Awake()
        {
            body = GetComponent<Rigidbody2D>();
        }

        void FixedUpdate()
        {
            float thrust = throttleSensitivity * Input.GetAxis(throttleAxis);
            float rotation = rotatorSensitivity * Input.GetAxis(rotatorAxis);
            body.AddForce(Quaternion.Euler(0.0f, 0.0f, body.rotation) * new Vector2(0.0f, thrust));
            body.AddTorque(-rotation);
        }
    }
}
