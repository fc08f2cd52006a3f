/// <summary>
/// Settings an input provider applies while reading a value (smoothing, audio analysis ...).
/// </summary>
public interface IControlMapInputProviderProcessingConfig
{
}
