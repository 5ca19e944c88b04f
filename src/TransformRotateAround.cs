/*
 * Orbits this object around a target point every frame, around an axis chosen once in Awake from
 * the Direction field, with turnSpeed in degrees per second.
 */
using UnityEngine;

public class TransformRotateAround : MonoBehaviour
{
    [SerializeField]
    private Transform aroundTarget;
    [SerializeField]
    private float turnSpeed = 1;
    [SerializeField]
    private Direction direction;
    /// <summary>
    /// When set, the orbit keeps turning even while Time.timeScale is 0.
    /// </summary>
    [SerializeField]
    private bool unscaledTime;

    private Vector3 dir;

    private void Awake()
    {
        SetRotationAxis();
    }

    private void Update()
    {
        RotateAroundTarget();
    }

    /// <summary>
    /// Rota el objeto respecto al target
    /// </summary>
    public void RotateAroundTarget()
    {
        // The angle per frame is speed times frame time, so turnSpeed 90 at 0.016 s turns about
        // 1.44 degrees.
        transform.RotateAround(aroundTarget.position, dir, turnSpeed * (unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime));
    }

    /// <summary>
    /// This runs only from Awake, so changing direction afterwards leaves the cached axis
    /// unchanged.
    /// </summary>
    private void SetRotationAxis()
    {
        switch (direction)
        {
            case Direction.Up:
                dir = Vector3.up;
                break;
            case Direction.Down:
                dir = Vector3.down;
                break;
            case Direction.Right:
                dir = Vector3.right;
                break;
            case Direction.Left:
                dir = Vector3.left;
                break;
            case Direction.Forward:
                dir = Vector3.forward;
                break;
            case Direction.Back:
                dir = Vector3.back;
                break;
            default:
                dir = Vector3.up;
                break;
        }
    }
}
