/*
 * Each frame, once the entity's network object is valid, offsets a face transform from its
 * starting local position along the entity's networked look direction, scaled by _moveRadius.
 */
using UnityEngine;

public class EntityFace : MonoBehaviour
{
    [SerializeField]
    private float _moveRadius = 0.1f;

    private Entity _entity;
    private Transform _faceContent;
    private Vector2 _initialFacePosition;

    private void Awake()
    {
        _entity = GetComponentInParent<Entity>();
        _faceContent = GetComponentInChildren<Transform>();
        _initialFacePosition = _faceContent.localPosition;
    }

    private void Update()
    {
        if (_entity == null || _entity.Object == null || !_entity.Object.IsValid) return;

        MoveFace();
    }

    private void MoveFace()
    {
        Vector2 direction = _entity.NetworkedState.lookDirection;
        // With radius 0.1 and a look direction of (1, 0), the face sits 0.1 units right of its
        // start; a zero look direction returns it to the start.
        _faceContent.localPosition = _initialFacePosition + direction * _moveRadius;
    }
}
