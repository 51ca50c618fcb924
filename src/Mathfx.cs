using UnityEngine;

/// <summary>
/// Interpolation and easing curves. Each takes (start, end, value) with value 0..1 and gives start
/// at 0 and end at 1; nothing is clamped.
/// </summary>
public static class Mathfx {

	public static float Lerp(float start, float end, float value) {
		return (1.0f - value) * start + value * end;
	}

	public static float easeInQuart(float start, float end, float value) {
		end -= start;
		return end * value * value * value * value + start;
	}

	public static float easeOutQuart(float start, float end, float value) {
		value--;
		end -= start;
		return -end * (value * value * value * value - 1) + start;
	}

	public static float easeInQuint(float start, float end, float value) {
		end -= start;
		return end * value * value * value * value * value + start;
	}

	public static float easeOutQuint(float start, float end, float value) {
		value--;
		end -= start;
		return end * (value * value * value * value * value + 1) + start;
	}

	// Back curves overshoot by the usual 1.70158 before settling.
	public static float easeInBack(float start, float end, float value) {
		end -= start;
		float s = 1.70158f;
		return end * value * value * ((s + 1) * value - s) + start;
	}

	public static float easeOutBack(float start, float end, float value) {
		float s = 1.70158f;
		end -= start;
		value = value - 1;
		return end * (value * value * ((s + 1) * value + s) + 1) + start;
	}

	public static float easeOutCirc(float start, float end, float value) {
		value--;
		end -= start;
		return end * Mathf.Sqrt(1 - value * value) + start;
	}
}
