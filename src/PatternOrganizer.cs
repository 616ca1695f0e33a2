/*
 * Builds a table of rough pattern templates keyed by id from the data hub, then builds
 * PatternItems from it asynchronously. CreatePatternAsync needs the pattern's RoughPatternId to be
 * in that table, so Initialize must run first. It starts texture loads for the template image,
 * thumbnail, roller and, when needed, the gradient; each load fills one field of the item. It
 * waits for all of them through a CoroutineJoin and then hands the finished item to the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PatternOrganizer : MonoBehaviour
{ 
    public Dictionary<string, RoughPatternData> PatternTemplates = new Dictionary<string, RoughPatternData>();

    //Get Patterns----------------------------------------------------------------------------------------
    public void Initialize()
    {
        LoadTemplateData();
        LoadUserGeneratedPatternData();
    }

    private void LoadTemplateData()
    {
        // Clearing first lets Initialize run again; Add still throws if two templates in the data
        // share an Id.
        PatternTemplates.Clear();
        RoughPatternsData templateData = Managers.DataHub.GetData<RoughPatternsData>();
        for (int i = 0; i < templateData.Patterns.Count; i++)
        {
            PatternTemplates.Add(templateData.Patterns[i].Id, templateData.Patterns[i]);
        }
    }

    private void LoadUserGeneratedPatternData()
    {
    }

    public void Terminate()
    {
    }

    public IEnumerator CreatePatternAsync(PatternData data, Action<PatternItem> _finished)
    {
        // For an unknown template the coroutine ends without calling _finished, so the caller
        // never receives an item.
        if (!PatternTemplates.ContainsKey(data.RoughPatternId))
        {
            Debug.LogWarning("Unable to create pattern: " + data.Id);
            yield break;
        }
        PatternItem item = new PatternItem(data, PatternTemplates[data.RoughPatternId]);

        CoroutineJoin join = new CoroutineJoin(this);

        // Load the item's Template texture
        join.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(PatternTemplates[data.RoughPatternId].PatternId, false, tex =>
        {
            if (tex != null)
            {
                item.TemplateImage = tex;
            }
            else
            {
                Debug.LogWarning("Template Image for Pattern was not found: " + PatternTemplates[data.RoughPatternId].PatternId);
            }
        }));

        // Load the item's Thumbnail texture
        join.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(data.TextureThumb + "_Thumb", false, tex =>
        {
            // A missing thumbnail or roller texture leaves that sprite unset and logs nothing.
            if (tex != null)
            {
                // The sprite covers the whole texture and has a centered pivot.
                Sprite sprite = Sprite.Create(tex,
                    new Rect(0, 0, tex.width, tex.height),
                    new Vector2(0.5f, 0.5f));

                item.Thumbnail = sprite;
            }
        }));

        // Load the item's Roller Thumbnail texture
        join.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(data.TextureThumb + "_Roller", false, tex =>
        {
            if (tex != null)
            {
                Sprite sprite = Sprite.Create(tex,
                    new Rect(0, 0, tex.width, tex.height),
                    new Vector2(0.5f, 0.5f));

                item.Roller = sprite;
            }
        }));

        // Load the item's Gradient texture
        if (item.GradientImage == null && item.BasicType == false)
        {
            // The gradient is looked up by the item's Name plus "_Grad", not by TextureThumb.
            join.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(item.Name + "_Grad", false, tex =>
            {
                if (tex != null)
                {
                    item.GradientImage = tex;
                }
                else
                {
                    Debug.LogError("Cound not find the gradient image for: " + item.Name + "_Grad");
                }
            }));
        }

        // Wait for all tasks to finish
        yield return join.WaitForAll();

        // Pattern Finished Loading
        _finished.Invoke(item);
    }
}
