/*
 * Holds the fixed palette of ball colors, indexed by color type. It also builds a matching 1x1
 * texture for each color once, when the class is first used.
 */
using UnityEngine;

public class BallColors
{
	private static Color[] colors;
	private static Texture2D[] colorTextures;
	
	static BallColors()
	{
		colors = new Color[]
		{
			GetColor(0xDF1A1A), // red
			GetColor(0x9400D3), // purple
			GetColor(0xCDDC00), // yellow
			GetColor(0x4169E1), // blue
			GetColor(0xFF8C00), // orange
			GetColor(0x20B2AA), // green
			GetColor(0xEE62EE), // pink
		};
		
		colorTextures = new Texture2D[colors.Length];
		for (int i = 0; i < colors.Length; ++i) {
			Color c = colors[i];
			Texture2D t = new Texture2D(1, 1);
			t.SetPixel(0, 0, c);
			t.Apply();
			colorTextures[i] = t;
		}
	}
	
	public static int Count
	{
		get
		{
			return colors.Length;
		}
	}
	
	public static Color GetColor(int hex)
	{
		// Each byte of the 24-bit value becomes one channel in the 0..1 range; for example,
		// 0x102030 gives 16/255, 32/255 and 48/255.
		return new Color(
			((hex & 0xff0000) >> 16) / 255.0f,
			((hex & 0x00ff00) >> 8) / 255.0f,
			((hex & 0x0000ff)) / 255.0f
			);
	}
	
	public static Color ColorByType( int colorType )
	{
		// colorType must be in the range 0 to Count-1.
		return colors[colorType];
	}
	
	public static Color LightColorByType( int colorType, float lightness )
	{
		// lightness 0 returns the color itself, 1 returns white, and 0.5 returns halfway between.
		return Color.Lerp(colors[colorType], Color.white, lightness);
	}
	
	public static Texture2D ColorTextureByType( int colorType )
	{
		return colorTextures[colorType];
	}
}
