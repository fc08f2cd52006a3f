/*
 * Answers with the names of all animation clips as a JSON array under "animations", in
 * AnimationManager's list order, logs them and returns no follow-up action. Each name's position
 * is the same index the export handler accepts.
 */
using CalveVan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net;

public class APIRequestHandler_GetAnimations : APIRequestHandlerBase
{
    public override IAPIRequestAction HandleRequest(HttpListenerContext context)
    {
        JObject responseBody = new JObject();
        JArray animationsToken = new JArray();
        foreach (JalveVio.Bottango.Articulation.BotAnimationClip clip in JalveVio.Bottango.Articulation.AnimationManager.Instance.animationClips)
        {
            animationsToken.Add(clip.name);
        }
        responseBody.Add("animations", animationsToken);
        Utils.Log($"Received Request: Get Animations. Response: {string.Join(", ", animationsToken.Select(a => a.ToString()))}", LogLevel.Info);
        SendResponse(context, responseBody);
        return null;
    }
}
