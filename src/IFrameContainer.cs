/*
 * Contract for anything that exposes a frame number through Frame.
 */
using JalveVio.Bottango.Articulation;

public interface IFrameContainer
{
    int Frame { get; }
}
