/*
 * Builds paths under Data.PDP_PATH for coloring saves, their thumbnails and user-created pages; it
 * also lists and deletes those files and saves or restores a whole coloring session. An id's
 * prefix decides its folder: free-draw ids go in a FreeDraw subfolder. Saving runs each surface
 * system's Serialize into one ColoringSaveData, writes it as GZip-compressed UTF-8 JSON, then
 * captures a JPG thumbnail beside it. Loading reads the file back and hands the data to each
 * system, lines first. Both run as coroutines on the SurfaceManager and report through callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;

public class ColoringSerialization 
{
    private static string _coloringSaveLocation = "ColoringSaves";
    private static string _freeDrawSubFolder = "FreeDraw";
    private static string _extension = ".gz";
    private static string _freeDrawPrefix = "fd_";

    private static string _thumbnailSuffix = "_thumb.jpg";
    private static int _thumbnailWidth = 640;
    private static int _thumbnailHeight = 480;
    private static int _thumbnailQuality = 90;

    private static string _userCreatedPageLocation = "UserCreatedPages";
    private static string _userCreatedPagePrefix = "ucp_";
    private static string _userCreatedPageExtension = ".jpg";

    /// <summary>
    /// For example, id "fd_456" gives [Path]/ColoringSaves/FreeDraw/fd_456.gz, while an id without
    /// the free-draw prefix, such as "page7", gives [Path]/ColoringSaves/page7.gz.
    /// </summary>
    public static string GetColoringSavePath(string coloringSaveId)
    {
        // [Path]
        string path = Data.PDP_PATH;
        
        // [Path]/ColoringSaves
        path = Path.Combine(path, _coloringSaveLocation);

           // [Path]/ColoringSaves/FreeDraw
        if (IsFreeDrawId(coloringSaveId))
        {
            path = Path.Combine(path, _freeDrawSubFolder);
        }

        // [Path]/ColoringSaves/FreeDraw/fd_456.gz
        path = Path.Combine(path, coloringSaveId + _extension);

        return path;
    }

    public static string GetThumbnailPath(string coloringSaveId)
    {
        string path = GetColoringSavePath(coloringSaveId);

        // [Path]/ColoringSaves/FreeDraw/fd_456_thumb.jpg
        path = CreateThumbnailPath(path);

        return path;
    }

    /// <summary>
    /// Only the last extension is replaced: .../fd_456.gz becomes .../fd_456_thumb.jpg, in the same
    /// folder as the save.
    /// </summary>
    private static string CreateThumbnailPath(string basePath)
    {
        // create the thumbnail path from the base path
        // folder/filename_thumb.jpg
        string directory = Path.GetDirectoryName(basePath);

        string filename = Path.GetFileNameWithoutExtension(basePath);
        filename += _thumbnailSuffix;

        basePath = Path.Combine(directory, filename);

        return basePath;
    }

    public static string GetUserCreatedPagePath(string pageId)
    {
        // [Path]
        string path = Data.PDP_PATH;

        // [Path]/UserCreatedPages
        path = Path.Combine(path, _userCreatedPageLocation);

        // [Path]/UserCreatedPages/ucp_456.jpg
        path = Path.Combine(path, pageId + _userCreatedPageExtension);

        return path;
    }

    public static string GetUserCreatedPageThumbnailPath(string pageId)
    {
        string path = GetUserCreatedPagePath(pageId);

        // [Path]/UserCreatedPages/ucp_456_thumb.jpg
        path = CreateThumbnailPath(path);

        return path;
    }

    public static string GetFreeDrawFolder()
    {
        // [Path]
        string path = Data.PDP_PATH;

        // [Path]/ColoringSaves
        path = Path.Combine(path, _coloringSaveLocation);

        // [Path]/ColoringSaves/FreeDraw
        path = Path.Combine(path, _freeDrawSubFolder);

        return path;
    }

    /// <summary>
    /// Appends to the list given, without clearing it. A missing folder is created and nothing is
    /// added.
    /// </summary>
    public static void GetFreeDrawFiles(List<string> files)
    {
        string path = GetFreeDrawFolder();

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            return;
        }

        DirectoryInfo dirInfo = new DirectoryInfo(path);

        // Thumbnails end in .jpg, so the "*.gz" pattern lists only save files.
        string ex = "*" + _extension;
        FileSystemInfo[] infos = dirInfo.GetFileSystemInfos(ex);
        // The comparer takes the second item's time first, so the newest-written files come first.
        Array.Sort(infos, (info1, info2) => { return info2.LastWriteTimeUtc.CompareTo(info1.LastWriteTimeUtc); });
        foreach (FileSystemInfo finfo in infos)
        {
            files.Add(finfo.FullName);
        }
    }
    public static void GetUserCreatedPageFiles(List<string> files)
    {
        // [Path]
        string path = Path.Combine(Data.PDP_PATH, _userCreatedPageLocation);

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            return;
        }

        DirectoryInfo dirInfo = new DirectoryInfo(path);

        // "*.jpg" also matches the _thumb.jpg thumbnails, which the loop below drops.
        string ex = "*" + _userCreatedPageExtension;
        FileSystemInfo[] infos = dirInfo.GetFileSystemInfos(ex);
        Array.Sort(infos, (info1, info2) => { return info2.LastWriteTimeUtc.CompareTo(info1.LastWriteTimeUtc); });
        foreach (FileSystemInfo finfo in infos)
        {
            // ignore thumbnail suffixes
            if (finfo.FullName.EndsWith(_thumbnailSuffix))
            {
                continue;
            }
            files.Add(finfo.FullName);
        }
    }

    /// <summary>
    /// Each file is deleted only if it exists; a missing save or thumbnail is skipped.
    /// </summary>
    public static void DeleteColoringFiles(string coloringSaveId)
    {
        // look for save and thumb and delete
        string saveFile = FindColoringSaveFile(coloringSaveId);
        string saveThumb = FindColoringThumbnail(coloringSaveId);
        if (!string.IsNullOrEmpty(saveFile))
        {
            File.Delete(saveFile);
        }

        if (!string.IsNullOrEmpty(saveThumb))
        {
            File.Delete(saveThumb);
        }
    }

    public static string FindColoringSaveFile(string coloringSaveId)
    { 
        string path = GetColoringSavePath(coloringSaveId);

        if (File.Exists(path))
        {
            return path;
        }

        return null;
    }

    public static string FindColoringThumbnail(string coloringSaveId)
    {
        // look in pdp path (location to save data)
        // for this file, if it exists, return the path.
        string path = GetThumbnailPath(coloringSaveId);

        if (File.Exists(path))
        {
            return path;
        }

        return null;
    }

    public static string GenerateFreeDrawId()
    {
        // A new GUID after the prefix makes each id unique, and the prefix later routes its save
        // into the FreeDraw folder.
        return _freeDrawPrefix + System.Guid.NewGuid().ToString();
    }

    /// <summary>
    /// The prefix alone decides whether GetColoringSavePath adds the FreeDraw subfolder.
    /// </summary>
    public static bool IsFreeDrawId(string coloringSaveId)
    {
        return coloringSaveId.StartsWith(_freeDrawPrefix);
    }

    public static string GenerateUserCreatedPageId()
    {
        return _userCreatedPagePrefix + System.Guid.NewGuid().ToString();
    }

    public static bool IsUserCreatedPageId(string pageId)
    {
        return pageId.StartsWith(_userCreatedPagePrefix);
    }

    public static void CaptureThumbnail(Camera camera, string thumbnailPath)
    {
        // Thumbnails are always 640 by 480 JPGs at quality 90.
        ImageCapturer.CaptureJPG(camera, _thumbnailWidth, _thumbnailHeight, thumbnailPath, _thumbnailQuality);
    }

    #region Serialization

    public static void Serialize(SurfaceManager surfaceManager, string coloringSaveId, Action<bool, string, string> finishedCallback)
    {
        // The class has no MonoBehaviour of its own, so the coroutine runs on the SurfaceManager.
        surfaceManager.StartCoroutine(SerializeCoroutine(surfaceManager, coloringSaveId, finishedCallback));
    }

    /// <summary>
    /// The systems fill the shared data one after another in the order Coloring, Stickers, Lines,
    /// Effects, each finishing before the next starts.
    /// </summary>
    private static IEnumerator SerializeCoroutine(SurfaceManager surfaceManager, string coloringSaveId, Action<bool, string, string> finishedCallback)
    {
        // create data
        ColoringSaveData data = new ColoringSaveData();

        // serialize all systems
        yield return surfaceManager.StartCoroutine(surfaceManager.Coloring.Serialize(data));
        yield return surfaceManager.StartCoroutine(surfaceManager.Stickers.Serialize(data));
        yield return surfaceManager.StartCoroutine(surfaceManager.Lines.Serialize(data));
        yield return surfaceManager.StartCoroutine(surfaceManager.Effects.Serialize(data));

        // get a path for serialization
        string savePath = GetColoringSavePath(coloringSaveId);

        // make the directory if it doesn't exist
        string dir = Path.GetDirectoryName(savePath);
        // The folder is created first, because File.Create does not create missing directories.
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // serialize to json
        string json = JsonUtility.ToJson(data);

        // save out the file in a compressed manner 
        using (FileStream fileStream = File.Create(savePath))
        {
            using (GZipOutputStream gzipStream = new GZipOutputStream(fileStream))
            {
                byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
                gzipStream.Write(jsonBytes, 0, jsonBytes.Length);
                // Closing the GZip stream writes the compressed tail, so the file is complete when
                // the using blocks end.
                gzipStream.Close();
            }
        }

        // capture a thumbnail
        string thumbnailPath = GetThumbnailPath(coloringSaveId);
        // The thumbnail shows what CaptureCamera sees once the file is written, and the callback
        // gets both paths.
        CaptureThumbnail(surfaceManager.CaptureCamera, thumbnailPath);

        finishedCallback?.Invoke(true, savePath, thumbnailPath);
    }


    public static void Deserialize(SurfaceManager surfaceManager, string coloringSaveId, Action<bool> finishedCallback)
    {
        surfaceManager.StartCoroutine(DeserializeCoroutine(surfaceManager, coloringSaveId, finishedCallback));
    }

    private static IEnumerator DeserializeCoroutine(SurfaceManager surfaceManager, string coloringSaveId, Action<bool> finishedCallback)
    {
        // get the save path
        string path = FindColoringSaveFile(coloringSaveId);
        // If no save file exists, the callback reports false and no system is touched.
        if (string.IsNullOrEmpty(path))
        {
            finishedCallback?.Invoke(false);
            yield break;
        }

        // read the json and construct data
        string json = string.Empty;
        // read and uncompress the file
        using (FileStream fileStream = File.OpenRead(path))
        {
            using (GZipInputStream gzipStream = new GZipInputStream(fileStream))
            {
                // Decompresses in 4096-byte chunks, appending each chunk's decoded text until Read
                // returns 0.
                byte[] readBuffer = new byte[4096];
                int bytesReadAndUncompressed = 0;
                while ((bytesReadAndUncompressed = gzipStream.Read(readBuffer, 0, readBuffer.Length)) != 0)
                {
                    json += UTF8Encoding.UTF8.GetString(readBuffer, 0, bytesReadAndUncompressed);
                }
            }
        }

        ColoringSaveData data = JsonUtility.FromJson<ColoringSaveData>(json);

        // deserialize the systems
        yield return surfaceManager.StartCoroutine(surfaceManager.Lines.Deserialize(data));
        yield return surfaceManager.StartCoroutine(surfaceManager.Coloring.Deserialize(data));
        yield return surfaceManager.StartCoroutine(surfaceManager.Stickers.Deserialize(data));
        yield return surfaceManager.StartCoroutine(surfaceManager.Effects.Deserialize(data));

        finishedCallback?.Invoke(true);
    }

    #endregion
}

/// <summary>
/// Holds everything one save file contains; each system fills its own field during
/// SerializeCoroutine.
/// </summary>
[System.Serializable]
public class ColoringSaveData : DataFile
{
    public List<StrokeData> Strokes;
    public List<StickerInstance> Stickers;
    public ColoringLinesData LinesData;
    public List<EffectSaveData> Effects;
}

[Serializable]
public class StickerInstance
{
    public string StickerItemId; // items property row id, used to get the path and other properties from the items table
    public string StickerGuid; // unique id for this sticker instance
    public Vector2 Pos; // position on the coloring page
    public Vector3 EulerAngles; // rotation of the sticker
    public Vector2 Scale; // scale
    public int OrderIndex; // order in which this sticker was placed
}
