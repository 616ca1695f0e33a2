/*
 * A debug tool that switches between listed cameras, keeping only the chosen one active among
 * them. It writes PNG captures from Camera.main into a DebugScreenshots folder under
 * Data.PDP_PATH. If accessory prefabs are listed, one click instantiates each in turn on the
 * placeholder pet, replacing the previous one. After each swap it waits 0.1 seconds and saves an
 * icon named after the prefab. With no prefabs, it saves a single timestamped image. Cameras are
 * chosen with SetMainCamera or the cycle handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class CostumeScreenshots : MonoBehaviour
{
    public PetBase PetPlaceholder;

    // optional text that shows camera name
    public Text ScreenshotButtonText;

    public List<GameObject> AccessoryPrefabs = new List<GameObject>();

    public int ImageWidth = 512;
    public int ImageHeight = 512;

    public List<Camera> Cameras = new List<Camera>();
    /// <summary>
    /// A value of -1 means no camera has been chosen; both cycle handlers still reach a valid index
    /// from it.
    /// </summary>
    private int index = -1;

    PetAccessory _currAccessory = null;

    void Start()
    {
        // pick starting camera
        if (Cameras.Count > 0)
        {
            index = 0;
            SetMainCamera(Cameras[index]);
        }
    }

    public void SnapScreenshot(Camera camera, string fileName = null)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            // create filename with timestamp
            fileName = DateTime.UtcNow.ToString("yyyy-MM-dd_HH.mm.ss.fff") + ".png";
        }

        string filePath = Path.Combine(Data.PDP_PATH, "DebugScreenshots/" + fileName);

        // crashes if the render texture is being rendered to
        camera.Render();

        // snap it
        ImageCapturer.CapturePNG(camera, ImageWidth, ImageHeight, filePath);
    }

    public void OnScreenshotButtonClicked()
    {
        StartCoroutine(DoScreenshots());
    }

    IEnumerator DoScreenshots()
    {
        if (AccessoryPrefabs.Count > 0)
        {
            foreach (GameObject prefab in AccessoryPrefabs)
            {
                SetAccessory(prefab);

                // Lets at least 0.1 seconds pass between attaching the accessory and capturing.
                yield return new WaitForSeconds(0.1f);

                // name file after costume
                string fileName = prefab.name + "_Icon.png";
                SnapScreenshot(Camera.main, fileName);
            }
        }
        else
        {
            SnapScreenshot(Camera.main, null);
        }
    }

    public void OnCycleUpClicked()
    {
        if (Cameras.Count <= 0)
        {
            return;
        }

        // Wraps forward: with 3 cameras, index 2 goes to 0.
        index = (index + 1) % Cameras.Count;

        SetMainCamera(Cameras[index]);
    }

    public void OnCycleDownClicked()
    {
        if (Cameras.Count <= 0)
        {
            return;
        }

        // Wraps backward: index 0 goes to Count - 1.
        index--;
        if (index < 0)
        {
            index = Cameras.Count - 1;
        }

        SetMainCamera(Cameras[index]);
    }

    public void SetMainCamera(Camera newCamera)
    {
        foreach (Camera camera in Cameras)
        {
            // Every listed camera is turned off first, so only newCamera stays active even if it
            // is not in the list.
            camera.gameObject.SetActive(false);
        }

        newCamera.gameObject.SetActive(true);

        // set button text to be camera name
        if (ScreenshotButtonText != null)
        {
            ScreenshotButtonText.text = newCamera.gameObject.name + "\nScreenshot";

        }
    }

    void SetAccessory(GameObject accessoryPrefab)
    {
        if (_currAccessory != null)
        {
            // The previous accessory is removed before the next one is added, so one listed
            // accessory is on the pet at a time.
            PetPlaceholder.RemoveAccessory(_currAccessory.AccessoryId);
        }

        // If the prefab has no PetAccessory in its children, the instance is destroyed and
        // _currAccessory stays null, so nothing is removed on the next call.
        GameObject go = Instantiate(accessoryPrefab);
        _currAccessory = go.GetComponentInChildren<PetAccessory>();
        if (_currAccessory != null)
        {
            PetPlaceholder.AddAccessory(_currAccessory);
        }
        else
        {
            Destroy(go);
        }
    }
}
