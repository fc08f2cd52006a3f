/*
 * Returns the selected animation clip's index in AnimationManager's clip list and its name, but
 * only while the editor is in Animate mode; otherwise it answers UnprocessableEntity. The index is
 * -1 when the selected clip is not found in the list. No follow-up action is returned.
 */
using CalveVan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class APIRequestHandler_SelectedAnimation : APIRequestHandlerBase
{
    public override IAPIRequestAction HandleRequest(HttpListenerContext context)
    {
        if (JalveVio.Bottango.UI.EventsDispatcherManager.Instance.GetCurrentMode() != JalveVio.Bottango.UI.EventsDispatcherManager.Mode.Animate)
        {
            Utils.Log($"Received Request: Get Selected Animation. Response: Error - Not in animation mode", LogLevel.Info);
            SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Cannot return selected animation while not in animation mode");
            return null;
        }

        JObject responseBody = new JObject();
        int index = AnimationManager.Instance.animationClips.IndexOf(AnimationManager.Instance.selectedAnimationClip);
        string name = AnimationManager.Instance.selectedAnimationClip.name;
        responseBody.Add("selectedAnimationIndex", index);
        responseBody.Add("selectedAnimationName", name);
        Utils.Log($"Received Request: Get Selected Animation. Response: Index {index}, Name: {name}", LogLevel.Info);
        SendResponse(context, responseBody);
        return null;
    }
}
