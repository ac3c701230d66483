/*
 * Keeps the camera following a target transform that SetTarget assigns on the single instance.
 * After the other updates each frame, it either eases toward the target plus a fixed offset or
 * snaps onto it, depending on a settings flag.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    private Vector3 _offset = new Vector3(0f, 0f, -10f);
    private float _smoothTime = 0.25f;
    private Vector3 _velocity = Vector3.zero;
    private Transform _target;
    public static CameraFollow Instance { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    void LateUpdate()
    {
        if (_target == null)
            return;

        if (SettingsManager.Instance.GetSettingsData().SmoothCameraFollow == true)
        {
            Vector3 targetPosition = _target.position + _offset;
            // SmoothDamp reads and updates _velocity by ref, so the value must persist between
            // frames; the camera trails the target by roughly 0.25 s.
            transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref _velocity, _smoothTime);
        }
        else
        {
            transform.position = _target.position + _offset;
        }
    }

    public void SetTarget(Transform target)
    {
        _target = target;
    }
}
