/*
 * Frames all tracked ships with an orthographic camera each frame. Update builds a box around the
 * ships, padding each by half its larger sprite side plus the margins. It centres the camera on
 * the ships' average position and eases the orthographic size toward what the box needs. Moves
 * either snap, or, while panning is set, follow a HOTween tween that is retargeted every frame
 * until it arrives. BumpZoom adds a temporary margin that Update decays, and the screen helpers
 * map world points to pixel coordinates.
 */
using UnityEngine;

public class BattleCameraController : NonPersistentSingleton<BattleCameraController>
{
    [SerializeField] private Ship[] m_trackingShips = null;
    [SerializeField] private float m_cameraZoomSpeed = 0.1f;

    private float m_screenRatio;
    [SerializeField] private float m_minSize = 1.0f;
    [SerializeField] private float m_margin = 4.0f;

    [SerializeField] private float m_panDuration = 1.5f;

    private Vector2 m_currentMin;
    private Vector2 m_currentMax;

    [SerializeField] private GameObject m_backgroundSprite;
    private bool m_panning;

    private float m_tempMargin;

    private Holoville.HOTween.Tweener m_panTweener;

    /// <summary>
    /// Write-only. Setting it true makes Update tween to the target instead of snapping, and Update
    /// clears it on arrival.
    /// </summary>
    public bool panning
    {
        set
        {
            m_panning = value;
        }
    }

    void Start()
    {
        // Read once here; CalculateCameraSize uses it to turn the box width into the height needed
        // to show that width.
        m_screenRatio = (float)Screen.width / (float)Screen.height;
    }

    public void SetShips(Ship[] t)
    {
        m_trackingShips = t;
    }

    void Update()
    {
        // Nothing happens until a first ship is set and still exists; later entries may be null or
        // destroyed.
        if (m_trackingShips != null && m_trackingShips.Length > 0 && m_trackingShips[0] != null)
        {
            // Decrease temporary margin over time
            m_tempMargin -= Time.deltaTime * 5.0f;
            // Decays at 5 units per second. BumpZoom adds 25 per second, so calling it every frame
            // grows the margin by a net 20 units per second.
            if (m_tempMargin < 0.0f)
            {
                m_tempMargin = 0.0f;
            }

            var cam = GetComponent<Camera>();

            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);

            var validShipList = new System.Collections.Generic.List<Transform>();
            validShipList.Add(m_trackingShips[0].transform);

            if (m_trackingShips.Length > 1)
            {
                for (int i = 1; i < m_trackingShips.Length; i++)
                {
                    // Unity's bool conversion skips null and destroyed ships.
                    if (m_trackingShips[i])
                    {
                        validShipList.Add(m_trackingShips[i].transform);
                    }
                }
            }

            Vector3 centralPoint = Vector3.zero;

            foreach (var ship in validShipList)
            {
                var s = ship.GetComponent<Ship>();
                // A ship without a sprite keeps zero-size bounds, so only the margins pad it.
                Bounds bounds = new Bounds();

                if (s.spriteRenderer.sprite != null)
                {
                    bounds = s.spriteRenderer.sprite.bounds;
                }

                // Example: a 3 by 2 sprite with margin 4 and no temporary margin gives (3 + 4) / 2
                // = 3.5, so a ship at (10, 0) covers x from 6.5 to 13.5.
                float max_scale = (bounds.size.x > bounds.size.y) ? bounds.size.x : bounds.size.y;

                max_scale += m_margin + m_tempMargin;

                max_scale /= 2.0f;

                float xmin = ship.position.x - max_scale;
                float ymin = ship.position.y - max_scale;
                float xmax = ship.position.x + max_scale;
                float ymax = ship.position.y + max_scale;

                // A lone ship's box is stretched to where it will be after one second at its
                // current velocity, so the view leads its motion. This step requires a Rigidbody2D
                // on the ship.
                if (validShipList.Count == 1)
                {
                    Vector2 minNext = new Vector2(xmin, ymin) + ship.GetComponent<Rigidbody2D>().velocity;
                    Vector2 maxNext = new Vector2(xmax, ymax) + ship.GetComponent<Rigidbody2D>().velocity;

                    xmin = Mathf.Min(minNext.x, xmin);
                    ymin = Mathf.Min(minNext.y, ymin);
                    xmax = Mathf.Max(maxNext.x, xmax);
                    ymax = Mathf.Max(maxNext.y, ymax);
                }

                if (xmin < min.x)
                {
                    min.x = xmin;
                }

                if (ymin < min.y)
                {
                    min.y = ymin;
                }

                if (xmax > max.x)
                {
                    max.x = xmax;
                }

                if (ymax > max.y)
                {
                    max.y = ymax;
                }

                centralPoint += ship.position;
            }

            DebugRect(min, max, new Color(1.0f, 1.0f, 1.0f, 0.5f));

            m_currentMin += (min - m_currentMin);
            m_currentMax += (max - m_currentMax);

            // The box sets only the size; the camera position is the mean of the ship positions,
            // placed at z -10.
            Vector3 position = centralPoint / validShipList.Count;
            position.z = -10;

            DebugRect(m_currentMin, m_currentMax, new Color(1.0f, 1.0f, 1.0f, 0.9f));

            float size = CalculateCameraSize(m_currentMin, m_currentMax);

            size = Mathf.Max(size, m_minSize);

            // Moves the fraction m_cameraZoomSpeed * deltaTime of the gap each frame. Example:
            // going from 5 toward 9 with speed 0.1 and deltaTime 0.02, the size becomes 5.008.
            cam.orthographicSize += (size - cam.orthographicSize) * m_cameraZoomSpeed * Time.deltaTime;

            // Keeps the background scale proportional to the view height; for example, size 10
            // gives scale 0.45.
            float bgSize = (cam.orthographicSize * 0.045f /*Magic number*/);

            m_backgroundSprite.transform.localScale = new Vector3(bgSize, bgSize, 1.0f);

            if (m_panning)
            {
                if (m_panTweener == null)
                {
                    // The first panning frame starts a tween of the transform position over
                    // m_panDuration, with exponential ease in and out.
                    m_panTweener = Holoville.HOTween.HOTween.To(transform, m_panDuration, "position", position, false, Holoville.HOTween.EaseType.EaseInOutExpo, 0.0f);
                }
                else
                {
                    // Later frames restart the tween toward the latest target with the pan time
                    // still left, so moving ships do not leave it aiming at an old point.
                    m_panTweener.ResetAndChangeParms(Holoville.HOTween.TweenType.To, m_panDuration - m_panTweener.elapsed, new Holoville.HOTween.TweenParms().Prop("position", position));
                }

                // Within 0.01 units the pan ends, and the next frame snaps the position directly.
                if ((cam.transform.position - position).magnitude < 0.01f)
                {
                    m_panning = false;
                    m_panTweener = null;
                }
            }
            else
            {
                cam.transform.position = position;
            }
        }
    }

    private float CalculateCameraSize(Vector2 min, Vector2 max)
    {
        // Divides the width by the aspect ratio to get the height that shows it. The larger of
        // that and the box height, halved, is the orthographic size. Example: a 32 by 10 box at
        // 16:9 gives 18 against 10, so the size is 9.
        float verticalSize = (max.x - min.x) / m_screenRatio;
        float horizontalSize = max.y - min.y;

        float size = (verticalSize > horizontalSize) ? verticalSize : horizontalSize;
        size /= 2.0f;

        return size;
    }

    void DebugRect(Vector2 min, Vector2 max, Color color)
    {
    }

    public bool IsVisible(Vector3 position)
    {
        var cam = GetComponent<Camera>();
        var screen_pos = cam.WorldToScreenPoint(position);

        // Strict comparisons count a point exactly on a screen edge as not visible.
        bool xValid = (screen_pos.x > 0 && screen_pos.x < Screen.width);
        bool yValid = (screen_pos.y > 0 && screen_pos.y < Screen.height);

        return xValid && yValid;
    }

    public Vector3 ScreenPosition(Vector3 position, bool clampedToScreen = false)
    {
        var cam = GetComponent<Camera>();
        var screen_pos = cam.WorldToScreenPoint(position);

        // Limits x and y to the screen rectangle, edges included; z is left as the distance from
        // the camera.
        if (clampedToScreen)
        {
            screen_pos.x = Mathf.Clamp(screen_pos.x, 0.0f, Screen.width);
            screen_pos.y = Mathf.Clamp(screen_pos.y, 0.0f, Screen.height);
        }

        return screen_pos;
    }

    internal void BumpZoom()
    {
        // Based on frame time, so one call adds about 0.42 at 60 frames per second.
        m_tempMargin += Time.deltaTime * 25.0f;
    }
}
