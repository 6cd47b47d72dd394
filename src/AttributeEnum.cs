/*
 * Declares option enums; EffectType values are bit flags, so fade|scale gives 3.
 */
using UnityEngine;

public enum WaitingIcon
{
	WIFI,Soot
}
[System.Flags]
public enum EffectType
{
	fade=1,scale=2
}


public enum PanelEffectType
{
	type1,type2
};
