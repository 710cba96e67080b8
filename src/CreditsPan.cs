using UnityEngine;

/// <summary>
/// Pans the credits up and down: a mouse drag moves them with the pointer and the gamepad's
/// right stick scrolls them, kept between their start and `length` units above it. Sits on the
/// moving content, a child of the credits screen.
/// </summary>
public class CreditsPan : MonoBehaviour
{
    public float length = 20f;
    public float stickSpeed = 8f;

    private Vector3 startPosition;
    private bool started = false;
    private bool dragging = false;
    private Vector2 lastPointer;

    void Awake()
    {
        Init();
    }

    void Init()
    {
        if (started)
        {
            return;
        }
        startPosition = transform.localPosition;
        started = true;
    }

    /// <summary>
    /// Back to the top of the credits, dropping any drag in progress.
    /// </summary>
    public void Reset()
    {
        Init();
        transform.localPosition = startPosition;
        dragging = false;
    }

    void Update()
    {
        float offset = transform.localPosition.y - startPosition.y;

        if (Input.GetMouseButtonDown(0))
        {
            dragging = true;
            lastPointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
        if (!Input.GetMouseButton(0))
        {
            dragging = false;
        }

        if (dragging)
        {
            // The pointer's move in world units, so the credits stay under the pointer.
            Vector2 pointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            offset += pointer.y - lastPointer.y;
            lastPointer = pointer;
        }
        else if (GamepadCursorManager.instance.usingController)
        {
            // Pushing the stick down reads further down the credits, which moves them up.
            offset -= GamepadCursorManager.instance.move2.y * stickSpeed * Time.deltaTime;
        }

        offset = Mathf.Clamp(offset, 0, length);
        transform.localPosition = new Vector3(transform.localPosition.x, startPosition.y + offset, transform.localPosition.z);
    }
}
