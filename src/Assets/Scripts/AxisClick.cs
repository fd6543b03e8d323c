/*
 * Turns an input axis into a button with edge detection: Update records whether the axis is at or
 * past threshold, and Press or Release report a change since the previous Update.
 */
using UnityEngine;

namespace bla
{
    [System.Serializable]
    public class AxisClick
    {
        public string axisName = "AxisName";
        public float threshold = 0.5f;
        private bool last;
        private bool current;

        public bool Press()
        {
            return current && !last;
        }

        public bool Release()
        {
            return !current && last;
        }

        public bool Hold()
        {
            return current;
        }

        public void Update()
        {
            last = current;
            current = Input.GetAxis(axisName) >= threshold;
        }
    }
}
