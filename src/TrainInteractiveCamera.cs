/*
 * Turns this camera rig about its yaw to follow the user train's locomotive.
 */
using UnityEngine;

public class TrainInteractiveCamera : MonoBehaviour
{
    private const float Delta = 0.001f;

    private bool _inited = false;

    public void Update()
    {
        Train train = Train.userTrain;

        if (train == null)
            return;

        Carriage locomotive = train.Locomotive;
        IRailroadMovable movable = locomotive;

        if (movable == null)
            return;

        if (!_inited)
        {
            // The position worked out here is not used afterwards; only the flag has an effect.
            Vector3 cameraPosition = movable.Position;
            cameraPosition.y = 0;

            _inited = true;
        }

        Vector3 forward = transform.right;
        Vector3 targetDir = movable.Direction;
        Vector3 diff = forward - targetDir;

        // The rig only turns while its right axis differs from the locomotive's direction by more
        // than a tiny squared amount.
        if (diff.sqrMagnitude > Delta)
        {
            Quaternion destRotation = Quaternion.Euler( 
                transform.localEulerAngles.x, 
                CameraManager.CameraTarget.eulerAngles.y, 
                transform.localEulerAngles.z);

            // Slerp by Time.deltaTime closes that fraction of the remaining angle each frame. At
            // 60 frames per second that is about 1.7 percent, so the rig eases in slowly.
            transform.localRotation = Quaternion.Slerp( transform.localRotation,
                                                        destRotation,
                                                        Time.deltaTime);
        }
    }
}
