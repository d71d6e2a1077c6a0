/*
 * Holds six tuning values, five floats and one integer count, parsed from a single comma-separated
 * string. Null, empty or malformed input falls back to the DEFAULT_ constants as a whole.
 */
using System;
using System.Globalization;
using UnityEngine;

public class RubyFactorsData {
	
	public static float DEFAULT_FACTOR1 = 0.5f;
	public static float DEFAULT_FACTOR2 = 0.75f;
	public static float DEFAULT_FACTOR3 = 0.95f;
	public static float DEFAULT_FACTOR4 = 1.0f;
	public static float DEFAULT_FULL = 1.1f;
	public static int DEFAULT_COUNT = 1000;
	
	private float m_factor1;
	private float m_factor2;
	private float m_factor3;
	private float m_factor4;
	private float m_full;
	private int m_count;
	
	public RubyFactorsData(string s) {
		Parse(s);
	}
	
	public float factor1 {
		get {
			return m_factor1;
		} 
	}
	
	public float factor2 {
		get {
			return m_factor2;
		} 
	}
	
	public float factor3 {
		get {
			return m_factor3;
		} 
	}
	
	public float factor4 {
		get {
			return m_factor4;
		} 
	}
	
	public float full {
		get {
			return m_full;
		} 
	}
	
	public int count {
		get {
			return m_count;
		} 
	}
	
	private void Parse(string s) {
		// Empty input is not an error: it selects the defaults without logging.
		if(s == null || s == string.Empty) {
			SetDefault();
			return;
		}
		try {
			string[] strs = s.Split(new char[] {','});
			// Exactly six fields are required; e.g. 0.5,0.75,0.95,1.0,1.1,1000 parses, while a
			// trailing comma splits into seven parts and throws.
			if(strs.Length != 6) {
				throw new System.ArgumentException("wrong data: " + s);
			}
			
			// Parsing uses the invariant culture, so the decimal separator in the string is always
			// a dot, whatever the device locale.
			m_factor1 = float.Parse(strs[0], CultureInfo.InvariantCulture);
			m_factor2 = float.Parse(strs[1], CultureInfo.InvariantCulture);
			m_factor3 = float.Parse(strs[2], CultureInfo.InvariantCulture);
			m_factor4 = float.Parse(strs[3], CultureInfo.InvariantCulture);
			m_full = float.Parse(strs[4], CultureInfo.InvariantCulture);
			// The count must be a plain integer; a value such as 1000.0 fails here and resets
			// every field.
			m_count = int.Parse(strs[5], CultureInfo.InvariantCulture);
			
		} catch(Exception e) {
			// Values parsed before a failing field are overwritten here, so a half-parsed string
			// never mixes with defaults.
			SetDefault();
			Debug.LogException(e);
		}
	}
	
	private void SetDefault() {
		m_factor1 = DEFAULT_FACTOR1;
		m_factor2 = DEFAULT_FACTOR2;
		m_factor3 = DEFAULT_FACTOR3;
		m_factor4 = DEFAULT_FACTOR4;
		m_full = DEFAULT_FULL;
		m_count = DEFAULT_COUNT;
	}
	
	public override string ToString() {
		return string.Format("[StarsFactorData: m_factor1={0}, m_factor2={1}, m_factor3={2}, m_factor4={3}, m_full={4}, m_count={5}]", m_factor1, m_factor2, m_factor3, m_factor4, m_full, m_count);
	}
}
