/*
 * Static utilities: converting boxed numbers to int and float, cross-fading and rotating dfControl
 * elements with LeanTween, setting layers and renderers across a GameObject tree, MD5 hex hashing
 * and list formatting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

public class Helper {
	public const int LAYER_DEFAULT = 0;
	public const int LAYER_GAME_EFFECT = 16;

	/// <summary>
	/// Accepts a boxed int or long. A long is narrowed without overflow checks unless checked
	/// arithmetic is enabled, and any other type throws InvalidCastException.
	/// </summary>
	public static int ToInt(object o) {
		return o is int ? (int)o : (int)((long)o);
	}

	/// <summary>
	/// Unboxes a long, int or float, and otherwise assumes a double; any other boxed type throws
	/// InvalidCastException.
	/// </summary>
	public static float ToFloat(object o) {
		return o is long ? (float)((long)o) : o is int ? (float)((int)o) : o is float ? (float)o : (float)((double)o);
	}

	public static T ToEnum<T>(string value) {
		return (T) Enum.Parse(typeof(T), value);
	}

	public static void DFUpdateOpacity(float value, object dfcontrol) {
		dfControl control = dfcontrol as dfControl;
		if(control != null) {
			control.Opacity = value;
		}
	}

	/// <summary>
	/// Tweens already running on both controls are cancelled first so that they cannot fight the
	/// new fades. After hiding, opacity is reset to 1 so the control is opaque when it is next
	/// shown.
	/// </summary>
	public static void DFCrossFade(dfControl controlToHide, dfControl controlToShow, float time) {
		LeanTween.cancel(controlToHide.gameObject);
		LeanTween.cancel(controlToShow.gameObject);

		controlToShow.Opacity = 0;
		controlToShow.Show();

		LeanTween.value (controlToShow.gameObject, DFUpdateOpacity, 0f, 1f, time).setOnUpdateParam (controlToShow);
		LeanTween.value (controlToHide.gameObject, DFUpdateOpacity, controlToHide.Opacity, 0, time).setOnUpdateParam (controlToHide).setOnComplete ((x) => {
			controlToHide.Hide();
			controlToHide.Opacity = 1;
		});
	}

	/// <summary>
	/// Rotates 180 degrees about Z over 20 seconds and repeats via setLoopClamp; stopping cancels
	/// every tween on the object and resets its rotation.
	/// </summary>
	public static void DFRotateLight(dfSprite sprite, bool rotate) {
		if(rotate) {
			LeanTween.rotateZ(sprite.gameObject, 180, 20).setLoopClamp();
		} else {
			LeanTween.cancel(sprite.gameObject);
			sprite.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Recurses so the layer reaches every descendant, not only direct children.
	/// </summary>
	public static void SetLayer(GameObject obj, int layer) {
		obj.layer = layer;
		for(int t=0; t<obj.transform.childCount; t++) {
			SetLayer(obj.transform.GetChild(t).gameObject, layer);
		}
	}

	public static void SetGameEffectLayer(GameObject obj) {
		SetLayer(obj, LAYER_GAME_EFFECT);
	}

	public static void SetDefaultLayer(GameObject obj) {
		SetLayer(obj, LAYER_DEFAULT);
	}

	public static void EnableRenderer(GameObject obj, bool enable) {
		Renderer[] rr = obj.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in rr) {
			r.enabled = enable;
		}
	}

	/// <summary>
	/// Hashes the ASCII bytes, so non-ASCII characters are replaced before hashing and different
	/// strings can collide. Each byte becomes two lowercase hex digits, giving 32 characters.
	/// </summary>
	public static string ComputeHash(string s) {
		MD5 md5Hash = MD5.Create();
		// Convert the input string to a byte array and compute the hash.
		byte[] data = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(s));

		// Create a new Stringbuilder to collect the bytes
		// and create a string.
		StringBuilder sBuilder = new StringBuilder();
		
		// Loop through each byte of the hashed data
		// and format each one as a hexadecimal string.
		for (int i = 0; i < data.Length; i++)
		{
			sBuilder.Append(data[i].ToString("x2"));
		}
		
		// Return the hexadecimal string.
		return sBuilder.ToString();
	}

	public static string GetVersion() {
		return String.Empty;
	}

	public static string ToString<T>(IList<T> lst) {
		StringBuilder str = new StringBuilder("[");
		int n = 0;
		foreach(T i in lst) {
			str.Append(i).Append(", ");
			n++;
		}

		// Trims the trailing ", " only if at least one item was written, so an empty list gives
		// "[]".
		if(n > 0) {
			str.Length -= 2;
		}
		str.Append("]");

		return str.ToString();
	}
}
