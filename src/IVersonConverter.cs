/*
 * Chained JSON converter: it converts one step, upconverts recursively, and hands back the next
 * converter.
 */
using BottangoLegacy;
using Newtonsoft.Json.Linq;

public interface IVersonConverter
{
    void UpconvertRecursive(JObject jObject);
    void ConvertToNext(JObject jObject);
    IVersonConverter GetNextConverter();
}
