/*
 * Lets a slider scrub a video: the slider follows playback time unless a finger is down, and a
 * value passed to SetTime starts a seek. Only one seek runs at a time. seekInProgress and puntObj
 * stay set until the frame after the seek completes, and values arriving in the meantime are
 * dropped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VidTest : MonoBehaviour
{
    [SerializeField]
    VideoPlayer videoPlayer;

    [SerializeField]
    Slider slider;

    [SerializeField]
    GameObject puntObj;

    bool fingDown;

    bool prepared;

    bool seekInProgress;

    void Start()
    {
        videoPlayer.Prepare();
        puntObj.SetActive(false);
    }

    public void FingDown()
    {
        Debug.Log("dwn");
        fingDown = true;
    }

    public void FingUp()
    {
        Debug.Log("up");
        fingDown = false;
    }

    public void SetTime(float v)
    {
        if (seekInProgress)
        {
            Debug.Log("punt");
            return;
        }

        Debug.Log("set " + v.ToString());
        seekInProgress = true;

        videoPlayer.time = v;
        // The handler is added per seek and removed after the frame has rendered, so it fires only
        // for this seek.
        videoPlayer.seekCompleted += SeekCompleted;

        puntObj.SetActive(true);
    }

    private void SeekCompleted(VideoPlayer vp)
    {
        Debug.Log("report");
        StartCoroutine(WaitToUpdateRenderTextureBeforeEndingSeek());
    }

    private IEnumerator WaitToUpdateRenderTextureBeforeEndingSeek()
    {
        // Waiting for the end of the frame lets the sought frame be rendered before further seeks
        // are accepted.
        yield return new WaitForEndOfFrame();

        Debug.Log("frame complete");
        seekInProgress = false;
        videoPlayer.seekCompleted -= SeekCompleted;

        puntObj.SetActive(false);
    }

    void Update()
    {
        if (!videoPlayer.isPrepared)
        {
            return;
        }

        if (!prepared)
        {
            // The slider range is set once, after preparation makes the length known.
            slider.maxValue = (float)videoPlayer.length;
            prepared = true;
        }

        if (!fingDown)
        {
            // SetValueWithoutNotify moves the slider without raising its value-changed event.
            slider.SetValueWithoutNotify((float)videoPlayer.time);
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (videoPlayer.isPlaying == false)
            {
                Debug.Log("play");
                videoPlayer.Play();
            }
            else
            {
                Debug.Log("pause");
                videoPlayer.Pause();
            }
        }
    }
}
