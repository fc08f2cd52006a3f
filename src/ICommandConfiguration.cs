/*
 * Command settings: two fixed integers plus three Func-wrapped values that are evaluated again on
 * each call.
 */
using CalveVan;
using UnityEngine;

public interface ICommandConfiguration
{

    int MaxCurveLeadTimeMS { get; }
    int InstantOnlyTargetHz { get; }
    System.Func<int> CurvesBufferSize {  get; }
    System.Func<int> MaxCommandLength { get; }
    System.Func<bool> TrySyncronizeCurveWrites { get; }
}
