/// <summary>
/// Action of a screen's button or of its back key (see GUILayer.InitOkButtons).
/// </summary>
public delegate void dClick();
