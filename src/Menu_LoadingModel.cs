/*
 * Shows the progress of loading custom models. Configure starts every media from the begin event
 * at 0, and each progress event updates one entry and redraws the view. The slider shows the
 * average progress of all media, and the text names the media that reported most recently.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using TMPro;

public class Menu_LoadingModel : BaseMenu
{
    [SerializeField] private Slider slider;
    [SerializeField] private TextMeshProUGUI modelText;

    Dictionary<CustomModelMedia, float> mediasToProgress = new Dictionary<CustomModelMedia, float>(); 

    private CustomModelMedia lastLoadedMedia;

    public void Configure(UIEvent_CustomModelLoadBegan spawningEvent)
    {
        mediasToProgress.Clear();
        foreach(CustomModelMedia media in spawningEvent.mediasLoading)
        {
            mediasToProgress.Add(media, 0f);
        }
        lastLoadedMedia = null;
        SetView();
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_CustomModelLoadProgressed)
        {
            UIEvent_CustomModelLoadProgressed progressEvent = baseEvent as UIEvent_CustomModelLoadProgressed;

            lastLoadedMedia = progressEvent.media;
            // Assigning through the indexer also adds a media that was not in the begin event's
            // list.
            mediasToProgress[progressEvent.media] = progressEvent.progress;
            SetView();
        }
    }

    public void SetView()
    {
        if(lastLoadedMedia != null)
        {
            modelText.text = "Loading  " + lastLoadedMedia.mediaPath.GetPath(true) + " " + Mathf.RoundToInt(mediasToProgress[lastLoadedMedia] * 100).ToString() + "%";
        }
        else
        {
            modelText.text = string.Empty;
        }
        

        // Every media counts equally; with four media at 1, 0.5, 0 and 0, the total is 0.25 +
        // 0.125 = 0.375. With no media the loop adds nothing, so the slider stays at 0.
        float equalPercentageOfTotal = (1f / mediasToProgress.Count);
        float totalProgress = 0;

        foreach(CustomModelMedia media in mediasToProgress.Keys)
        {
            totalProgress += mediasToProgress[media] * equalPercentageOfTotal;
        }
        slider.value = totalProgress;

        // Once every media reaches full progress, the per-model text is replaced by the finishing
        // message.
        if(totalProgress >= 1f)
        {
            modelText.text = "Finishing Loading Models. This might take a few seconds...";
        }
    }

}
