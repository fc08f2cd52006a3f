/*
 * Builds a JSON export of animation commands for an HTTP request and can narrow it with a JSON
 * body. With no body, every clip is exported and the first entry becomes the starting clip. With a
 * body, the handler reads the clip selection (indexes, else names), the starting clip (index, else
 * name) and the effector identifiers, and checks each against AnimationManager and
 * SerialCommsManager. The first problem found ends the request with an UnprocessableEntity
 * response and a message. The checked choices fill a StudioExportConfig, which
 * StudioExportGenerator_JSON builds into the response, and every path returns null, so no
 * follow-up action is produced.
 */
using CalveVan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;

public class APIRequestHandler_ExportAnimations : APIRequestHandlerBase
{
    public override IAPIRequestAction HandleRequest(HttpListenerContext context)
    {
        // body stays null when the request has no entity body, and that sends the handler down the
        // export-all branch below.
        JObject body = null;
        if (context.Request.HasEntityBody)
        {
            body = GetRequestData(context.Request);
        }

        StudioExportConfig config = new StudioExportConfig();
        if (body == null)
        {
            config.AddClips(AnimationManager.Instance.animationClips);
            config.startingClip = config.playbackClipSettings[0].clip; //don't want all add clips poking our values in, so this will propegate through all clips used
            Utils.Log($"Received Request: Export Animations. Exporting all animations with default configuration", LogLevel.Info);
        }
        else
        {
            // The token is turned back into text and deserialized as List<int>, so any value that
            // does not read as a list of ints throws and is reported as a format error.
            JToken animationIdexesToken = null;
            List<int> indexes = null;
            if (body.TryGetValue("animationIdexes", out animationIdexesToken))
            {
                try
                {
                    indexes = JsonConvert.DeserializeObject<List<int>>(animationIdexesToken.ToString());
                }
                catch
                {
                    Utils.Log($"Received Request: Export Animations. Response: Error - Invalid animation indexes format", LogLevel.Info);
                    SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Animation indexes not given as an array of ints");
                    return null;
                }
            }

            JToken animationNamesToken = null;
            List<string> names = null;
            // Names are read only when no indexes were parsed, so indexes take precedence if a
            // body holds both keys.
            if (indexes == null && body.TryGetValue("animationNames", out animationNamesToken))
            {
                try
                {
                    names = JsonConvert.DeserializeObject<List<string>>(animationNamesToken.ToString());
                }
                catch
                {
                    Utils.Log($"Received Request: Export Animations. Response: Error - Invalid animation names format", LogLevel.Info);
                    SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Animation names not given as an array of strings");
                    return null;
                }
            }

            JToken staringAnimationIndexToken = null;
            int? startingIndex = null;
            // The starting clip can be given by index or by name; the name is only read when no
            // index was parsed.
            if (body.TryGetValue("startingAnimationIndex", out staringAnimationIndexToken))
            {
                try
                {
                    startingIndex = JsonConvert.DeserializeObject<int>(staringAnimationIndexToken.ToString());
                }
                catch
                {
                    Utils.Log($"Received Request: Export Animations. Response: Error - Invalid starting animation index format", LogLevel.Info);
                    SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Starting Animation index not given as an int");
                    return null;
                }
            }

            JToken staringAnimationNameToken = null;
            string startingName = null;
            if(startingIndex == null && body.TryGetValue("startingAnimationName", out staringAnimationNameToken))
            {
                try
                {
                    // ToString turns any token into text, so a non-string value such as 5 becomes
                    // the name "5" and is looked up like any other name.
                    startingName = staringAnimationNameToken.ToString();
                }
                catch
                {
                    Utils.Log($"Received Request: Export Animations. Response: Error - Invalid starting animation name format", LogLevel.Info);
                    SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Staring animation name not a valid string");
                    return null;
                }
            }

            JToken identifiersToken = null;
            List<IHardwareEffector> effectors = null;
            // effectorIdentifiers is expected as an array of objects, each with a driver "Name"
            // and an "Identifiers" array of strings, e.g. [{"Name":"A","Identifiers":["x","y"]}].
            if (body.TryGetValue("effectorIdentifiers", out identifiersToken))
            {
                try
                {
                    // Any exception in this loop, such as a missing Name or Identifiers key, lands
                    // in the catch below as a format error, while an unknown driver or effector
                    // returns early with its own message.
                    foreach (JToken identifierToken in JArray.Parse(identifiersToken.ToString()))
                    {
                        string driverName = identifierToken["Name"].ToString();
                        SerialController driver = SerialCommsManager.Instance.GetControllerForControllerName(driverName, false);
                        if (driver == null)
                        {
                            Utils.Log($"Received Request: Export Animations. Response: Error - Unable to find driver: {driverName}", LogLevel.Info);
                            SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Unable to locate driver with given name, or multiple drivers with name");
                            return null;
                        }
                        List<string> identifiers = JsonConvert.DeserializeObject<List<string>>(identifierToken["Identifiers"].ToString());
                        foreach (string identifier in identifiers)
                        {
                            IHardwareEffector effector = null;
                            // Linear scan of the driver's effectors; the first one whose serial
                            // identifier equals the requested string is taken.
                            foreach(IHardwareEffector hardwareEffector in SerialCommsManager.Instance.GetMetaDataForController(driver).Effectors)
                            {
                                if (hardwareEffector.GetSerialIdentifier() == identifier)
                                {
                                    effector = hardwareEffector;
                                    break;
                                } 
                            }
                            if (effector == null)
                            {
                                Utils.Log($"Received Request: Export Animations. Response: Error - Unable to find effector: {identifier}", LogLevel.Info);
                                SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Unable to locate effector with given identifier and driver");
                                return null;
                            }
                            // The list is created only when an identifier resolves, so an
                            // Identifiers array that is empty everywhere leaves effectors null and
                            // no effector filter is applied later.
                            if (effectors == null)
                            {
                                effectors = new List<IHardwareEffector>();
                            }
                            // The same effector named twice is kept once.
                            if (!effectors.Contains(effector))
                            {
                                effectors.Add(effector);
                            }
                        }
                    }
                }
                catch
                {
                    Utils.Log($"Received Request: Export Animations. Response: Error - Invalid effector identifiers format", LogLevel.Info);
                    SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Effector identifiers not given in correct format. See docs for more details");
                    return null;
                }
            }

            // Clip selection precedence is indexes, then names, then all clips. HasClip skips
            // repeats, so [2, 2, 0] adds clip 2 once and then clip 0.
            if(indexes != null)
            {
                for (int i = 0; i < indexes.Count; i++)
                {
                    // Each index is checked against the current clip count; with 3 clips, 0 to 2
                    // pass and -1 or 3 ends the request.
                    if (indexes[i] < 0 || indexes[i] >= AnimationManager.Instance.animationClips.Count)
                    {
                        Utils.Log($"Received Request: Export Animations. Response: Error - Invalid animation index: {indexes[i]}", LogLevel.Info);
                        SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Selected animation index out of range of valid animations");
                        return null;
                    }
                    if (!config.HasClip(AnimationManager.Instance.animationClips[indexes[i]]))
                    {
                        config.AddClip(AnimationManager.Instance.animationClips[indexes[i]]);
                    }
                }
            }
            else if(names != null)
            {
                foreach (string name in names)
                {
                    BotAnimationClip animationClip = null;
                    // Every clip is scanned instead of stopping at the first match, so a name
                    // shared by two clips is rejected rather than silently resolved to one of
                    // them.
                    foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
                    {
                        if(clip.name == name)
                        {
                            if(animationClip != null)
                            {
                                Utils.Log($"Received Request: Export Animations. Response: Error - Duplicate animation name: {name}", LogLevel.Info);
                                SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "More than one animation has a selected name. Use indexes or change the duplicated animation's name.");
                                return null;
                            }
                            animationClip = clip;
                        }
                    }
                    if(animationClip == null)
                    {
                        Utils.Log($"Received Request: Export Animations. Response: Error - Animation not found: {name}", LogLevel.Info);
                        SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "No matching animation for a given name");
                        return null;
                    }
                    if (!config.HasClip(animationClip))
                    {
                        config.AddClip(animationClip);
                    }
                }
            }
            else
            {
                config.AddClips(AnimationManager.Instance.animationClips);
            }

            if(startingIndex != null)
            {
                // The starting clip must already be among the selected clips; when every clip was
                // selected, any in-range index passes.
                if (startingIndex < 0 || startingIndex >= AnimationManager.Instance.animationClips.Count)
                {
                    Utils.Log($"Received Request: Export Animations. Response: Error - Invalid starting animation index: {startingIndex}", LogLevel.Info);
                    SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Starting animation index out of range of valid animations");
                    return null;
                }
                BotAnimationClip animationClip = AnimationManager.Instance.animationClips[(int)startingIndex];
                if (!config.HasClip(animationClip))
                {
                    Utils.Log($"Received Request: Export Animations. Response: Error - Starting animation not in selected animations", LogLevel.Info);
                    SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Starting animation index not in the list of selected animations");
                    return null;
                }
                // Removing and re-inserting at position 0 moves the starting clip to the front,
                // which the startingClip assignment below depends on.
                config.RemoveClip(animationClip);
                config.AddClip(animationClip, 0);
            }
            else if(startingName != null)
            {
                BotAnimationClip animationClip = null;
                // Same duplicate-aware name lookup as for the clip selection, applied to the
                // starting name.
                foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
                {
                    if (clip.name == startingName)
                    {
                        if (animationClip != null)
                        {
                            Utils.Log($"Received Request: Export Animations. Response: Error - Duplicate starting animation name: {startingName}", LogLevel.Info);
                            SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "More than one animation has the selected starting animation name. Use indexes or change the duplicated animation's name.");
                            return null;
                        }
                        animationClip = clip;
                    }
                }
                if (animationClip == null)
                {
                    Utils.Log($"Received Request: Export Animations. Response: Error - Starting animation not found: {startingName}", LogLevel.Info);
                    SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "No matching animation for a starting animation name");
                    return null;
                }
                if (!config.HasClip(animationClip))
                {
                    Utils.Log($"Received Request: Export Animations. Response: Error - Starting animation not in selected animations", LogLevel.Info);
                    SendResponse(context, null, HttpResponseCode.UnprocessableEntity, "Starting animation name not in the list of selected animations");
                    return null;
                }
                config.RemoveClip(animationClip);
                config.AddClip(animationClip, 0);
            }
            // When no starting clip was requested, the first selected clip becomes the start.
            config.startingClip = config.playbackClipSettings[0].clip; //don't want all add clips poking our values in, so this will propegate through all clips used
            if (effectors != null)
            {
                // Only reached when effector identifiers were given; the config works out its
                // excluded effectors from this allowed list.
                config.SetExcludedEffectorsFromAllowedEffectors(effectors);
            }
            Utils.Log($"Received Request: Export Animations. Exporting {config.playbackClipSettings.Count} animations with custom configuration", LogLevel.Info);
        }

        JObject responseBody = new JObject();
        StudioExportGenerator_JSON generator = new StudioExportGenerator_JSON();
        generator.Build(config);
        // The generator's result token is stored as a string, so clients receive the commands as
        // one JSON string value, not a nested object.
        responseBody.Add("animation commands", generator.buildResultToken.ToString());
        SendResponse(context, responseBody);
        // null means there is no deferred action for the caller to run.
        return null;
    }
}
