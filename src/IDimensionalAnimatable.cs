/*
 * Reports total and animatable dimension counts, the animatable dimension indexes, and a
 * description for each dimension.
 */
using System.Collections.Generic;
using CalveVan;
using UnityEngine;

public interface IDimensionalAnimatable
{
    int GetNumberOfTotalDimensions();
    int GetNumberOfAnimatableDimensions();
    List<int> GetAnimatableDimensionIndexes();
    string GetDimensionDescription(int dimension);

}
