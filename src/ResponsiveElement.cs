/*
 * Keeps an object pinned to an edge, a corner or the centre of the main orthographic camera's
 * view, in local coordinates. It moves the object again whenever PersistenceSystem raises
 * OnGraphicsChanged. OnGraphicsChanged turns the safe-area insets into world distances, and
 * UpdatePosition then asks CalculateAnchor for the anchor point and adds the chosen offset. On
 * mobile, a second anchor and offset pair can replace the normal one, and the object is scaled
 * down at Start.
 */
using UnityEngine;

public class ResponsiveElement : MonoBehaviour
{
    public enum ANCHOR
    {
        TOP_LEFT,
        BOTTOM_LEFT,
        TOP_RIGHT,
        BOTTOM_RIGHT,
        LEFT,
        TOP,
        RIGHT,
        BOTTOM,
        CENTER
    }

    Vector2 anchorPos;
    public Vector2 offset = Vector2.zero;
    public bool specialAnchorMobile = false;
    public ANCHOR anchor;
    public ANCHOR anchorIfMobile;
    public Vector2 offsetIfMobile = Vector2.zero;
    public float mobileScale = 0.7f;
    int flag = 0;
    float topOffset, bottomOffset;

    private void Awake()
    {
        // Calling the handler at once places the object before its first frame; OnDestroy removes
        // the subscription again.
        PersistenceSystem.OnGraphicsChanged += OnGraphicsChanged;
        OnGraphicsChanged();
    }

    private void OnDestroy()
    {
        PersistenceSystem.OnGraphicsChanged -= OnGraphicsChanged;
    }

    void Start()
    {
        if (PersistenceSystem.MOBILE)
        {
            // Multiplies the scene scale, so a scale of 1 becomes 0.7 with the default
            // mobileScale; Start runs once per instance.
            transform.localScale = transform.localScale * mobileScale;
        }
    }

    void Update()
    {
       
    }

    void CalculateAnchor()
    {
        float height = Camera.main.orthographicSize;        // half height
        float width = Camera.main.orthographicSize * Camera.main.aspect;  // half width

        // The mobile anchor is used only when the platform is mobile and specialAnchorMobile is
        // also set; UpdatePosition applies the same test to pick the offset.
        ANCHOR aChoice = anchor;
        if (PersistenceSystem.MOBILE && specialAnchorMobile)
        {
            aChoice = anchorIfMobile;
        }

        switch (aChoice)
        {
            // Top anchors are lowered by topOffset and bottom anchors raised by bottomOffset, so
            // they stay inside the safe area; side and centre anchors ignore the insets. With
            // orthographicSize 5 and aspect 2, TOP_RIGHT is (10, 5 - topOffset).
            case ANCHOR.TOP:
                anchorPos = new Vector3(0, height - topOffset, 0);
                break;
            case ANCHOR.TOP_LEFT:
                anchorPos = new Vector3(-width, height - topOffset, 0);
                break;
            case ANCHOR.TOP_RIGHT:
                anchorPos = new Vector3(width, height - topOffset, 0);
                break;
            case ANCHOR.BOTTOM:
                anchorPos = new Vector3(0, -height + bottomOffset, 0);
                break;
            case ANCHOR.BOTTOM_LEFT:
                anchorPos = new Vector3(-width, -height + bottomOffset, 0);
                break;
            case ANCHOR.BOTTOM_RIGHT:
                anchorPos = new Vector3(width, -height + bottomOffset, 0);
                break;
            case ANCHOR.LEFT:
                anchorPos = new Vector3(-width, 0, 0);
                break;
            case ANCHOR.RIGHT:
                anchorPos = new Vector3(width, 0, 0);
                break;
            case ANCHOR.CENTER:
                anchorPos = new Vector3(0, 0, 0);
                break;
            default:
                break;
        }
    }

    private void OnGraphicsChanged()
    {
        if (gameObject == null)
        {
            return;
        }

        flag = 2;

        Rect safeArea = Screen.safeArea;

        float height = Camera.main.orthographicSize;        // half height
        float width = Camera.main.orthographicSize * Camera.main.aspect;  // half width

        // Converts the pixel gap above the safe area into world units. With Screen.height 2000,
        // safeArea.y 100 and safeArea.height 1800, the gap is 100 px, or 0.05 of the screen; times
        // the full view height of 10 this gives 0.5.
        topOffset = (Screen.height - (safeArea.y + safeArea.height)) / Screen.height * height * 2f;
        // safeArea.y counts up from the bottom edge, so it is the bottom inset; in the same
        // example it also gives 0.5.
        bottomOffset = (safeArea.y) / Screen.height * height * 2f;

        UpdatePosition();
    }

    /// <summary>
    /// Recomputes the anchor from the current camera but reuses the insets measured by the last
    /// OnGraphicsChanged.
    /// </summary>
    public void UpdateFromOutside()
    {
        UpdatePosition();
    }

    void UpdatePosition()
    {
        CalculateAnchor();
        Vector2 off = offset;
        if (PersistenceSystem.MOBILE && specialAnchorMobile)
        {
            off = offsetIfMobile;
        }
        transform.localPosition = new Vector3(anchorPos.x + off.x, anchorPos.y + off.y, transform.localPosition.z);
        flag = 0;
    }
}
