/*
 * Extension methods returning a copy of a Color with its alpha forced to one or replaced.
 */
using UnityEngine;

public static class ColorHelper
{
	public static Color GetRGB(this Color color)
	{
		return new Color(color.r, color.g, color.b, 1f);
	}

	public static Color ReplateA(this Color color, float a)
	{
		color.a = a;
		return color;
	}
}
