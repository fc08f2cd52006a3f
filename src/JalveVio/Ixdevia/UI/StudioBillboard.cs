/*
 * In each LateUpdate, turns this object to share a target transform's forward direction. When
 * targetCamera is set and there is no target yet, it takes the camera from CameraControl and keeps
 * it as the target.
 */
using UnityEngine;

namespace JalveVio.Ixdevia.UI
{
    public class StudioBillboard : MonoBehaviour
    {
        public Transform target;

        public bool targetCamera = false;

        // Update is called once per frame
        void LateUpdate()
        {
            if (target == null && targetCamera)
            {
                target = JalveVio.Bottango.UI.CameraControl.Instance.GetCamera().transform;
            }
            if (target != null)
            {
                transform.forward = target.transform.forward;
            }

        }
    }
}
