/*
 * Renders a camera once into a new render texture of the requested size, reads the pixels back
 * into an RGBA32 texture, and then gives the camera back whatever target texture it had before.
 * The PNG and JPG helpers each take that capture, encode it, destroy the texture, create the
 * destination folder when the path names one, and write the bytes to disk.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

public class ImageCapturer
{
    public static Texture2D CaptureImage(Camera camera, int destWidth, int destHeight)
    {
        RenderTexture old = null;

        // Wipe existing render texture if it exists
        if (camera.targetTexture != null)
        {
            // The camera's current target is kept here so it can be restored after the capture; if
            // it had none, it is restored to null.
            old = camera.targetTexture;
            camera.targetTexture = null;
        }

        // Create new render texture
        int depth = 24;
        RenderTextureFormat format = RenderTextureFormat.Default;

        RenderTexture renderTexture = new RenderTexture(destWidth, destHeight, depth, format);
        camera.targetTexture = renderTexture;
        // ReadPixels reads from RenderTexture.active, so the new texture must be made active
        // before the read.
        RenderTexture.active = renderTexture;

        // Render to target texture
        camera.Render();

        // Create 2D texture and capture render texture
        bool highQuality = false;
        Texture2D outImage = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, highQuality);
        // Copies the whole render texture, starting from its origin, into the texture's CPU-side
        // pixels.
        outImage.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        outImage.Apply();

        // Cleanup
        RenderTexture.active = null;
        // Release frees the GPU memory that backs the temporary render texture.
        renderTexture.Release();

        // Restore old render texture to camera
        camera.targetTexture = old;

        return outImage;
    }

    public static void CapturePNG(Camera camera, int destWidth, int destHeight, string destPath)
    {
        Texture2D image = CaptureImage(camera, destWidth, destHeight);
        byte[] data = image.EncodeToPNG();
        // Only the encoded bytes are needed after this, so the texture is destroyed here.
        Object.Destroy(image);

        string dir = Path.GetDirectoryName(destPath);
        // A bare file name gives no folder part, so no directory is created and the file is
        // written relative to the working directory.
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        File.WriteAllBytes(destPath, data);
    }

    public static void CaptureJPG(Camera camera, int destWidth, int destHeight, string destPath, int jpgQuality = 100)
    {
        Texture2D image = CaptureImage(camera, destWidth, destHeight);
        // jpgQuality runs from 1 to 100 and defaults to the highest.
        byte[] data = image.EncodeToJPG(jpgQuality);
        Object.Destroy(image);

        string dir = Path.GetDirectoryName(destPath);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        File.WriteAllBytes(destPath, data);
    }
}
