/*
 * Declares parameterless callbacks for cancel, ok and panel-end events.
 */
using UnityEngine;

public delegate void OnCancelButtonClick();
public delegate void OnOkButtonClick();

public delegate void OnPanelEnd();
