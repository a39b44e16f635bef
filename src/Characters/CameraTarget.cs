/*
 * Each frame, copies Target's world position onto this object; does nothing while Target is
 * unassigned or destroyed.
 */
using UnityEngine;

namespace Characters
{
    public class CameraTarget : MonoBehaviour
    {
        public Transform Target;
        
        private void Update()
        {
            if (Target)
            {
                transform.position = Target.position;
            }
        }
    }
}
