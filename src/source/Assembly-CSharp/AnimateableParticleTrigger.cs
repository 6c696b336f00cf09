using UnityEngine;

public class AnimateableParticleTrigger : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void TriggerEmission()
	{
		DebugOut.Log("Starting emission");
		gameObject.GetComponent<ParticleSystem>().enableEmission = true;
	}
}
