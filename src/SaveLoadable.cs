/*
 * Component holding an integer save id; DoSaveLoad stays true unless overridden.
 */
using SaveLoad;
using UnityEngine;


public class SaveLoadable : MonoBehaviour {
	public int saveLoadID;


	public virtual bool DoSaveLoad {
		get { return true; }
	}
}
