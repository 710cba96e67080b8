/*
 * Saves a PNG of what the main camera sees at a chosen size, by rendering it once into an
 * offscreen texture instead of copying the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ScreenCaptureCommand : MonoBehaviour
{
    private static ScreenCaptureCommand instance;

    void Awake()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public static IEnumerator TakeScreenShotDelayed(string path, int width, int height)
    {
        // This must run as a coroutine; waiting for the end of the frame captures after rendering
        // finishes.
        yield return new WaitForEndOfFrame();
        TakeScreenshot(path, width, height);
    }

    public static void TakeScreenshot(string path, int width, int height)
    {

        Camera camera = Camera.main;
        RenderTexture oldTarget = camera.targetTexture;

        RenderTexture renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);

        camera.targetTexture = renderTexture;
        camera.Render();

        // ReadPixels reads from the active render texture, so this must be set first.
        RenderTexture.active = renderTexture;
        
        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);

        // The camera's own target is put back so later frames render as before.
        camera.targetTexture = oldTarget;
        RenderTexture.active = null;

        Destroy(renderTexture);
        
        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        File.WriteAllBytes(path, bytes);
        
    }
}
