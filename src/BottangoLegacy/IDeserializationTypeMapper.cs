/*
 * Generic contract that maps one source value to a destination type through Map.
 */
namespace BottangoLegacy
{
    public interface IDeserializationTypeMapper<TSource, TDestination>
    {
        TDestination Map(TSource source);
    }
}
