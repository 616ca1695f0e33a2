/*
 * A thumbnail entry for one video. OnClicked raises OnClickedEvent with this entry, which lets
 * listeners tell which thumbnail and which VidData were chosen.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideosThumb : MonoBehaviour 
{
    public Text TitleText;

    public RawImage Thumbnail;

    public Image Frame;

    public Button PlayButton;

    [EditorReadOnly]
    public VideoData VidData;

    public delegate void OnClickedDelegate(VideosThumb videoButton);
    public event OnClickedDelegate OnClickedEvent;

    public virtual void OnClicked()
    {
        if(OnClickedEvent != null)
        {
            OnClickedEvent(this);
        }
    }
}
