/*
 * Loads a comma-separated costume list from a text resource once, builds one costume per line
 * after the first, and serves costumes by name, by index or at random through a lazily created
 * shared table.
 */
using UnityEngine;
using System.Collections.Generic;

public class NBCostumeTable {

	public static NBCostumeTable _instance;

	TextAsset costumeFile;
	
	public List<NBCostume> costumes = new List<NBCostume>();

	public NBCostumeTable() {

		costumeFile = (TextAsset) Resources.Load("Text/costumes");

		string[] costumeList = costumeFile.text.Split('\n');

		// Starts at 1, so the file's first line is never parsed as a costume.
		for(int i=1; i < costumeList.Length; i++){
			costumes.Add(new NBCostume(costumeList[i]));
		}
	}
	
	public static NBCostumeTable instance	() {
		if(_instance==null) {
			_instance = new NBCostumeTable();
		}
		return _instance;
	}

	public NBCostume costumeByName(string costumeName) {
		foreach(NBCostume costume in costumes){
			// Returns the first costume whose name matches exactly; null is returned when none
			// does.
			if(costume.name == costumeName) {
				return costume;
			}
		}
		return null;
	}

	public NBCostume costumeByIndex(int index) {
		return costumes[index];
	}

	public NBCostume randomCostume() {

		// The integer overload of Random.Range excludes its upper bound, so this picks any index
		// from 0 to Count-1.
		return costumes[Random.Range(0, costumes.Count)];
	}

	void Start () {

	}
	
	void Update () {

	}
}


public class NBCostume {

	public string file;
	public string name;
	public string cost;
	public Color shoe;

	public NBCostume(string costumeString) {

		string[] elements = costumeString.Split(',');
		name = elements[0];
		file = elements[1];
		cost = elements[2];
		// The fourth field holds the shoe colour as dot-separated 0–255 channels, so "255.128.0"
		// becomes (1, about 0.502, 0) with alpha 1.
		string[] color = elements[3].Split('.');
		this.shoe = new Color(float.Parse(color[0])/255,float.Parse(color[1])/255,float.Parse(color[2])/255,1);
	}
}
