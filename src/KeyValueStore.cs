/*
 * A string-keyed Dictionary of objects whose Clone copies each key-to-object reference, not the
 * objects, into a new store.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class KeyValueStore : Dictionary<String, object> {
	public KeyValueStore() : base() { }
	
	public KeyValueStore Clone() {
		KeyValueStore store = new KeyValueStore();
		foreach (string key in this.Keys){
			store[key] = this[key];
		}
		return store;
	}
}
