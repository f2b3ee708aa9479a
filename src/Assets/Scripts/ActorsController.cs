/*
 * Maps each prefab in Prefabs by its GameObject name at Awake, so that PrefabByName can look one
 * up by name and returns null when the name is absent.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActorsController : MonoBehaviour 
{
	public GameObject[] Prefabs = null;
	
	Dictionary<string, GameObject> prefabDictionary = new Dictionary<string, GameObject>();
	private void Awake() 
	{
		foreach (var prefab in Prefabs)
		{
			// A later prefab with the same name overwrites the earlier entry.
			prefabDictionary[prefab.name] = prefab;
		}
	}
	public static ActorsController Helper
	{
		get 
		{
			return FindObjectOfType(typeof(ActorsController)) as ActorsController;
		}
	}
	
	public GameObject PrefabByName(string name)
	{
		if (prefabDictionary.ContainsKey(name))
		{
			return prefabDictionary[name];
		}
		return null;
	}
}
