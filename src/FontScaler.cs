/*
 * Sets the GUIText font size to the rounded value, so 12.6 gives 13.
 */
using UnityEngine;

public class FontScaler : MonoBehaviour {

	public void onFontSizeChanged(float newSize) {
		guiText.fontSize = Mathf.RoundToInt(newSize);
	}
}
