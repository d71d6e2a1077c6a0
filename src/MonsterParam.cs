/*
 * Describes one entry of a monster queue: an artefact type with a bubble count and a length, plus
 * a short key and a display label. A static constructor builds two-way maps between type and key
 * for the types ArtefactModel.GetMonsters returns. GetString writes key/count/length and
 * FromString reads it back, using 1 for a missing or non-numeric count or length and ColorMonster1
 * for an unknown key.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/**
	Enumeration monsters in Fever of Shapes
 */
public class MonsterParam {
	// Type of monster
	private static IDictionary<string, ArtefactType> s_keyToType;
	private static IDictionary<ArtefactType, string> s_typeToKey;

	public string key; // Key used to save monster in the stock file
	public string label; // User short text for a monster key
	
	public ArtefactType type;
	public bool isSelectingType;
	public bool isDeleting;
	public int count = 1; // Bubbles count in a monster
	public int length = 1; // Bundle length

	/** CONSTRUCTORS */

	public MonsterParam(ArtefactType type, int count, int length) {
		this.type = type;
		this.count = count;
		this.length = length;
		// The length is clamped first; InitKeyLabel then indexes the static map, which throws
		// KeyNotFoundException for a type that GetMonsters did not list.
		ValidateLength();
		InitKeyLabel();
	}

	public MonsterParam(ArtefactType type, int count) : this(type, count, 1) { }

	public MonsterParam(ArtefactType type) : this(type, 1, 1) { }

	/** Static members */
	static MonsterParam() {
		s_keyToType = new Dictionary<string, ArtefactType>();
		s_typeToKey = new Dictionary<ArtefactType, string>();

		// Initialize monsters
		foreach (ArtefactType monsterType in ArtefactModel.GetMonsters()) {
			string key = TypeToKey(monsterType);
			// Index assignment instead of Add means a repeated type or key does not throw; the
			// last one wins.
			s_keyToType[key] = monsterType;
			s_typeToKey[monsterType] = key;
		}
	}

	private static string TypeToKey(ArtefactType type) {
		switch (type) {
		case ArtefactType.Python: return "python";
		case ArtefactType.ColorPython: return "c_python";
		case ArtefactType.Monster1: return "monster1";
		case ArtefactType.ColorMonster1: return "c_monster1";
		case ArtefactType.Monster2: return "monster2";
		case ArtefactType.ColorMonster2: return "c_monster2";
		case ArtefactType.ColorFrog: return "frog";
		case ArtefactType.Penguin: return "penguin";
		case ArtefactType.Turtle: return "turtle";
		case ArtefactType.Lizard: return "lizard";
		case ArtefactType.ColorLizard: return "c_lizard";
		case ArtefactType.Digger: return "digger";
		case ArtefactType.ColorDigger: return "c_digger";
		case ArtefactType.Horse: return "horse";
		case ArtefactType.ColorHorse: return "c_horse";
		// Fallback rule: "Color" becomes "c_" and the result is lowercased. For example, ColorFrog
		// would give c_frog, but the explicit case above maps it to frog.
		default: return type.ToString().Replace("Color", "c_").ToLower();
		}
	}

	private void ValidateLength() {
		// Only multi-cell types keep a length above 1; a length of 0 or less is left unchanged.
		if (length > 1 && !ArtefactModel.IsMultiCell(type))
			length = 1;
	}

	public void ChangeType(ArtefactType newType) {
		if (type != newType) {
			this.type = newType;
			ValidateLength();
			InitKeyLabel();
		}
	}

	public void InitKeyLabel() {
		key = s_typeToKey[type];
		// Label example: ColorPython becomes C.Python.
		label = type.ToString().Replace("Color", "C.");
	}

	public static ArtefactType KeyToType(string key) {
		return (s_keyToType.ContainsKey(key)) ? s_keyToType[key] : ArtefactType.ColorMonster1;
	}

	/** Public members */

	public override string ToString() {
		return string.Format("[MonsterParam: type={0}, count={1}, length={2}]", type, count, length);
	}

	public string GetString() {
		// Example: ColorPython with count 3 and length 2 gives c_python/3/2.
		return key + "/" + count + "/" + length;
	}

	public static MonsterParam FromString(string s) {
		string[] param = Regex.Split(s, @"/");
		ArtefactType type = MonsterParam.KeyToType(param[0].ToString());
		int count;
		// Example: "python" alone gives count 1 and length 1, and "python/x/4" gives count 1 and
		// length 4, which ValidateLength then resets to 1 unless the type is multi-cell.
		if (param.Length <= 1 || !int.TryParse(param[1].ToString(), out count))
			count = 1;
		int len;
		if (param.Length <= 2 || !int.TryParse(param[2].ToString(), out len))
			len = 1;
		return new MonsterParam(type, count, len);
	}
}
