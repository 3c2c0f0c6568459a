/*
 * Declares enums for a signed play direction, three loop styles and five pointer-event triggers.
 */
using UnityEngine;

namespace uTools {
	public enum PlayDirection
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1
	}

	public enum LoopStyle
	{
		Once,
		Loop,
		PingPong
	}

	public enum Trigger
	{
		OnPointerEnter,
		OnPointerDown,
		OnPointerClick,
		OnPointerUp,
		OnPointerExit,
	}
}
