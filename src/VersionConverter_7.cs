/*
 * Renames audio to media for version 7. The audioEffectors list becomes mediaEffectors with a
 * BotMediaEffector list type, and every AudioAnimationTrack and AudioKeyframe $type becomes its
 * media counterpart. It then hands off to VersionConverter_8.
 */
using Newtonsoft.Json.Linq;

public class VersionConverter_7 : BaseVersionConverter
{
    public const string VERSION = "7";
    protected override string MyVersion { get { return VERSION; } }
    public override void ConvertToNext(JObject jObject)
    {
        //Rename audioEffectors  to be mediaEffectors
        Rename(jObject, "audioEffectors", "mediaEffectors");
        // The list's $type changes together with its name, so the list is declared with
        // BotMediaEffector elements.
        jObject["mediaEffectors"]["$type"] = "System.Collections.Generic.List`1[[BotMediaEffector, Assembly-CSharp]], mscorlib";

        //need to change all the actual object names of any my objects first
        //rename all the AudioAnimationTracks from audio to media
        ChangeAllChildTypes(jObject, "JalveVio.Bottango.Articulation.AudioAnimationTrack, Assembly-CSharp", "JalveVio.Bottango.Articulation.MediaAnimationTrack, Assembly-CSharp");

        //update all the AudioKeyframe types to MediaKeyframes
        ChangeAllChildTypes(jObject, "AudioKeyframe, Assembly-CSharp", "MediaKeyframe, Assembly-CSharp");
    }

    public override IVersonConverter GetNextConverter()
    {
        return new VersionConverter_8();
    }
}
