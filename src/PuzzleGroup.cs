using UnityEngine;

/// <summary>
/// Runs in edit mode so Update can apply the editor toggle fields.
/// </summary>
[ ExecuteInEditMode ]
public class PuzzleGroup : MonoBehaviour
{
  [ Header("Editor:") ]
  public bool EditorShowOutlines;
  public bool EditorShowShapes;

  public SpriteRenderer Image;
  public PuzzlePiece[] Pieces;

  bool _editorShowOutlines;
  bool _editorShowShapes;

  [ Header("Settings:") ]
  public int ImageWidth = 1082;
  public int ImageHeight = 788;

  /// <summary>
  /// Shows the source image faded to 35% alpha and scaled to ImageWidth. Each piece gets a copy of
  /// it and an index, and each slot is moved under this group.
  /// </summary>
  public void Setup(Sprite image, bool showImage = false)
  {
    Image.sprite = image;
    // make image half transparent
    Image.color = SetColorAlpha(Image.color, 0.35f);
    Image.gameObject.SetActive(showImage);

    // size down to fit in background
    float finalScale = 1;
    float iconScale = Image.transform.localScale.x;

    // Wider images shrink and narrower ones grow as ImageWidth/w. Example with
    // 1082: 2164 gives 0.5 and 541 gives 2.
    if (image.texture.width > ImageWidth)
    {
      finalScale = (float)ImageWidth / (float)image.texture.width;
    }
    else
    {
      finalScale = (float)ImageWidth / (float)image.texture.width;
    }

    // The result is multiplied by the image's current x scale.
    Image.transform.localScale = Vector3.one * (finalScale * iconScale);

    for (int i = 0; i < Pieces.Length; i++)
    {
      // Null entries are skipped, but indices still follow array positions.
      if (Pieces[i])
      {
        PuzzlePiece piece = Pieces[i];

        piece.Index = i;

        piece.Shape.gameObject.SetActive(false);

        piece.Image.sprite = Image.sprite;
        // Places each piece's image copy where the full image sits, expressed in the piece's own
        // space.
        piece.Image.transform.localPosition = piece.transform.InverseTransformPoint(Image.transform.position);
        piece.Image.transform.localScale = Image.transform.localScale;

        piece.Shading.color = Color.white;
        piece.Shading.gameObject.SetActive(true);

        piece.Slot.Index = i;
        // Keeps the slot's world position, so the slot no longer follows the piece's transform.
        piece.Slot.transform.SetParent(transform, true);
      }
    }
  }

  Color SetColorAlpha(Color color, float alpha)
  {
    color.a = alpha;
    return color;
  }

  public void ToggleOutlines(bool show)
  {
    for (int i = 0; i < Pieces.Length; i++)
    {
      if (Pieces[i])
      {
        Pieces[i].Slot.Outline.gameObject.SetActive( show );
      }
    }
  }

  public void ToggleShapes(bool show)
  {
    for (int i = 0; i < Pieces.Length; i++)
    {
      if (Pieces[i])
      {
        if (Application.isPlaying)
        {
          Pieces[i].Image.gameObject.SetActive(show);
        }
        else
        {
          // working with editor, so dont need to enable the Sprite renderers
          // also trying to enable them causes weird issues due to Animations turning off GO's
          Pieces[i].Shape.gameObject.SetActive(show);
        }

        Pieces[i].Shading.gameObject.SetActive( show );
      }
    }
  }

  // for testing in editor
  void Update()
  {
    if (Application.isEditor && !Application.isPlaying)
    {
      // toggle testing in editor
      if (EditorShowOutlines != _editorShowOutlines)
      {
        _editorShowOutlines = EditorShowOutlines;
        ToggleOutlines(_editorShowOutlines);
      }

      if (EditorShowShapes != _editorShowShapes)
      {
        _editorShowShapes = EditorShowShapes;
        ToggleShapes(_editorShowShapes);
      }
    }
  }
}
