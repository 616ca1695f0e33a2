/*
 * Shared helpers. UIUtils switches a CanvasGroup on or off and scales values by screen DPI. Utils
 * reads binary ints, copies directories, parses strings with logged fallbacks and builds random
 * letter strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

public static class UIUtils
{
    public static void ToggleCanvasGrp(CanvasGroup grp, bool enabled, bool alpha = true, bool gameObj = false)
    {
        // Input and raycast blocking always change together; alpha and active state change only
        // when asked.
        grp.blocksRaycasts = grp.interactable = enabled;

        if (alpha)
        {
            grp.alpha = enabled ? 1 : 0;
        }

        if (gameObj)
        {
            grp.gameObject.SetActive(enabled);
        }
    }

    public static float GetDPIAdjustedValue(float value, float baseDPI = 320)
    {
        // A non-positive base returns the value unchanged, which also avoids dividing by zero.
        if (baseDPI <= 0)
        {
            return value;
        }

        float dpi = Screen.dpi;

        // Screen.dpi is 0 when unknown, so the base is used and the factor becomes 1.
        if(dpi < 1)
        {
            dpi = baseDPI;
        }

        // With base 320: dpi 480 gives 1.5 x value, dpi 100 clamps to 160 for 0.5 x, and dpi 2000
        // clamps to 1280 for 4 x.
        dpi = Mathf.Clamp(dpi, 160, 4 * baseDPI);

        float dpiAdjustedValue = dpi / baseDPI * value;
        return dpiAdjustedValue;
	}
}

public static class Utils
{
    const string glyphs = "abcdefghijklmnopqrstuvwxyz";

    public static int ReadIntFromBinary(System.IO.BinaryReader reader)
    {
        byte[] bytes = reader.ReadBytes(4);
        // Bytes are read in the machine's byte order; if fewer than 4 bytes remain, ToInt32
        // throws.
        return BitConverter.ToInt32(bytes, 0);
    }

    public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        Debug.Log("==> Directory Copy Souce:" + sourceDirName + " Dest: " + destDirName);

        System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(sourceDirName);
        if (!dir.Exists)
        {
            throw new System.IO.DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        System.IO.DirectoryInfo[] dirs = dir.GetDirectories();
        if (!System.IO.Directory.Exists(destDirName))
        {
            System.IO.Directory.CreateDirectory(destDirName);
        }

        System.IO.FileInfo[] files = dir.GetFiles();
        foreach (System.IO.FileInfo file in files)
        {
            string tempPath = System.IO.Path.Combine(destDirName, file.Name);
            // A file that fails with an IOException is skipped, and copying goes on with the rest.
            try
            {
                file.CopyTo(tempPath, true);
            }
            catch (System.IO.IOException)
            {
            }
        }

        if (copySubDirs)
        {
            foreach (System.IO.DirectoryInfo subdir in dirs)
            {
                string tempPath = System.IO.Path.Combine(destDirName, subdir.Name);
                // Each subdirectory is copied into a same-named folder under the destination, with
                // the same recursion flag.
                DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
            }
        }
    }

    public static int StringToInt(string s, int defaultResult = 0)
    {
        var str = s;
        int result = 0;
        // Empty input returns the default without parsing; null is not equal to empty, so it
        // reaches Convert.ToInt32, which gives 0 for null.
        if (str != string.Empty)
        { 
            try
            {
                result = Convert.ToInt32(s);
                return result;
            }
            catch
            {
                // Bad format or overflow, e.g. "12a", logs a warning and falls back to the
                // default.
                Debug.LogWarning("This is not a valid number");
            }
        }

        return defaultResult;
    }

    public static float StringToFloat(string s)
    {
        double i;
        if (double.TryParse(s, out i))
        {
            // Parsed as double and then narrowed to float, so precision can drop.
            return (float)i;
        }

        Debug.LogWarning("This is not a valid Float: " + s);
        return 0;
    }

    public static long StringToLong(string s)
    {
        if (s != null)
        {
            s = s.Trim();
        }

        // Blank or "0" returns 0 without parsing; invalid or out-of-range text logs a warning and
        // also returns 0.
        if (string.IsNullOrEmpty(s) || s == "0" || s == string.Empty)
        {
            return 0;
        }

        long i;
        if (long.TryParse(s, out i) == false)
        {
            Debug.LogWarning("This is not a valid Long: " + s);
            return 0L;
        }

        return i;
    }

    public static string RandomString(int length)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < length; i++)
        {
            // Integer Range excludes the upper bound, so indices are 0..25 and each pick is one
            // lowercase letter; a length of 0 or less gives an empty string.
            sb.Append(glyphs[UnityEngine.Random.Range(0, glyphs.Length)]);
        }
        return sb.ToString();
    }
}
