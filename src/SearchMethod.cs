/*
 * Numbers the pathfinding variants and declares search and step completion callbacks.
 */
using System;
using Priority_Queue;
using Random = UnityEngine.Random;

public enum SearchMethod
{
    WAStar = 1,
    AlnonexAlgorithm = 2,
    ThetaStar=3,
    JPS2011=4,
    /// <summary>
    /// No member has the value 5, so casting 5 gives an unnamed SearchMethod.
    /// </summary>
    JPS2014=6,
    JPS2011W=7,
    WJPS=8,
    JPSPlus=9,
    WJPSPlus=10,
    FWJPSPlus=11,
    JPS2014Plus=12,
    LWJPS=13,
    LFWJPS=14,
    LBFWJPS=15,
}

public delegate void OnSearchDone();
public delegate void OnStepDone();
