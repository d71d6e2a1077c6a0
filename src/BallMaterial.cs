/*
 * Caches one tinted copy of a material per color type, with a separate cache for each
 * MaterialsEnum key shared by all instances made with that key.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallMaterial
{
	public enum MaterialsEnum { Dweller, Warrior };
	
	static private IDictionary<MaterialsEnum, IDictionary<int, Material>> s_mapTypeToMapMaterial;
	
	private IDictionary<int, Material> m_mapColorTypeToMaterial;
	
	public BallMaterial( MaterialsEnum key)
	{
		if (s_mapTypeToMapMaterial == null)
			s_mapTypeToMapMaterial = new Dictionary<MaterialsEnum, IDictionary<int, Material>>();
		
		if (!s_mapTypeToMapMaterial.ContainsKey( key ))
			s_mapTypeToMapMaterial[key] = new Dictionary<int, Material>();
		
		m_mapColorTypeToMaterial = s_mapTypeToMapMaterial[key];
	}
	
	public Material GetColoredMaterial(int colorType, Material m)
	{
		if (m_mapColorTypeToMaterial == null)
			return m;
		
		// The first request for a color clones the material passed in; later calls return that
		// cached clone and ignore their material argument.
		if (!m_mapColorTypeToMaterial.ContainsKey(colorType)) {
			Material materialClone2 = new Material(m);
			materialClone2.color = BallColors.ColorByType(colorType);
			m_mapColorTypeToMaterial[colorType] = materialClone2;
		}
		
		return m_mapColorTypeToMaterial[colorType];
	}
	
	public void CleanUp()
	{
		// Drops only this instance's link, so GetColoredMaterial then returns the material it is
		// given; the shared static cache is kept.
		m_mapColorTypeToMaterial = null;
	}
}
