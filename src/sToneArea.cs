/*
 * Marks a rectangular ground-plane zone with a tone state that sToneControl polls every frame.
 * ViewState and ActorState report whether the camera or the player transform lies within a
 * Dimension-sized rectangle around the zone's start position. Each finds its source lazily and
 * reports false until it has one. Editor gizmos colour and label the zone by ZoneState.
 */
using UnityEngine;

public class sToneArea : MonoBehaviour
{
    #region “Settings and Declarations

    public sToneControl.States ZoneState;
    public Vector2 Dimension = Vector2.one;

    private float rx, ry;
    private Vector2 staticPosition;
    private Transform viewSource, actorSource;

    #endregion “Settings and Declarations


    /********************
     * Unity MonoBehaviour
     *********************/

    #region “Unity Functions”

    #region “Start ()”
    private void Start()
    {
        // Removes itself when the tone setting is off or no sToneControl exists. The XZ position
        // is captured once here, so moving the zone later does not move its test rectangle.
        if (!gSys.Settings.sTone || !FindObjectOfType<sToneControl>())
        {
            Destroy(gameObject);
            return;
        }

        // Store Mask-Position
        staticPosition = new Vector2(transform.position.x, transform.position.z);
    }
    #endregion “Start ()”

    #endregion “Unity Functions”


    /// <summary>
    /// The read that finds a VehicleCamera, or failing that any Camera, still returns false, and
    /// testing starts on the next read. It stays false if neither exists.
    /// </summary>
    public bool ViewState
    {
        get
        {
            if (viewSource)
            {
                return checkRect(new Vector2(viewSource.position.x, viewSource.position.z), Dimension, staticPosition);
            }
            else
            {
                // View Collider
                if (FindObjectOfType<VehicleCamera>())
                {
                    viewSource = FindObjectOfType<VehicleCamera>().transform;
                }
                else if (FindObjectOfType<Camera>())
                {
                    viewSource = FindObjectOfType<Camera>().transform;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Takes pTrans from GamePlayControl once both exist; until then, and on the lookup read
    /// itself, it reports false.
    /// </summary>
    public bool ActorState
    {
        get
        {
            if (actorSource)
            {
                return checkRect(new Vector2(actorSource.position.x, actorSource.position.z),
                                            Dimension, staticPosition);
            }
            else
            {
                // Actor Collider
                if (FindObjectOfType<GamePlayControl>() &&
                    FindObjectOfType<GamePlayControl>().pTrans)
                {
                    actorSource = FindObjectOfType<GamePlayControl>().pTrans;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Inclusive centre test, symmetric in which point is treated as the centre. With Dimension (4,
    /// 2), rx is 2 and ry is 1. A source at (1.5, 0.5) from a zone at (0, 0) is inside, while one
    /// at (2.5, 0) is not.
    /// </summary>
    private bool checkRect(Vector2 actor, Vector2 size, Vector2 origine)
    {
        rx = size.x / 2f;
        ry = size.y / 2f;
        return origine.x >= actor.x - rx && origine.x <= actor.x + rx && origine.y >= actor.y - ry && origine.y <= actor.y + ry;
    }

    private void OnDrawGizmos()
    {
        // Normal and Undefined fall through to red and the invalid icon.
        Gizmos.color = ZoneState == sToneControl.States.Bright ? Color.white :
                            ZoneState == sToneControl.States.HalfTone ? Color.cyan :
                            ZoneState == sToneControl.States.Dark ? Color.blue :
                            Color.red;

        Gizmos.DrawWireCube(transform.position, new Vector3(Dimension.x, 0.1f, Dimension.y));

        switch (ZoneState)
        {
            case sToneControl.States.Bright:
                {
                    Gizmos.DrawIcon(transform.position + Vector3.up * 0.5f, "gizmo_sTone_bright");
                    break;
                }
            case sToneControl.States.HalfTone:
                {
                    Gizmos.DrawIcon(transform.position + Vector3.up * 0.5f, "gizmo_sTone_halftone");
                    break;
                }
            case sToneControl.States.Dark:
                {
                    Gizmos.DrawIcon(transform.position + Vector3.up * 0.5f, "gizmo_sTone_dark");
                    break;
                }
            default:
                {
                    Gizmos.DrawIcon(transform.position + Vector3.up * 0.5f, "gizmo_sTone_invalid");
                    break;
                }
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Renames the object after its state whenever it is drawn selected.
        name = "sToneArea_" + ZoneState.ToString();
    }
}
